// Stands in for NGUI (the project's modified copy): UIButtonColor. A button keeps its state (normal,
// hover, pressed, disabled) and gives its target widget the colour of that state: the widget's own
// colour when normal (or hovered, which a touch never is). A press turns it pressed and the release
// turns it back to normal. Nothing is drawn or animated.
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	// The object whose widget takes the state colours; this object when not set.
	public GameObject tweenTarget;
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;

	[System.NonSerialized]
	protected State mState = State.Normal;
	[System.NonSerialized]
	protected UIWidget mWidget;

	private Color _defaultColor;
	private bool _initDone;

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	protected virtual void OnInit()
	{
		_initDone = true;
		if (tweenTarget == null)
			tweenTarget = gameObject;
		mWidget = tweenTarget.GetComponent<UIWidget>();
		if (mWidget != null)
			_defaultColor = mWidget.color;
	}

	protected void _EnsureInit()
	{
		if (!_initDone)
			OnInit();
	}

	public virtual void SetState(State state, bool instant)
	{
		_EnsureInit();

		mState = state;
		if (mWidget == null)
			return;

		switch (state)
		{
			case State.Pressed: mWidget.color = pressed; break;
			case State.Disabled: mWidget.color = disabledColor; break;
			default: mWidget.color = _defaultColor; break;
		}
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (enabled && UICamera.currentTouch != null)
			SetState(isPressed ? State.Pressed : State.Normal, false);
	}
}
