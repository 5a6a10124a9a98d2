// Stands in for NGUI (the project's modified copy): UITable. Reposition lays the children (only the
// active ones with hideInactive) out by their own sizes, measured from the widgets under each: in
// rows of `columns` cells (0: a single row), each column as wide as its widest child and each row
// as tall as its tallest, with padding around every cell, going down (or up) from the table's
// origin; then the pivot's point of the whole layout is moved to the origin. A table lays itself out
// at Start and on the frame after repositionNow is set, then disables itself.
using System.Collections.Generic;
using UnityEngine;

public class UITable : UIWidgetContainer
{
	public enum Direction
	{
		Down,
		Up,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public int columns = 0;
	public Direction direction = Direction.Down;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public bool hideInactive = true;
	public Vector2 padding = Vector2.zero;

	private bool _reposition;

	public bool repositionNow
	{
		set
		{
			if (value)
			{
				_reposition = true;
				enabled = true;
			}
		}
	}

	private void Start()
	{
		Reposition();
		enabled = false;
	}

	private void LateUpdate()
	{
		if (_reposition)
			Reposition();
		enabled = false;
	}

	public virtual void Reposition()
	{
		_reposition = false;
		// The two Sorting enums list the same orders.
		List<Transform> children = UIGrid.GetChildList(transform, hideInactive, (UIGrid.Sorting)sorting);
		if (children.Count == 0)
			return;

		int count = children.Count;
		int perRow = columns > 0 ? columns : count;
		int rowCount = (count + perRow - 1) / perRow;

		// Each child's rectangle (xMin, yMin, xMax, yMax) in its own space, scaled by its scale.
		Vector4[] rects = new Vector4[count];
		float[] columnWidths = new float[perRow];
		float[] rowHeights = new float[rowCount];
		for (int i = 0; i < count; ++i)
		{
			Vector4 r = _MeasureChild(children[i], !hideInactive);
			Vector3 scale = children[i].localScale;
			r = new Vector4(r.x * scale.x, r.y * scale.y, r.z * scale.x, r.w * scale.y);
			rects[i] = r;
			columnWidths[i % perRow] = Mathf.Max(columnWidths[i % perRow], r.z - r.x);
			rowHeights[i / perRow] = Mathf.Max(rowHeights[i / perRow], r.w - r.y);
		}

		float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
		float rowOffset = 0f;
		for (int row = 0; row < rowCount; ++row)
		{
			float columnOffset = 0f;
			for (int col = 0; col < perRow; ++col)
			{
				int i = row * perRow + col;
				if (i >= count)
					break;

				Vector4 r = rects[i];
				Transform t = children[i];
				Vector3 pos = t.localPosition;
				// The child's rectangle starts at the cell's top-left (bottom-left going up),
				// inside the padding.
				float left = columnOffset + padding.x;
				pos.x = left - r.x;
				if (direction == Direction.Down)
					pos.y = -(rowOffset + padding.y) - r.w;
				else
					pos.y = rowOffset + padding.y - r.y;
				t.localPosition = pos;

				minX = Mathf.Min(minX, pos.x + r.x);
				maxX = Mathf.Max(maxX, pos.x + r.z);
				minY = Mathf.Min(minY, pos.y + r.y);
				maxY = Mathf.Max(maxY, pos.y + r.w);
				columnOffset += columnWidths[col] + padding.x * 2f;
			}
			rowOffset += rowHeights[row] + padding.y * 2f;
		}

		if (pivot == UIWidget.Pivot.TopLeft)
			return;

		Vector2 po = UIWidget.GetPivotOffset(pivot);
		float fx = Mathf.Lerp(minX, maxX, po.x);
		float fy = Mathf.Lerp(minY, maxY, po.y);
		foreach (Transform t in children)
		{
			Vector3 pos = t.localPosition;
			pos.x -= fx;
			pos.y -= fy;
			t.localPosition = pos;
		}
	}

	// The rectangle that the widgets under root cover, in root's space; an empty one at the origin
	// when there are none.
	private static Vector4 _MeasureChild(Transform root, bool considerInactive)
	{
		bool any = false;
		Vector4 rect = Vector4.zero;
		foreach (UIWidget widget in root.GetComponentsInChildren<UIWidget>(considerInactive))
		{
			if (!considerInactive && !widget.enabled)
				continue;

			foreach (Vector3 corner in widget.localCorners)
			{
				Vector3 p = root.InverseTransformPoint(widget.transform.TransformPoint(corner));

				if (!any)
				{
					rect = new Vector4(p.x, p.y, p.x, p.y);
					any = true;
				}
				else
				{
					rect = new Vector4(Mathf.Min(rect.x, p.x), Mathf.Min(rect.y, p.y), Mathf.Max(rect.z, p.x), Mathf.Max(rect.w, p.y));
				}
			}
		}
		return rect;
	}
}
