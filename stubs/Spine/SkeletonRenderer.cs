// Stand-in for spine-unity's SkeletonRenderer (global namespace, spine-unity 2.x-3.0): holds the
// skeleton made from its SkeletonDataAsset. No mesh is built and nothing is drawn.
using UnityEngine;
using Spine;

public class SkeletonRenderer : MonoBehaviour
{
	public SkeletonDataAsset skeletonDataAsset;

	[System.NonSerialized]
	public Skeleton skeleton;

	public virtual void Awake()
	{
		Reset();
	}

	/// <summary>
	/// Makes a new skeleton from the asset; without an asset there is no skeleton.
	/// </summary>
	public virtual void Reset()
	{
		skeleton = null;
		if (skeletonDataAsset == null)
		{
			return;
		}

		skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
	}
}
