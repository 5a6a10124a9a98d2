using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
	/// <summary>
	/// Parses a skeleton's JSON once per asset name and keeps it, so later loads of the same
	/// skeleton (e.g. by pooled enemies) need not parse it again.
	/// </summary>
	public static class SkeletonMRJson
	{
		static Dictionary<string, object> _cachedJsons = new Dictionary<string, object>();

		public static void CachingJson(TextAsset json)
		{
			if (_cachedJsons.ContainsKey(json.name))
				return;

			_cachedJsons.Add(json.name, MiniJson.Deserialize(json.text));
		}
	}
}
