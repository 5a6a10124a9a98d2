// Stands in for NGUI (the project's modified copy): UITexture, a widget showing a texture. It keeps
// the texture; nothing is drawn.
using UnityEngine;

public class UITexture : UIBasicSprite
{
	[SerializeField]
	protected Texture mTexture;

	public Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}
}
