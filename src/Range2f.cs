/*
 * Holds an axis-aligned rectangle of float bounds and clamps 2D or 3D points into it, each axis
 * independently.
 */
namespace Telreto
{
	public struct Range2f
	{
		#region PROPERTY

		private float _minX;
		private float _maxX;
		private float _minY;
		private float _maxY;

		public float MinX { get { return _minX; } }
		public float MaxX { get { return _maxX; } }
		public float MinY { get { return _minY; } }
		public float MaxY { get { return _maxY; } }

		#endregion PROPERTY
		#region V4_CONSTS

		public static readonly Range2f ZERO = new Range2f(0f,0f,0f,0f);

		#endregion V4_CONSTS

		/// <summary>
		/// Arguments come as min X, min Y, then max X, max Y; SetMinMax uses the same order.
		/// </summary>
		public Range2f(float minX, float minY, float maxX, float maxY)
		{
			_minX = minX;
			_maxX = maxX;
			_minY = minY;
			_maxY = maxY;
		}

		public void SetMinMax(float minX, float minY, float maxX, float maxY)
		{
			_minX = minX;
			_maxX = maxX;
			_minY = minY;
			_maxY = maxY;
		}

		#region FUNCTION

		//------------------------------------------------------------------------------------
		public void ClipVector2(float inX, float inY, out float outX, out float outY)
		{
			// Each axis is clamped on its own; for example, bounds (0,0)-(10,5) turn (12,-1) into
			// (10,0). The below-min test runs first, so when min exceeds max, a value below min
			// gets min.
			if( inX < _minX )
				outX = _minX;
			else if( inX > _maxX )
				outX = _maxX;
			else
				outX = inX;

			if( inY < _minY )
				outY = _minY;
			else if( inY > _maxY )
				outY = _maxY;
			else
				outY = inY;

			// Each call also writes the four bounds to the Unity console.
			UnityEngine.Debug.Log( string.Format("{0}x{1}-{2}x{3}", _minX, _minY, _maxX, _maxY) );
		}

		public UnityEngine.Vector2 ClipVector2(UnityEngine.Vector2 inV)
		{
			float retX;
			float retY;
			ClipVector2(inV.x, inV.y, out retX, out retY);
			return new UnityEngine.Vector2(retX, retY);
		}

		/// <summary>
		/// Z passes through unchanged; only x and y are clamped.
		/// </summary>
		public UnityEngine.Vector3 ClipVector3(UnityEngine.Vector3 inV)
		{
			float retX;
			float retY;
			ClipVector2(inV.x, inV.y, out retX, out retY);
			return new UnityEngine.Vector3(retX, retY, inV.z);
		}
		#endregion FUNCTION
	}
}
