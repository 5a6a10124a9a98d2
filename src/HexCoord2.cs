/*
 * Stores an integer hex-grid cell as a serializable X and Y pair. Every conversion between cells
 * and 2D world positions is delegated to the shared HexConfig singleton, so results depend on its
 * current settings. World positions are derived on demand rather than stored. Distance walks cell
 * by cell through HexHelper, while EstimateDistance works from world-space offsets. Equality and
 * the + and - operators act on the raw components.
 */
namespace Telreto
{
	[System.Serializable]
	public struct HexCoord2
	{
		#region V4_CONSTS

		public static readonly HexCoord2 ZERO = new HexCoord2(0,0);

		#endregion V4_CONSTS

		[UnityEngine.SerializeField]
		private int _x;
		[UnityEngine.SerializeField]
		private int _y;

		#region INITIALIZE

		/// <summary>
		/// Chaining to this() zero-initialises the struct, so its fields are definitely assigned
		/// before an instance method may be called on it.
		/// </summary>
		public HexCoord2(int x, int y) : this()
		{
			SetCoord2(x, y);
		}
		public HexCoord2(UnityEngine.Vector2 v) : this()
		{
			SetPosition2(v.x, v.y);
		}

		/// <summary>
		/// Only x and y feed the conversion; z is ignored.
		/// </summary>
		public HexCoord2(UnityEngine.Vector3 v) : this()
		{
			SetPosition2(v.x, v.y);
		}

		#endregion INITIALIZE

		#region SET

		public void SetCoord2(HexCoord2 g)
		{
			_x = g.X;
			_y = g.Y;
		}

		public void SetCoord2(int x, int y)
		{
			_x = x;
			_y = y;
		}

		public void SetPosition2(UnityEngine.Vector2 v)
		{
			SetPosition2(v.x, v.y);
		}

		public void SetPosition3(UnityEngine.Vector3 v)
		{
			SetPosition2(v.x, v.y);
		}

		/// <summary>
		/// HexConfig writes the resulting cell straight into the two fields through out parameters.
		/// </summary>
		public void SetPosition2(float px, float py)
		{
			DynamicSingleton<HexConfig>.Instance.ConvertPosition2ToCoord2(px, py, out _x, out _y);
		}

		/// <summary>
		/// Converts both cells to world positions and lets HexConfig turn their offset into a whole
		/// number of cells, so no walk is performed.
		/// </summary>
		public int EstimateDistance(HexCoord2 targetCoord)
		{
			UnityEngine.Vector2 myPos = ExtractPosition2();
			UnityEngine.Vector2 targetPos = targetCoord.ExtractPosition2();
			UnityEngine.Vector2 distPos = targetPos - myPos;

			return DynamicSingleton<HexConfig>.Instance.EstimateGridDistancei(distPos.x, distPos.y);
		}

		/// <summary>
		/// Walks from this cell toward the target one neighbour per step and counts the steps. The
		/// target's side in world X decides which diagonal replaces a pure north or south
		/// direction; for example, a target to the left of this cell turns NORTH into NORTH_WEST.
		/// Returns -1 when no neighbour exists in the chosen direction, and 20 when the target is
		/// not reached within 20 steps.
		/// </summary>
		public int Distance(HexCoord2 targetCoord)
		{
			ProjectD.DirectionType orgInnerType;
			ProjectD.DirectionType orgOuterType;

			if( targetCoord.PositionX < this.PositionX )
			{
				orgInnerType = ProjectD.DirectionType.NORTH_WEST;
				orgOuterType = ProjectD.DirectionType.SOUTH_WEST;
			}
			else
			{
				orgInnerType = ProjectD.DirectionType.NORTH_EAST;
				orgOuterType = ProjectD.DirectionType.SOUTH_EAST;
			}

			int maxLoopCnt = 20;
			HexCoord2 curCoord = this;

			for( int count = 0 ; count != maxLoopCnt ; ++count )
			{	
				if( curCoord.Equals(targetCoord) == true )
					return count;

				ProjectD.DirectionType curDirType = ProjectD.HexHelper.GetCoordDirectionType(curCoord, targetCoord);

				switch( curDirType )
				{
				case ProjectD.DirectionType.NORTH:
					curDirType = orgInnerType;
					break;
				case ProjectD.DirectionType.SOUTH:
					curDirType = orgOuterType;
					break;
				}

				HexCoord2 nextCoord;
				if( ProjectD.HexHelper.TryGetAdjacencyCoordForDirectionType(curCoord, curDirType, out nextCoord) == false )
					return -1;

				curCoord = nextCoord;
			}

			return maxLoopCnt;
		}

		/// <summary>
		/// Absolute difference of X: 3 against 7 gives -4, which the negation turns into 4.
		/// </summary>
		public int DistanceX(HexCoord2 targetCoord)
		{
			int distance = X - targetCoord.X;
			return (distance > 0 )? distance : distance * -1;
		}

		public int DistanceY(HexCoord2 targetCoord)
		{
			int distance = Y - targetCoord.Y;
			return (distance > 0 )? distance : distance * -1;
		}

		public void ExtractCoord2(out int outX, out int outY)
		{
			outX = _x;
			outY = _y;
		}

		public void ExtractPosition2(out float outPosX, out float outPosY)
		{
			DynamicSingleton<HexConfig>.Instance.ConvertCoord2ToPosition2(_x, _y, out outPosX, out outPosY);
		}

		/// <summary>
		/// Overwrites only x and y of the vector, leaving its z as it was.
		/// </summary>
		public void ExtractPosition3(ref UnityEngine.Vector3 refPos)
		{
			ExtractPosition2(out refPos.x, out refPos.y);
		}

		public UnityEngine.Vector2 ExtractPosition2()
		{
			float px, py;
			this.ExtractPosition2(out px, out py);
			return new UnityEngine.Vector2(px, py);
		}

		public UnityEngine.Vector3 ExtractPosition3()
		{
			float px, py;
			this.ExtractPosition2(out px, out py);
			return new UnityEngine.Vector3(px, py, 0f);
		}

		public UnityEngine.Vector3 ExtractPosition3(float pz)
		{
			float px, py;
			this.ExtractPosition2(out px, out py);
			return new UnityEngine.Vector3(px, py, pz);
		}

		#endregion SET

		#region EQUAL
		public bool Equals(int x, int y)
		{
			return ( _x == x && _y == y );
		}

		public bool Equals(HexCoord2 targetCoord)
		{
			return Equals( targetCoord.X, targetCoord.Y );
		}

		public override string ToString()
		{
			return string.Format("HEX_COORD({0}, {1})", _x, _y);
		}

		/// <summary>
		/// World X of the cell, computed by HexConfig on each read; Distance uses it to pick the
		/// east or west side.
		/// </summary>
		public float PositionX
		{
			get 
			{ 
				return DynamicSingleton<HexConfig>.Instance.ConvertPositionXByCoord2(_x, _y);
			}
		}


		public int X
		{
			get { return _x; } 
		}
		public int Y
		{
			get { return _y; } 
		}

		public static HexCoord2 operator +(HexCoord2 hex1, HexCoord2 hex2){
			return new HexCoord2(hex1.X + hex2.X, hex1.Y + hex2.Y);
		}

		public static HexCoord2 operator -(HexCoord2 hex1, HexCoord2 hex2){
			return new HexCoord2(hex1.X - hex2.X, hex1.Y - hex2.Y);
		}
       
		public static bool operator !=(HexCoord2 hex1, HexCoord2 hex2){
			return !(hex1 == hex2);
		}

		/// <summary>
		/// Two coordinates are equal when both X and Y match, as checked by Equals.
		/// </summary>
		public static bool operator ==(HexCoord2 hex1, HexCoord2 hex2){
			if(System.Object.ReferenceEquals(hex1, null)) 
			{
				if(System.Object.ReferenceEquals(hex2, null))
					return true;
				return false;
			}
			return hex1.Equals(hex2);
		}
		#endregion EQUAL
	}
}
