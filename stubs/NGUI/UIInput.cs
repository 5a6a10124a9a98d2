// Stands in for NGUI (the project's modified copy): UIInput, a text field. Its value is cut to
// characterLimit characters (0: no limit) and shown on its label, or the label's first text (the
// hint) while the value is empty. A change of value runs onChange and Submit runs onSubmit, each with
// UIInput.current set to the field. The host types into it through NGUIHostInput.Type.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public static UIInput current;

	public UILabel label;
	public int characterLimit = 0;

	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField]
	protected string mValue = "";

	private string _defaultText;
	private bool _initDone;

	public string value
	{
		get
		{
			_Init();
			return mValue;
		}
		set
		{
			_Init();
			string val = value ?? "";
			if (characterLimit > 0 && val.Length > characterLimit)
				val = val.Substring(0, characterLimit);

			if (mValue == val)
				return;

			mValue = val;
			_UpdateLabel();
			if (EventDelegate.IsValid(onChange))
			{
				current = this;
				EventDelegate.Execute(onChange);
				current = null;
			}
		}
	}

	public void Submit()
	{
		if (!NGUITools.GetActive(this))
			return;

		if (current == null)
		{
			current = this;
			EventDelegate.Execute(onSubmit);
			current = null;
		}
	}

	// The label's text when the field is first used is its hint.
	private void _Init()
	{
		if (_initDone || label == null)
			return;
		_initDone = true;
		_defaultText = label.text;
	}

	private void _UpdateLabel()
	{
		if (label == null)
			return;
		label.text = string.IsNullOrEmpty(mValue) ? _defaultText : mValue;
	}
}
