// Stands in for NGUI (the project's modified copy): UIToggle. A toggle keeps its on/off value and runs
// onChange (with UIToggle.current set to it) whenever the value changes, and once at its Start with
// the value it starts with. A click (the OnClick message) flips it. Toggles of the same non-zero group
// are radio buttons: turning one on turns the group's other enabled toggles off, each running its
// own onChange, and the one that is on is not turned off by a click unless optionCanBeNone is set.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
	private static List<UIToggle> _enabledToggles = new List<UIToggle>();

	public static UIToggle current;

	public int group = 0;
	public bool optionCanBeNone = false;
	// The value before Start; value writes before Start go here.
	[SerializeField]
	protected bool startsActive = false;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	private bool _isActive = true;
	private bool _started;

	public bool value
	{
		get { return _started ? _isActive : startsActive; }
		set
		{
			if (!_started)
				startsActive = value;
			else if (group == 0 || value || optionCanBeNone)
				_Set(value);
		}
	}

	private void OnEnable()
	{
		_enabledToggles.Add(this);
	}

	private void OnDisable()
	{
		_enabledToggles.Remove(this);
	}

	private void Start()
	{
		_isActive = !startsActive;
		_started = true;
		_Set(startsActive);
	}

	private void OnClick()
	{
		if (enabled)
			value = !value;
	}

	private void _Set(bool state)
	{
		// Before its Start a toggle only keeps the value it will start with.
		if (!_started)
		{
			_isActive = state;
			startsActive = state;
			return;
		}

		if (_isActive == state)
			return;

		if (group != 0 && state)
		{
			foreach (UIToggle other in _enabledToggles.ToArray())
			{
				// A toggle destroyed without being disabled (the engine's reset) is dropped.
				if (other == null)
				{
					_enabledToggles.Remove(other);
					continue;
				}
				if (other != this && other.group == group)
					other._Set(false);
			}
		}

		_isActive = state;

		if (current == null)
		{
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}
}
