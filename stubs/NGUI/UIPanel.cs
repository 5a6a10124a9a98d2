// Stands in for NGUI (the project's modified copy): UIPanel. A panel keeps its alpha, depth, sorting
// order and clipping (the clip region's centre and the clip offset that scrolling changes); nothing
// is drawn or clipped.
using UnityEngine;

public class UIPanel : UIRect
{
	[SerializeField]
	protected float mAlpha = 1f;
	[SerializeField]
	protected int mDepth = 0;
	[SerializeField]
	protected int mSortingOrder = 0;
	[SerializeField]
	protected Vector2 mClipOffset = Vector2.zero;
	// Centre (x, y) and size (z, w) of the clip region in the panel's space, before the offset.
	[SerializeField]
	protected Vector4 mClipRange = Vector4.zero;

	// Kept within 0..1.
	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public int sortingOrder
	{
		get { return mSortingOrder; }
		set { mSortingOrder = value; }
	}

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	// The centre of what the panel shows, in the panel's space.
	internal Vector2 clipCenter
	{
		get { return new Vector2(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y); }
	}
}
