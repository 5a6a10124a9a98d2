// Stands in for NGUI (the project's modified copy): UIButton, with this copy's additions. A click
// (the OnClick message) runs onClick with UIButton.current set to the button. The additions: a press
// (OnPress(true)) runs onPress, its release (OnPress(false)) runs onPressOut, and once
// ReadyPressingAction(startDelay, interval) has been called, holding the button runs onPressing
// after startDelay seconds and then every interval seconds (unscaled time) until the release.
// The normal sprite is put on the target sprite whenever the button is in its normal state.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onPressing = new List<EventDelegate>();
	public List<EventDelegate> onPressOut = new List<EventDelegate>();

	// Empty: the target sprite's own sprite name, read when the button first needs it.
	[SerializeField]
	protected string mNormalSprite = "";

	[System.NonSerialized]
	protected UISprite mSprite;

	private bool _pressingReady;
	private float _pressingDelay;
	private float _pressingInterval;
	private bool _isPressed;
	private float _pressedTime;
	private float _nextPressingTime;

	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			_EnsureInit();
			mNormalSprite = value ?? "";
			if (mState == State.Normal)
				_SetSprite(mNormalSprite);
		}
	}

	protected override void OnInit()
	{
		base.OnInit();
		mSprite = tweenTarget.GetComponent<UISprite>();
		if (mSprite != null && string.IsNullOrEmpty(mNormalSprite))
			mNormalSprite = mSprite.spriteName;
	}

	public override void SetState(State state, bool immediate)
	{
		base.SetState(state, immediate);
		if (state == State.Normal)
			_SetSprite(mNormalSprite);
	}

	private void _SetSprite(string spriteName)
	{
		if (mSprite == null || string.IsNullOrEmpty(spriteName))
			return;
		mSprite.spriteName = spriteName;
	}

	public void ReadyPressingAction(float startDelay, float interval)
	{
		_pressingReady = true;
		_pressingDelay = startDelay;
		_pressingInterval = interval;
	}

	public void ClearOnClickDelegate()
	{
		onClick.Clear();
	}

	protected override void OnPress(bool isPressed)
	{
		base.OnPress(isPressed);
		if (!enabled)
			return;

		_isPressed = isPressed;
		if (isPressed)
		{
			_pressedTime = 0f;
			_nextPressingTime = _pressingDelay;
			EventDelegate.Execute(onPress);
		}
		else
		{
			EventDelegate.Execute(onPressOut);
		}
	}

	protected virtual void OnClick()
	{
		if (current == null && enabled)
		{
			current = this;
			EventDelegate.Execute(onClick);
			current = null;
		}
	}

	private void Update()
	{
		if (!_isPressed || !_pressingReady)
			return;

		_pressedTime += Time.unscaledDeltaTime;
		if (_pressedTime >= _nextPressingTime)
		{
			_nextPressingTime += _pressingInterval;
			EventDelegate.Execute(onPressing);
		}
	}

	private void OnDisable()
	{
		_isPressed = false;
	}
}
