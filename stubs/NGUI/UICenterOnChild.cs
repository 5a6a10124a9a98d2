// Stands in for NGUI (the project's modified copy): UICenterOnChild, on the content of a scroll view.
// CenterOn springs the scroll view so the target sits at the centre of its clip region (springStrength
// sets the speed); Recenter does it for the child of this object nearest to that centre.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;

	public void CenterOn(Transform target)
	{
		UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (scrollView != null)
			scrollView.CenterOn(target, springStrength);
	}

	public void Recenter()
	{
		UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (scrollView == null)
			return;

		UIPanel panel = scrollView.GetComponent<UIPanel>();
		if (panel == null)
			return;

		// Distances are measured in the panel's space, from the centre of its clip region.
		Vector2 center = panel.clipCenter;
		Transform closest = null;
		float min = float.MaxValue;
		Transform myTrans = transform;
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform child = myTrans.GetChild(i);
			if (!child.gameObject.activeInHierarchy)
				continue;

			Vector3 p = scrollView.transform.InverseTransformPoint(child.position);

			float sqrDist = (new Vector2(p.x, p.y) - center).sqrMagnitude;
			if (sqrDist < min)
			{
				min = sqrDist;
				closest = child;
			}
		}

		if (closest != null)
			scrollView.CenterOn(closest, springStrength);
	}
}
