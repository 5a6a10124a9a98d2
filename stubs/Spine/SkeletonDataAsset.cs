// Stand-in for spine-unity's SkeletonDataAsset (global namespace, spine-unity 2.x-3.0): the asset a
// SkeletonRenderer gets its skeleton data from. The skeleton art is missing, so the data is a
// placeholder (see Spine.SkeletonData) rather than read from skeletonJSON; the custom events that
// the skeleton JSON would key on its animations can be listed in the asset file instead.
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine;

public class SkeletonDataAsset : ScriptableObject
{
	public TextAsset skeletonJSON;

	/// <summary>
	/// A custom event keyed on a placeholder animation: its name and its time in seconds.
	/// </summary>
	[Serializable]
	public class EventKey
	{
		public string animation;
		public string name;
		public float time;
	}

	public List<EventKey> events = new List<EventKey>();

	[System.NonSerialized]
	private SkeletonData _skeletonData;

	/// <summary>
	/// The asset's skeleton data, made on the first call and shared by every skeleton using the
	/// asset. The placeholder never fails to load, so there is no error for quiet to hold back.
	/// </summary>
	public SkeletonData GetSkeletonData(bool quiet)
	{
		if (_skeletonData == null)
		{
			_skeletonData = new SkeletonData(events);
		}
		return _skeletonData;
	}
}
