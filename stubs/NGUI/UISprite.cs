// Stands in for NGUI (the project's modified copy): UISprite, a sprite from an atlas. It keeps its
// atlas and sprite name; the atlas's entry for that name gives the sprite's native size, which
// MakePixelPerfect applies to a simple or filled sprite. Nothing is drawn.
using UnityEngine;

public class UISprite : UIBasicSprite
{
	[SerializeField]
	protected UIAtlas mAtlas;
	// Never null, as a serialized string is in Unity.
	[SerializeField]
	protected string mSpriteName = "";

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value ?? ""; }
	}

	// The atlas's entry for the sprite name; null without an atlas or such an entry.
	public UISpriteData GetAtlasSprite()
	{
		if (mAtlas == null)
			return null;
		return mAtlas.GetSprite(mSpriteName);
	}

	public void MakePixelPerfect()
	{
		UISpriteData sprite = GetAtlasSprite();
		if (sprite == null)
			return;

		if (mType == Type.Simple || mType == Type.Filled)
		{
			mWidth = sprite.width;
			mHeight = sprite.height;
		}
	}
}
