// Stands in for NGUI (the project's modified copy): UIGrid. Reposition places the children (all, or
// only the active ones with hideInactive) in cells of cellWidth x cellHeight, row by row (or column
// by column), maxPerLine to a line (0: one line), in their sorted order, with the pivot's point of
// the whole grid at the grid's origin. A grid lays itself out at Start and then disables itself.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
		CellSnap,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = false;

	private void Start()
	{
		Reposition();
		enabled = false;
	}

	private void Update()
	{
		Reposition();
		enabled = false;
	}

	public List<Transform> GetChildList()
	{
		return GetChildList(transform, hideInactive, arrangement == Arrangement.CellSnap ? Sorting.None : sorting);
	}

	// The children of parent (only the active ones with hideInactive), sorted by name or by
	// position; UITable lays out the same list.
	internal static List<Transform> GetChildList(Transform parent, bool hideInactive, Sorting sorting)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < parent.childCount; ++i)
		{
			Transform t = parent.GetChild(i);
			if (!hideInactive || t.gameObject.activeInHierarchy)
				list.Add(t);
		}

		if (sorting == Sorting.Alphabetic)
			list.Sort((a, b) => string.Compare(a.name, b.name));
		else if (sorting == Sorting.Horizontal)
			list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
		else if (sorting == Sorting.Vertical)
			list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
		return list;
	}

	public virtual void Reposition()
	{
		List<Transform> list = GetChildList();

		int x = 0;
		int y = 0;
		int maxX = 0;
		int maxY = 0;
		foreach (Transform t in list)
		{
			Vector3 pos = t.localPosition;
			if (arrangement == Arrangement.CellSnap)
			{
				if (cellWidth > 0f)
					pos.x = Mathf.Round(pos.x / cellWidth) * cellWidth;
				if (cellHeight > 0f)
					pos.y = Mathf.Round(pos.y / cellHeight) * cellHeight;
			}
			else if (arrangement == Arrangement.Horizontal)
			{
				pos = new Vector3(cellWidth * x, -cellHeight * y, pos.z);
			}
			else
			{
				pos = new Vector3(cellWidth * y, -cellHeight * x, pos.z);
			}
			t.localPosition = pos;

			maxX = Mathf.Max(maxX, x);
			maxY = Mathf.Max(maxY, y);
			++x;
			if (maxPerLine > 0 && x >= maxPerLine)
			{
				x = 0;
				++y;
			}
		}

		if (pivot == UIWidget.Pivot.TopLeft || arrangement == Arrangement.CellSnap)
			return;

		// The first cell's origin is the top-left; move everything so the pivot's point of the
		// span of cell origins sits at the grid's origin.
		float spanX = (arrangement == Arrangement.Horizontal ? maxX : maxY) * cellWidth;
		float spanY = (arrangement == Arrangement.Horizontal ? maxY : maxX) * cellHeight;
		Vector2 po = UIWidget.GetPivotOffset(pivot);
		float fx = Mathf.Lerp(0f, spanX, po.x);
		float fy = Mathf.Lerp(-spanY, 0f, po.y);
		foreach (Transform t in list)
		{
			Vector3 pos = t.localPosition;
			pos.x -= fx;
			pos.y -= fy;
			t.localPosition = pos;
		}
	}
}
