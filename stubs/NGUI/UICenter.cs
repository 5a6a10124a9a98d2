// Stands in for NGUI (the project's modified copy): UICenter, which this copy adds, modelled on
// UICenterOnChild. It sits on a cell itself, and Recenter springs the scroll view above it so this
// cell comes to the centre of the clip region, at springStrength's speed (the larger, the faster).
using UnityEngine;

public class UICenter : MonoBehaviour
{
	public float springStrength = 8f;

	public void Recenter()
	{
		UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (scrollView != null)
			scrollView.CenterOn(transform, springStrength);
	}
}
