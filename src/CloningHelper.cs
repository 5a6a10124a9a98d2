using UnityEngine;

namespace Telreto
{
	/// <summary>
	/// Instantiates a source (usually a prefab) under a parent.
	/// </summary>
	public static class CloningHelper
	{
		/// <summary>
		/// The clone keeps the source's local position, rotation and scale under the new parent.
		/// Also callable as parent.Clone(source).
		/// </summary>
		public static Transform Clone(this Transform parent, Transform source)
		{
			GameObject clonedObject = Object.Instantiate(source.gameObject);
			Transform clonedTransform = clonedObject.transform;
			clonedTransform.parent = parent;
			clonedTransform.localPosition = source.localPosition;
			clonedTransform.localRotation = source.localRotation;
			clonedTransform.localScale = source.localScale;
			return clonedTransform;
		}
	}
}
