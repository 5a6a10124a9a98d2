/*
 * Spins the object each frame by eulersPerSecond scaled by frame time.
 */
using UnityEngine;

public class Rotator : MonoBehaviour {
	public Vector3 eulersPerSecond = new Vector3(0, 0, 1);
	Transform myTransform;

	// Use this for initialization
	public void Start () {
		myTransform = transform;
	}
	
	void Update () {
		myTransform.Rotate( eulersPerSecond * Time.deltaTime );
	}
}
