// Stands in for NGUI (the project's modified copy): UICamera, NGUI's input dispatcher. There is no
// screen to raycast: input comes from the host through NGUIHostInput, which sets the state kept here
// (the touch being handled, the hovered object, the last hit) around the messages it sends. Every
// host input is a touch.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ControlScheme
	{
		Mouse,
		Touch,
		Controller,
	}

	public class MouseOrTouch
	{
		// The object under the touch, and the object it pressed.
		public GameObject current;
		public GameObject pressed;
	}

	// The hit of the last touch: at the touched object's position.
	public static RaycastHit lastHit;

	// The touch whose messages are being sent; null between inputs.
	public static MouseOrTouch currentTouch = null;

	// The object under the touch while it is down; null otherwise, as a touch has no hover.
	public static GameObject hoveredObject;

	public static ControlScheme currentScheme
	{
		get { return ControlScheme.Touch; }
	}

	public static bool IsHighlighted(GameObject go)
	{
		return go != null && hoveredObject == go;
	}
}
