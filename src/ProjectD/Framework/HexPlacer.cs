/*
 * Holds a hex coordinate set by hand and moves the actor to that coordinate's world position, in
 * edit mode too. EstimateCoord reports the stored coordinate.
 */
using UnityEngine;

namespace Telreto.ProjectD.Framework {
	[ExecuteInEditMode]
	public class HexPlacer : HexActor {
		[HideInInspector]
		[SerializeField]
		HexCoord2 _curCoord = HexCoord2.ZERO;

		#region Accessor methods
		public void SetCoord (HexCoord2 coord)
		{
			_curCoord = coord;
			var position = coord.ExtractPosition3();

			SetCurrentPosition(position);
		}

		public override HexCoord2 EstimateCoord () { return _curCoord; }
		#endregion

		#region Public properties
		public HexCoord2 CurrentCoord { get { return _curCoord; } }
		#endregion
	}
}
