// Stands in for NGUI (the project's modified copy): UI2DSprite, a widget showing a Unity Sprite. It
// keeps its sprite, material and shader (the material's shader when it has a material); nothing is
// drawn.
using UnityEngine;

public class UI2DSprite : UIBasicSprite
{
	[SerializeField]
	protected Sprite mSprite;
	[SerializeField]
	protected Material mMat;
	[SerializeField]
	protected Shader mShader;

	public Sprite sprite2D
	{
		get { return mSprite; }
		set { mSprite = value; }
	}

	public Material material
	{
		get { return mMat; }
	}

	public Shader shader
	{
		get
		{
			if (mMat != null)
				return mMat.shader;
			return mShader;
		}
		set { mShader = value; }
	}
}
