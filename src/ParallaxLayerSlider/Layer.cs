/*
 * Start turns the LayerChunk found under the layer into a hidden prototype and keeps that chunk as
 * the first living one. Nothing moves until InitLayer hands over the slider; after that, every
 * Update pools the chunks lying wholly left of the slider's bounds, then appends chunks after the
 * last one until its right edge passes the bounds. _livingChunks runs left to right. New chunks
 * come from the pool, oldest first, or are cloned from the prototype when the pool is empty, and
 * each is randomized before it is placed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ParallaxLayerSlider
{
    /// <summary>
    /// One layer of a LayerSlider: keeps a row of LayerChunks covering the slider bounds, dropping
    /// chunks that leave on the left into a pool and appending chunks on the right. The older twin
    /// of Telreto.ProjectD.Framework.LandscapeLayer, over LayerChunk and LayerSlider.
    /// </summary>
    public class Layer : MonoBehaviour
    {
        private LayerSlider _layerSlider = null;

        private LayerChunk _prototypeChunk = null;

        [SerializeField]
        private List<LayerChunk> _livingChunks = new List<LayerChunk>();

        [SerializeField]
        private List<LayerChunk> _chunkPool = new List<LayerChunk>();

        private List<LayerChunk> _chunksToRemove = new List<LayerChunk>();

        private void Start()
        {
            var chunk = GetComponentInChildren<LayerChunk>();

            // The clone is taken before the Randomize below, so the prototype keeps the chunk as
            // authored.
            _prototypeChunk = Instantiate(chunk);
            _prototypeChunk.transform.parent = transform;
            _prototypeChunk.transform.localScale = Vector3.one;
            _prototypeChunk.transform.localPosition = Vector3.zero;
            _prototypeChunk.gameObject.SetActive(false);
            // Instantiate adds a "(Clone)" suffix to the copy's name, so the original name is
            // restored here and on every chunk made from the prototype.
            _prototypeChunk.gameObject.name = chunk.name;

            chunk.Randomize();
            _livingChunks.Add(chunk);

            _RefreshChunks();
        }

        private void Update()
        {
            _RefreshChunks();
        }

        public void InitLayer(LayerSlider layerSlider)
        {
            _layerSlider = layerSlider;
        }

        private void _RefreshChunks()
        {
            // Before InitLayer there are no bounds to test against, so the layer stays as Start
            // left it.
            if (_layerSlider == null)
            {
                return;
            }

            // Removal runs before adding, so chunks that have left can be reused in the same
            // frame.
            _RemoveLeftChunks();
            _AddRightChunks();
        }

        private void _RemoveLeftChunks()
        {
            var bounds = _layerSlider.GlobalBounds;
            var boundLeft = bounds.center.x - bounds.extents.x;

            // Chunks are collected first and pooled after the loop, because removing from
            // _livingChunks while enumerating it would throw.
            foreach (var chunk in _livingChunks)
            {
                var chunkRight = chunk.GlobalCurCenterPosition.x + chunk.GlobalCurChunkSize.x * 0.5f;

                // The last remaining chunk is never removed, because adding reads the last chunk.
                var isLastChunk = (_livingChunks.Count - _chunksToRemove.Count == 1);
                if (chunkRight < boundLeft && isLastChunk == false)
                {
                    _chunksToRemove.Add(chunk);
                }
            }

            foreach (var chunk in _chunksToRemove)
            {
                _PushChunkPool(chunk);
            }

            _chunksToRemove.Clear();
        }

        private void _AddRightChunks()
        {
            var bounds = _layerSlider.GlobalBounds;
            var boundRight = bounds.center.x + bounds.extents.x;

            while (true)
            {
                var lastChunk = _livingChunks[_livingChunks.Count - 1];
                var size = lastChunk.GlobalCurChunkSize;
                var chunkRight = lastChunk.GlobalCurCenterPosition.x + size.x * 0.5f;

                // A zero-width chunk would never move the right edge, so the loop stops instead of
                // appending forever. Example: with a bound right of 20 and a last chunk centred at
                // 12 and 10 wide, the chunk ends at 17, so one more is added.
                if (chunkRight > boundRight || size.x == 0f)
                {
                    break;
                }

                var newChunk = _GetCleanChunk();
                // The new chunk's center is one half-width from each neighbour's. Example: widths
                // 10 and 6 give an offset of 8.
                var localPos = lastChunk.transform.localPosition;
                // The offsets use the chunks' local centre and size in the layer's space, while
                // the bound test above uses their global values.
                localPos.x += lastChunk.CurCenterPosition.x;
                localPos.x -= newChunk.CurCenterPosition.x;
                localPos.x += (lastChunk.CurChunkSize.x + newChunk.CurChunkSize.x) * 0.5f;

                newChunk.transform.localPosition = localPos;
                _livingChunks.Add(newChunk);
            }
        }

        private LayerChunk _GetCleanChunk()
        {
            var chunk = _PopChunkPool();
            if (chunk == null)
            {
                chunk = _CreateChunk();
            }

            chunk.Randomize();
            return chunk;
        }

        private LayerChunk _CreateChunk()
        {
            // The prototype is inactive, so its clone is switched on here; _AddRightChunks sets
            // its position later.
            var chunk = Instantiate(_prototypeChunk);
            chunk.gameObject.SetActive(true);
            chunk.name = _prototypeChunk.name;
            chunk.transform.parent = transform;
            chunk.transform.localScale = _prototypeChunk.transform.localScale;
            return chunk;
        }

        private LayerChunk _PopChunkPool()
        {
            if (_chunkPool.Count == 0)
            {
                return null;
            }

            // Taking from the front while _PushChunkPool adds at the back reuses chunks in the
            // order they were pooled.
            var chunk = _chunkPool[0];
            _chunkPool.RemoveAt(0);
            chunk.gameObject.SetActive(true);
            return chunk;
        }

        private void _PushChunkPool(LayerChunk chunk)
        {
            _livingChunks.Remove(chunk);
            // A pooled chunk stays a child of the layer, only deactivated, until _PopChunkPool
            // hands it out again.
            chunk.gameObject.SetActive(false);
            _chunkPool.Add(chunk);
        }
    }
}
