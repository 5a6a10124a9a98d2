/*
 * Describes a landscape tile's horizontal extent in local units. Fit measures the extent from the
 * renderers, a random pad widens it to the right, and the transform's lossy scale and position
 * convert it to world space. Randomize picks the pad width and varies the child props' scale,
 * height offset and angle within configured ranges. LandscapeLayer reads the world sizes and
 * centres to tile chunks side by side.
 */
using UnityEngine;

namespace Telreto.ProjectD.Framework {
[ExecuteInEditMode]
public class LandscapeChunk : MonoBehaviour {
	public Vector2 FitSize = Vector2.zero;
	public Vector2 FitCenter = Vector2.zero;

	public float MinPadSizeX = 0.0f;
	public float MaxPadSizeX = 0.0f;
	/// <summary>
	/// Extra width added on the right: LocalChunkSize grows by the full pad and LocalCenter moves
	/// by half of it.
	/// </summary>
	public float CurPadSizeX = 0.0f;

	//--------------------------
	// Props
	private LandscapeProp[] _props = null;
	public float MinPropPosY = 0.0f;
	public float MaxPropPosY = 0.0f;
	public float MinPropScale = 1.0f;
	public float MaxPropScale = 1.0f;
	public float MinPropAngle = 0.0f;
	public float MaxPropAngle = 0.0f;

	/// <summary>
	/// When set, LandscapeLayer keeps this chunk alone and does no tiling.
	/// </summary>
	public bool Unique = false;

	public Vector2 LocalChunkSize
	{
		get
		{
			Vector2 size = FitSize;
			size.x += CurPadSizeX;

			return size;
		}
	}

	public Vector2 LocalCenter
	{
		get
		{
			Vector2 center = FitCenter;
			// Example: FitCenter.x 0, FitSize.x 10 and a pad of 4 give a size of 14 and a centre
			// of 2, so the left edge stays at -5.
			center.x += CurPadSizeX * 0.5f;

			return center;
		}
	}

	public Vector2 GlobalFitSize
	{
		get
		{
			return _GlobalSize(FitSize);
		}
		set
		{
			Vector3 scale = transform.lossyScale;
			Vector2 size = value;
			size.x /= scale.x;
			size.y /= scale.y;
			FitSize = size;
		}
	}

	public Vector2 GlobalChunkSize
	{
		get
		{
			return _GlobalSize(LocalChunkSize);
		}
	}

	public Vector2 GlobalFitCenter
	{
		get
		{
			return _GlobalPosition(FitCenter);
		}
		set
		{
			Vector2 center = value;
			// Removes the position offset first and then undoes the scale, the inverse of
			// _GlobalPosition; rotation is not considered.
			center -= (Vector2)transform.position;

			Vector3 scale = transform.lossyScale;
			center.x /= scale.x;
			center.y /= scale.y;

			FitCenter = center;
		}
	}

	public Vector2 GlobalCenter
	{
		get
		{
			return _GlobalPosition(LocalCenter);
		}
	}

	private Vector2 _GlobalPosition(Vector2 pos)
	{
		Vector3 scale = transform.lossyScale;
		Vector3 globalPos = Vector3.Scale(pos, scale);
		globalPos += transform.position;

		return globalPos;
	}

	private Vector2 _GlobalSize(Vector2 size)
	{
		Vector3 scale = transform.lossyScale;
		Vector3 globalSize = Vector3.Scale(scale, size);

		return globalSize;
	}


	public void Awake()
	{
		// Props are gathered once, so props added later are not randomized.
		_props = GetComponentsInChildren<LandscapeProp>();
	}

	public void SetPadSizeRange(float minValue, float maxValue)
	{
		MinPadSizeX = minValue;
		MaxPadSizeX = maxValue;
	}

	public void SetPropScaleRange(float minValue, float maxValue)
	{
		MinPropScale = minValue;
		MaxPropScale = maxValue;
	}

	public void SetPropPositionRange(float minValue, float maxValue)
	{
		MinPropPosY = minValue;
		MaxPropPosY = maxValue;
	}

	public void SetPropAngleRange(float minValue, float maxValue)
	{
		MinPropAngle = minValue;
		MaxPropAngle = maxValue;
	}

	/// <summary>
	/// Converts each renderer's world bounds into local units and merges them; with no renderers,
	/// FitCenter and FitSize become zero.
	/// </summary>
	public void Fit()
	{
		Renderer[] renderers;
		Bounds bounds;
		bounds = new Bounds();

		renderers = GetComponentsInChildren<Renderer>();
		Transform t = transform;
		Vector3 scale = t.lossyScale;
		Vector3 pos = t.position;

		bool isFirst = true;
		for (int i=0; i<renderers.Length; ++i)
		{
			Renderer the = renderers[i];
			Bounds tempBounds = the.bounds;

			// Localize it.
			Vector3 center = tempBounds.center - pos;
			center.x /= scale.x;
			center.y /= scale.y;
			center.z /= scale.z;

			Vector3 size = tempBounds.size;
			size.x /= scale.x;
			size.y /= scale.y;
			size.z /= scale.z;

			Bounds localBounds = new Bounds(center, size);

			if (isFirst) {
				isFirst = false;
				bounds = localBounds;
			}
			else {
				bounds.Encapsulate(localBounds);
			}
		}

		// Only x and y are kept; depth is dropped.
		FitCenter = (Vector2)bounds.center;
		FitSize = (Vector2)bounds.size;
	}

	public void Randomize()
	{
		CurPadSizeX = Random.Range(MinPadSizeX, MaxPadSizeX);

		//-----------------
		// Props
		if (_props != null) {
			// Each property is varied only when its range differs from the neutral value, so the
			// default ranges leave props untouched.
			if (MinPropScale != 1.0f || MaxPropScale != 1.0f)
			{
				for (int i=0; i<_props.Length; ++i)
				{
					var prop = _props[i];
					float scaleValue = Random.Range (MinPropScale, MaxPropScale);
					prop.SetScale(scaleValue);
				}
			}

			if (MinPropPosY != 0.0f || MaxPropPosY != 0.0f)
			{
				for (int i=0; i<_props.Length; ++i)
				{
					var prop = _props[i];
					float value = Random.Range(MinPropPosY, MaxPropPosY);
					prop.SetPositionDeltaY(value);
				}
			}

			if (MinPropAngle != 0.0f || MaxPropAngle != 0.0f)
			{
				for (int i=0; i<_props.Length; ++i)
				{
					var prop = _props[i];
					float value = Random.Range (MinPropAngle, MaxPropAngle);
					prop.SetAngle(value);
				}
			}
		}

	}
}
}
