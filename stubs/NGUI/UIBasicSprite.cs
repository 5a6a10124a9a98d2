// Stands in for NGUI (the project's modified copy): UIBasicSprite, the base of the sprite widgets.
// It keeps the sprite type and the fill settings (direction, amount, inversion) that progress bars
// set; nothing is drawn.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	public enum Type
	{
		Simple,
		Sliced,
		Tiled,
		Filled,
		Advanced,
	}

	public enum FillDirection
	{
		Horizontal,
		Vertical,
		Radial90,
		Radial180,
		Radial360,
	}

	[SerializeField]
	protected Type mType = Type.Simple;
	[SerializeField]
	protected FillDirection mFillDirection = FillDirection.Radial360;
	[SerializeField]
	protected float mFillAmount = 1f;
	[SerializeField]
	protected bool mInvert = false;

	public virtual Type type
	{
		get { return mType; }
	}

	public FillDirection fillDirection
	{
		get { return mFillDirection; }
		set { mFillDirection = value; }
	}

	// Kept within 0..1.
	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}

	public bool invert
	{
		get { return mInvert; }
		set { mInvert = value; }
	}
}
