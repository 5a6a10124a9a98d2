/*
 * Holds a one-dimensional float interval used to clamp, test and randomly sample values.
 */
using UnityEngine;

namespace Telreto
{
	public struct Rangef
	{
		#region PROPERTY
		private float _minValue;
		private float _maxValue;

		public float MinValue { get { return _minValue; } }
		public float MaxValue { get { return _maxValue; } }
		
		#endregion PROPERTY
		#region V4_CONSTS
		
		public static readonly Rangef ZERO = new Rangef(0f,0f);
		
		#endregion V4_CONSTS
		
		public Rangef(float minValue, float maxValue)
		{
			_minValue = minValue;
			_maxValue = maxValue;
		}

		public void SetMinMax(float minValue, float maxValue)
		{
			_minValue = minValue;
			_maxValue = maxValue;
		}

		#region FUNCTION

		/// <summary>
		/// For the range (2,5), 7 returns 5 and 1 returns 2; values in between come back unchanged.
		/// </summary>
		public float Clip(float inValue)
		{
			if( inValue < _minValue )
				return _minValue;
			else if( inValue > _maxValue )
				return _maxValue;
			
			return inValue;
		}
		
		/// <summary>
		/// Both ends count as inside, so the min and max values themselves return true.
		/// </summary>
		public bool IsInRange(float inValue)
		{
			if( inValue < _minValue )
				return false;
			else if( inValue > _maxValue )
				return false;
			
			return true;
		}

		public float GetRandomValue()
		{
			return UnityEngine.Random.Range(_minValue, _maxValue);
		}

		#endregion FUNCTION

		/// <summary>
		/// True only when both bounds are exactly zero, as for ZERO; a range such as (0,1) is not
		/// empty.
		/// </summary>
		public bool IsEmpty
		{
			get{ return (_minValue == 0f && _maxValue == 0f); }
		}
	}
}
