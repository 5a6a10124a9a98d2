/*
 * Applies a scale factor, a vertical offset and a z rotation to a landscape prop, relative to the
 * scale and position captured on Awake, so repeated calls replace earlier values instead of adding
 * to them.
 */
using UnityEngine;

namespace Telreto.ProjectD.Framework {
[ExecuteInEditMode]
public class LandscapeProp : MonoBehaviour {
	private Transform _cachedTransform = null;

	private float _posDeltaY = 0.0f;
	private float _angle = 0.0f;
	private float _scale = 1.0f;

	private Vector3 _orgScale = Vector3.one;
	private Vector3 _orgPos = Vector3.zero;

	public float Angle {get{return _angle;}}
	public float PositionDeltaY {get{return _posDeltaY;}}
	public float Scale{get{return _scale;}}

	public void Awake()
	{
		_cachedTransform = transform;
		_orgScale = _cachedTransform.localScale;
		_orgPos = _cachedTransform.localPosition;
	}

	public void SetScale(float scale)
	{
		_cachedTransform.localScale = _orgScale * scale;
		_scale = scale;
	}

	public void SetPositionDeltaY(float delta)
	{
		// Always starts from the original position, so a delta of 0 restores it.
		Vector3 pos = _orgPos;
		pos.y += delta;
		_cachedTransform.localPosition = pos;

		_posDeltaY = delta;
	}

	public void SetAngle(float angle)
	{
		// Replaces the whole local rotation with a turn about the z axis, discarding any original
		// rotation.
		_cachedTransform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
		_angle = angle;
	}
}
}
