/*
 * Tiles copies of one child chunk horizontally so the row covers the slider's global bounds as the
 * slider moves. Start keeps the original child as the first living chunk and makes an inactive
 * copy as the prototype. Each Update moves chunks that lie wholly left of the bounds into a pool,
 * then appends chunks on the right until the bounds are covered. Pooled chunks are reused before
 * new ones are cloned. Nothing happens until InitLayer supplies the slider, or at all when the
 * chunk is marked Unique.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Telreto.ProjectD.Framework {
public class LandscapeLayer : MonoBehaviour {
	private LandscapeSlider _landscapeSlider = null;

	private LandscapeChunk _prototypeChunk = null;
	private bool _isUniqueChunk = false;

	[SerializeField]
	private List<LandscapeChunk> _livingChunks = new List<LandscapeChunk>();

	[SerializeField]
	private List<LandscapeChunk> _chunkPool = new List<LandscapeChunk>();

	/// <summary>
	/// Scratch list reused each frame so that chunks are removed after the scan rather than during
	/// it.
	/// </summary>
	private List<LandscapeChunk> _chunksToRemove = new List<LandscapeChunk>();

	void Start()
	{
		// Expects at least one LandscapeChunk child; the first one found becomes the template.
		LandscapeChunk chunk = GetComponentInChildren<LandscapeChunk>();
		_isUniqueChunk = chunk.Unique;

		if (_isUniqueChunk)
		{
			return;
		}

		// Cloned before Randomize, so new chunks start from the unrandomized layout; the clone
		// stays inactive, so it is never shown.
		_prototypeChunk = GameObject.Instantiate(chunk);
		_prototypeChunk.transform.parent = transform;
		_prototypeChunk.transform.localScale = Vector3.one;
		_prototypeChunk.transform.localPosition = Vector3.zero;
		_prototypeChunk.gameObject.SetActive(false);

		_prototypeChunk.gameObject.name = chunk.name;

		chunk.Randomize();
		_livingChunks.Add(chunk);

		_RefreshChunks();
	}
	
	void Update () {
		_RefreshChunks();
	}

	public void InitLayer(LandscapeSlider landscapeSlider)
	{
		_landscapeSlider = landscapeSlider;
	}

	private void _RefreshChunks()
	{
		if (_landscapeSlider == null)
		{
			return;
		}

		if (_isUniqueChunk)
		{
			return;
		}

		_RemoveLeftChunks();
		_AddRightChunks();
	}

	private void _RemoveLeftChunks()
	{
		Bounds bounds = _landscapeSlider.GlobalBounds;

		float boundLeft = bounds.center.x;
		boundLeft -= bounds.extents.x;

		for (int iChunk = 0; iChunk < _livingChunks.Count; ++iChunk)
		{
			LandscapeChunk chunk = _livingChunks[iChunk];
			Vector2 chunkCenter = chunk.GlobalCenter;
			Vector2 chunkSize = chunk.GlobalChunkSize;

			float chunkRight = chunkCenter.x + chunkSize.x * 0.5f;

			// Counts the chunks that would remain so the last one is never pooled; with 3 living
			// chunks all left of the bounds, only the first two are pooled.
			int chunkToRemainCount = _livingChunks.Count - _chunksToRemove.Count;
			bool isLastChunk = (chunkToRemainCount == 1);

			if (chunkRight < boundLeft && isLastChunk == false)
			{
				_chunksToRemove.Add(chunk);
			}
		}

		for (int iChunkToRemove = 0; iChunkToRemove < _chunksToRemove.Count; ++iChunkToRemove)
		{
			_PushChunkPool(_chunksToRemove[iChunkToRemove]);
		}

		_chunksToRemove.Clear();
	}

	/// <summary>
	/// Mirror of _RemoveLeftChunks for chunks that lie wholly right of the bounds; it also keeps at
	/// least one chunk.
	/// </summary>
	private void _RemoveRightChunks()
	{
		Bounds bounds = _landscapeSlider.GlobalBounds;
		
		float boundRight = bounds.center.x;
		boundRight += bounds.extents.x;

		for (int iChunk = 0; iChunk < _livingChunks.Count; ++iChunk)
		{
			LandscapeChunk chunk = _livingChunks[iChunk];
			Vector2 chunkCenter = chunk.GlobalCenter;
			Vector2 chunkSize = chunk.GlobalChunkSize;
			
			float chunkLeft = chunkCenter.x - chunkSize.x * 0.5f;

			int chunkToRemainCount = _livingChunks.Count - _chunksToRemove.Count;
			bool isLastChunk = (chunkToRemainCount == 1);

			if (chunkLeft > boundRight && isLastChunk == false)
			{
				_chunksToRemove.Add(chunk);
			}
		}

		for (int iChunkToRemove = 0; iChunkToRemove < _chunksToRemove.Count; ++iChunkToRemove)
		{
			_PushChunkPool(_chunksToRemove[iChunkToRemove]);
		}
		
		_chunksToRemove.Clear();
	}

	/// <summary>
	/// Mirror of _AddRightChunks: prepends chunks until the leftmost chunk's left edge passes the
	/// bounds' left edge.
	/// </summary>
	private void _AddLeftChunks()
	{
		Bounds bounds = _landscapeSlider.GlobalBounds;

		float boundLeft = bounds.center.x;
		boundLeft -= bounds.extents.x;
		
		while(true)
		{
			LandscapeChunk firstChunk = _livingChunks[0];
			Vector2 size = firstChunk.GlobalChunkSize;
			Vector2 center = firstChunk.GlobalCenter;

			float chunkLeft = center.x - size.x * 0.5f;

			if (chunkLeft < boundLeft || size.x == 0.0f)
			{
				break;
			}

			LandscapeChunk newBack = _GetCleanChunk();
			Vector3 localPos = firstChunk.transform.localPosition;
			
			localPos.x += firstChunk.LocalCenter.x;
			localPos.x -= newBack.LocalCenter.x;
			localPos.x -= (firstChunk.LocalChunkSize.x + newBack.LocalChunkSize.x) * 0.5f;
			
			if (newBack != null)
			{
				newBack.transform.localPosition = localPos;
				_livingChunks.Insert(0, newBack.GetComponent<LandscapeChunk>());
			}
		}
	}


	private void _AddRightChunks()
	{
		Bounds bounds = _landscapeSlider.GlobalBounds;
		
		float boundRight = bounds.center.x;
		boundRight += bounds.extents.x;

		while(true)
		{
			// Extends from the rightmost chunk until its right edge passes the bounds' right edge;
			// a zero-width chunk also ends the loop, since adding it would never reach the edge.
			LandscapeChunk lastChunk = _livingChunks[_livingChunks.Count - 1];
			Vector2 size = lastChunk.GlobalChunkSize;
			Vector2 center = lastChunk.GlobalCenter;
			
			float chunkRight = center.x + size.x * 0.5f;

			if (chunkRight > boundRight || size.x == 0.0f)
			{
				break;
			}

			LandscapeChunk newFront = _GetCleanChunk ();
			Vector3 localPos = lastChunk.transform.localPosition;
			
			// Aligns edges with unit scale. Example: the last chunk sits at x 0 with centre 0 and
			// width 10, and the new chunk has centre 1 and width 6, giving 0 + 0 - 1 + 8 = 7; the
			// new chunk's left edge then lies at 5, on the last chunk's right edge.
			localPos.x += lastChunk.LocalCenter.x;
			localPos.x -= newFront.LocalCenter.x;
			localPos.x += (lastChunk.LocalChunkSize.x + newFront.LocalChunkSize.x) * 0.5f;
			
			if (newFront != null)
			{
				newFront.transform.localPosition = localPos;
				_livingChunks.Add(newFront.GetComponent<LandscapeChunk>());
			}
		}
	}

	/// <summary>
	/// Takes a chunk from the pool first and clones the prototype only if the pool is empty; only
	/// chunks with a nonzero maximum pad are re-randomized.
	/// </summary>
	private LandscapeChunk _GetCleanChunk()
	{
		LandscapeChunk chunk = _PopChunkPool();

		if (chunk == null)
		{
			chunk = _CreateChunk();
		}

		if (chunk.MaxPadSizeX != 0.0f)
		{
			chunk.Randomize();
		}

		return chunk;
	}

	private LandscapeChunk _CreateChunk()
	{
		LandscapeChunk prototype = _prototypeChunk;
		
		LandscapeChunk chunk = GameObject.Instantiate (prototype);
		chunk.gameObject.SetActive(true);
		chunk.name = prototype.name;
		chunk.transform.parent = transform;
		chunk.transform.localScale = prototype.transform.localScale;
		return chunk;
	}

	/// <summary>
	/// Takes the oldest pooled chunk from the front and reactivates it.
	/// </summary>
	private LandscapeChunk _PopChunkPool()
	{
		if (_chunkPool.Count > 0)
		{
			LandscapeChunk ret = _chunkPool[0];
			_chunkPool.RemoveAt(0);
			ret.gameObject.SetActive(true);

			return ret;
		}

		return null;
	}

	/// <summary>
	/// Removes the chunk from the living list, hides it and stores it for reuse.
	/// </summary>
	private void _PushChunkPool(LandscapeChunk chunk)
	{
		_livingChunks.Remove(chunk);
		chunk.gameObject.SetActive(false);
		_chunkPool.Add(chunk);
	}
}
}
