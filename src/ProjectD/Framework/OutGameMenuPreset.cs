/*
 * Inspector data for how a menu button looks while pressed: label offset, tint, an optional
 * overlay prefab and its offset, and an optional sorting override.
 */
using UnityEngine;

namespace Telreto.ProjectD.Framework
{
public class OutGameMenuPreset : MonoBehaviour
	{
		public bool AdjustSortingOrder;
		public string PressingSortingLayer;
		public int PressingSortingOrder;

		public Vector2 LabelOffset = Vector2.zero;
		public Color PressingColor = Color.grey;
		public string PressingPrefabName = string.Empty;		// 버튼 눌렀을때 나타나는 아이콘
		public Vector2 PressingPrefabOffset = Vector2.zero;

		/// <summary>
		/// Puts every field back to its declared initializer and clears the sorting override,
		/// turning it off.
		/// </summary>
		public void ResetDefault()
		{
			LabelOffset = Vector2.zero;
		    PressingColor = Color.grey;
		    PressingPrefabName = string.Empty;
		    PressingPrefabOffset = Vector2.zero;
			PressingSortingLayer = string.Empty;
			PressingSortingOrder = 0;
			AdjustSortingOrder = false;
		}
	}
}
