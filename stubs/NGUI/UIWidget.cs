// Stands in for NGUI (the project's modified copy): UIWidget, the base of labels and sprites. A
// widget keeps its colour, alpha, depth, size, pivot and draw region and draws nothing; its local
// corners and size follow from width, height and pivot as in NGUI.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField]
	protected Color mColor = Color.white;
	[SerializeField]
	protected Pivot mPivot = Pivot.Center;
	[SerializeField]
	protected int mWidth = 100;
	[SerializeField]
	protected int mHeight = 100;
	[SerializeField]
	protected int mDepth = 0;

	public bool autoResizeBoxCollider = false;

	private Vector4 _drawRegion = new Vector4(0f, 0f, 1f, 1f);

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public int width
	{
		get { return mWidth; }
		set { mWidth = value; }
	}

	public int height
	{
		get { return mHeight; }
		set { mHeight = value; }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { mPivot = value; }
	}

	// The part of the widget drawn, as x0, y0, x1, y1 fractions of its rectangle.
	public Vector4 drawRegion
	{
		get { return _drawRegion; }
		set { _drawRegion = value; }
	}

	public virtual Vector4 border
	{
		get { return Vector4.zero; }
	}

	// Bottom-left, top-left, top-right, bottom-right, relative to the widget's own transform.
	public Vector3[] localCorners
	{
		get
		{
			Vector2 offset = GetPivotOffset(mPivot);
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector3[]
			{
				new Vector3(x0, y0, 0f),
				new Vector3(x0, y1, 0f),
				new Vector3(x1, y1, 0f),
				new Vector3(x1, y0, 0f),
			};
		}
	}

	public virtual Vector2 localSize
	{
		get { return new Vector2(mWidth, mHeight); }
	}

	// Nothing is drawn, so there is no geometry to rebuild.
	public virtual void MarkAsChanged()
	{
	}

	// Sent by name (SendMessage) before a material change; there is no draw call to leave.
	public void RemoveFromPanel()
	{
	}

	// Where the pivot sits inside the rectangle: (0,0) bottom-left to (1,1) top-right.
	internal static Vector2 GetPivotOffset(Pivot pivot)
	{
		float x = 0.5f;
		if (pivot == Pivot.TopLeft || pivot == Pivot.Left || pivot == Pivot.BottomLeft)
			x = 0f;
		else if (pivot == Pivot.TopRight || pivot == Pivot.Right || pivot == Pivot.BottomRight)
			x = 1f;

		float y = 0.5f;
		if (pivot == Pivot.TopLeft || pivot == Pivot.Top || pivot == Pivot.TopRight)
			y = 1f;
		else if (pivot == Pivot.BottomLeft || pivot == Pivot.Bottom || pivot == Pivot.BottomRight)
			y = 0f;

		return new Vector2(x, y);
	}
}
