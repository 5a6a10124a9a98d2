/*
 * Fetches the DropManager component from the serialized transform at startup and holds it in a
 * field.
 */
using Telreto;
using Telreto.ProjectD;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Managers;
using UnityEngine;

public class EnemyDropTestScene : MonoBehaviour {
	[SerializeField]
	private SpriteNumLabel _spriteNumLabel;

	[SerializeField]
	private Transform _dropManagerTransform;

	DropManager _manager;
	void Start () {
		_manager = this._dropManagerTransform.GetComponent<DropManager>();
	}

	void OnDestroy()
	{
	}
}
