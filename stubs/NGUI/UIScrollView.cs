// Stands in for NGUI (the project's modified copy): UIScrollView, on a clipped panel. Scrolling moves
// the panel's object and shifts the panel's clip offset the other way, so the content stays put and
// the clipped view slides over it. ResetPosition moves back to where the scroll view started and
// Scroll(delta) moves by delta along the scroll axis. The host's drag (NGUIHostInput.Drag) raises
// onDragStarted, moves the view with the finger over the next frames and raises onStoppedMoving when
// it stops. Centering on a child (UICenterOnChild, UICenter) springs the view there over the next frames.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
		Custom,
	}

	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;

	public OnDragNotification onDragStarted;
	public OnDragNotification onStoppedMoving;

	private UIPanel _panel;
	private bool _initDone;
	private Vector3 _startPosition;
	private Vector2 _startClipOffset;

	private const int DragFrames = 10;
	private float _dragStep;
	private int _dragFramesLeft;

	private bool _springing;
	private Vector3 _springTarget;
	private float _springStrength;

	private void Awake()
	{
		_Init();
	}

	private void _Init()
	{
		if (_initDone)
			return;
		_initDone = true;
		_panel = GetComponent<UIPanel>();
		_startPosition = transform.localPosition;
		_startClipOffset = _panel != null ? _panel.clipOffset : Vector2.zero;
	}

	public void ResetPosition()
	{
		_Init();
		_springing = false;
		_MoveTo(_startPosition);
	}

	public void Scroll(float delta)
	{
		_Init();
		_springing = false;
		Vector3 pos = transform.localPosition;
		if (movement == Movement.Horizontal)
			pos.x += delta;
		else if (movement == Movement.Vertical)
			pos.y += delta;
		_MoveTo(pos);
	}

	// Puts the panel's object at the local position, with the clip offset following, so the
	// content does not move.
	private void _MoveTo(Vector3 localPosition)
	{
		transform.localPosition = localPosition;
		if (_panel != null)
		{
			Vector3 moved = localPosition - _startPosition;
			_panel.clipOffset = new Vector2(_startClipOffset.x - moved.x, _startClipOffset.y - moved.y);
		}
	}

	// A finger dragging the view by delta along its axis: it moves a tenth of delta a frame, then stops.
	internal void HostDrag(float delta)
	{
		_Init();
		_springing = false;
		_dragStep = delta / DragFrames;
		_dragFramesLeft = DragFrames + 1;
		if (onDragStarted != null)
			onDragStarted();
	}

	// Starts moving the view so the target's position comes to the centre of the clip region,
	// along the scroll axis; the spring closes 1 - e^(-strength * dt) of the distance each frame.
	internal void CenterOn(Transform target, float springStrength)
	{
		_Init();
		if (target == null || _panel == null)
			return;

		Vector3 p = transform.InverseTransformPoint(target.position);
		Vector2 center = _panel.clipCenter;
		Vector3 offset = new Vector3(p.x - center.x, p.y - center.y, 0f);
		if (movement == Movement.Horizontal)
			offset.y = 0f;
		else if (movement == Movement.Vertical)
			offset.x = 0f;

		_springTarget = transform.localPosition - offset;
		_springStrength = springStrength;
		_springing = true;
	}

	private void Update()
	{
		if (_dragFramesLeft > 0)
		{
			// The frame after the last move finds the view still: it has stopped moving.
			if (--_dragFramesLeft == 0)
			{
				if (onStoppedMoving != null)
					onStoppedMoving();
				return;
			}
			Scroll(_dragStep);
			return;
		}
		if (!_springing)
			return;

		float step = 1f - Mathf.Exp(-_springStrength * Time.unscaledDeltaTime);
		Vector3 pos = Vector3.Lerp(transform.localPosition, _springTarget, step);
		if ((pos - _springTarget).sqrMagnitude < 0.0001f)
		{
			pos = _springTarget;
			_springing = false;
		}
		_MoveTo(pos);
	}
}
