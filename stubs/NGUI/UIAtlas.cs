// Stands in for NGUI (the project's modified copy): UIAtlas and UISpriteData. An atlas holds no
// texture, only its list of sprite entries (name and pixel size), which sprites look up by name.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	[SerializeField]
	protected List<UISpriteData> mSprites = new List<UISpriteData>();

	internal UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name))
			return null;

		foreach (UISpriteData sprite in mSprites)
		{
			if (sprite != null && sprite.name == name)
				return sprite;
		}
		return null;
	}
}

[System.Serializable]
public class UISpriteData
{
	public string name = "Sprite";
	public int width = 0;
	public int height = 0;
}
