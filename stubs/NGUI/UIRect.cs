// Stands in for NGUI (the project's modified copy): UIRect, the base of widgets and panels. In this
// copy it derives from the project's own UIView, so windows can collect and bind NGUI views. Anchors
// are not modelled (no view carries anchor targets), so resetting and updating them moves nothing.
using UnityEngine;

public abstract class UIRect : UIView
{
	public enum AnchorUpdate
	{
		OnEnable,
		OnUpdate,
		OnStart,
	}

	public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

	public Transform cachedTransform
	{
		get { return transform; }
	}

	public abstract float alpha { get; set; }

	public void ResetAnchors()
	{
	}

	public void UpdateAnchors()
	{
	}
}
