// Stands in for NGUI (the project's modified copy): UILabel, a text widget. It keeps its text (never
// null: null is kept as empty text) and draws nothing; the host prints the text of active labels.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField]
	protected string mText = "";

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}
}
