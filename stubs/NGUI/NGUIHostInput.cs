// Stands in for NGUI (the project's modified copy): the input that UICamera would read from the
// screen, given by the console host instead. Entry points for the host:
//   NGUIHostInput.Tap(GameObject go, Vector3? point): a tap on go, as UICamera delivers one: OnPress(true),
//     OnPress(false), then OnClick() sent to go's components (each only while go is still active),
//     with UICamera.currentTouch (current and pressed = go) and hoveredObject set; UICamera.lastHit.point
//     is the world point given (where the ray met go's collider, e.g. a spot on the battle ground;
//     that finger stays down one frame before it lifts), else go's position.
//     An object that is inactive, or whose colliders are all disabled, cannot be touched: false.
//   NGUIHostInput.Drag(GameObject go, float delta): a finger dragging the UIScrollView on go or above it
//     by delta along its axis, then lifted (UIScrollView's onDragStarted, the move over the next frames,
//     onStoppedMoving). False when go is inactive or in no scroll view.
//   NGUIHostInput.Type(GameObject go, string text): types text into the UIInput on go, as typing and
//     then Enter do: the value becomes text (cut to its characterLimit; onChange runs), then Submit
//     (onSubmit runs). False when go has no active UIInput.
using UnityEngine;

public static class NGUIHostInput
{
	public static bool Tap(GameObject go, Vector3? point = null)
	{
		if (go == null || !go.activeInHierarchy || !_CanBeHit(go))
			return false;

		UICamera.MouseOrTouch touch = new UICamera.MouseOrTouch();
		touch.current = go;
		touch.pressed = go;

		UICamera.lastHit = new RaycastHit();
		UICamera.lastHit.point = point ?? go.transform.position;
		UICamera.currentTouch = touch;
		UICamera.hoveredObject = go;
		try
		{
			_Notify(go, "OnPress", true);
			// A finger on the world (the point form) stays down a frame, as a touch does, so what
			// follows the press in Update (aiming) sees it before the release.
			if (point.HasValue)
				UnityEngine.StandIn.Engine.Step();
			_Notify(go, "OnPress", false);
			_Notify(go, "OnClick", null);
		}
		finally
		{
			UICamera.currentTouch = null;
			UICamera.hoveredObject = null;
		}
		return true;
	}

	public static bool Drag(GameObject go, float delta)
	{
		UIScrollView scrollView = go != null && go.activeInHierarchy ? NGUITools.FindInParents<UIScrollView>(go) : null;
		if (scrollView == null || !scrollView.enabled)
			return false;
		scrollView.HostDrag(delta);
		return true;
	}

	public static bool Type(GameObject go, string text)
	{
		if (go == null)
			return false;

		UIInput input = go.GetComponent<UIInput>();
		if (input == null || !NGUITools.GetActive(input))
			return false;

		input.value = text;
		input.Submit();
		return true;
	}

	// A touch finds only an enabled collider; an object with no collider at all is let through, as
	// views may leave colliders out.
	private static bool _CanBeHit(GameObject go)
	{
		Collider[] colliders = go.GetComponents<Collider>();
		Collider2D[] colliders2d = go.GetComponents<Collider2D>();
		if (colliders.Length == 0 && colliders2d.Length == 0)
			return true;

		foreach (Collider collider in colliders)
		{
			if (collider.enabled)
				return true;
		}
		foreach (Collider2D collider in colliders2d)
		{
			if (collider.enabled)
				return true;
		}
		return false;
	}

	private static void _Notify(GameObject go, string message, object value)
	{
		if (go == null || !go.activeInHierarchy)
			return;

		if (value == null)
			go.SendMessage(message, SendMessageOptions.DontRequireReceiver);
		else
			go.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
	}
}
