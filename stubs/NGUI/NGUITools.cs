// Stands in for NGUI (the project's modified copy): the NGUITools and NGUIText helpers the project
// calls, colour parsing of "RRGGBB" text and the parent and active-state lookups.
using UnityEngine;

public static class NGUITools
{
	public static Color ParseColor(string text, int offset)
	{
		return NGUIText.ParseColor(text, offset);
	}

	// The object itself counts, then each parent up to the root.
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null)
			return null;

		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.gameObject.GetComponent<T>();
			if (comp != null)
				return comp;
		}
		return null;
	}

	public static bool GetActive(Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}
}

public static class NGUIText
{
	// Six hex digits from offset, "RRGGBB", e.g. "[ff8000]" with offset 1; alpha is 1.
	public static Color ParseColor(string text, int offset = 0)
	{
		int r = (_HexToDecimal(text[offset]) << 4) | _HexToDecimal(text[offset + 1]);
		int g = (_HexToDecimal(text[offset + 2]) << 4) | _HexToDecimal(text[offset + 3]);
		int b = (_HexToDecimal(text[offset + 4]) << 4) | _HexToDecimal(text[offset + 5]);
		const float f = 1f / 255f;
		return new Color(f * r, f * g, f * b);
	}

	// A character that is not a hex digit reads as F, as in NGUI.
	private static int _HexToDecimal(char ch)
	{
		if (ch >= '0' && ch <= '9')
			return ch - '0';
		if (ch >= 'a' && ch <= 'f')
			return ch - 'a' + 10;
		if (ch >= 'A' && ch <= 'F')
			return ch - 'A' + 10;
		return 0xF;
	}
}
