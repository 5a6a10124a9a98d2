/*
 * Tiles pooled copies of one ground chunk along x so they cover a render window, and keeps them
 * ordered left to right in a fixed-capacity deque. Awake turns the source chunk into the pool's
 * inactive prefab. The first UpdateChunks places a seed chunk and grows the row both ways; later
 * calls drop chunks left of the buffered window and append on the right. When chunks use predicted
 * positions, each chunk's pad and seed are derived from its neighbor's seed by stepping a
 * ReversibleRandom forward or back.
 */
using System;
using UnityEngine;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Framework.Types;
namespace Telreto.ProjectD.Framework {
    [Serializable]
    public class GroundLayer : MonoBehaviour {
        [SerializeField]
        private MapObjectType _templateMapObjType;
        [SerializeField]
        private GroundChunk _sourceChunk;
        private Transform _sourceTransform;
        private Transform _cachedTransform;
        private ObjectPool _objPool;
        private ReversibleRandom _reversibleRand = new ReversibleRandom(0ul);
        private CircularDeque<GroundChunk> _chunks = new CircularDeque<GroundChunk>(32);
        /// <summary>
        /// Local x where the seed chunk goes; Awake overwrites it, so SetDeltaSeedPosition only has
        /// an effect when called after Awake.
        /// </summary>
        private Vector3 _seedPos = Vector3.zero;
        public void SetTemplateMapObjectType(MapObjectType mapObjType) {
            _templateMapObjType = mapObjType;
        }
        public void BindSourceChunk(GroundChunk sourceChunk) {
            _sourceChunk = sourceChunk;
        }
        public void SetDeltaSeedPosition(float xDelta) {
            _seedPos.x += xDelta;
        }
        public void Awake() {
            _cachedTransform = base.transform;
            _sourceTransform = _sourceChunk.transform;
            Vector3 seedPos = _sourceTransform.localPosition;
            // The source is reset to the origin and deactivated so pooled copies start hidden and
            // at zero; its former position becomes the seed position.
            _sourceTransform.localPosition = Vector3.zero;
            GameObject sourceObj = _sourceTransform.gameObject;
            sourceObj.SetActive(false);
            ObjectPool pool = base.gameObject.AddComponent<ObjectPool>();
            pool.BindPrefab(sourceObj);
            _seedPos = seedPos;
            _objPool = pool;
        }
        /// <summary>
        /// The first call fills exactly the visible span and then trims past the buffer; later
        /// calls only trim on the left and extend on the right, covering the buffered span.
        /// </summary>
        public void UpdateChunks(Bounds renderBounds, float bufferRange) {
            float left = renderBounds.center.x - renderBounds.extents.x;
            float right = renderBounds.center.x + renderBounds.extents.x;
            if (_chunks.Count == 0) {
                _AddSeedChunk();
                _AddLeftChunks(left, right);
                _AddRightChunks(left, right);
                _RemoveLeftChunks(left - bufferRange);
                _RemoveRightChunks(right + bufferRange);
            } else {
                _RemoveLeftChunks(left - bufferRange);
                _AddRightChunks(left - bufferRange, right + bufferRange);
            }
        }
        private void _AddSeedChunk() {
            GroundChunk seedChunk;
            if (!_TryMakeChunk(_seedPos, 0f, out seedChunk)) {
                return;
            }
            _chunks.TryPushBack(seedChunk);
        }
        private void _AddLeftChunks(float renderBoundLocalLeft, float renderBoundLocalRight) {
            // Prepends chunks until the front chunk's left edge reaches the left bound; the loop
            // is capped by the free slots counted at entry, and a failed allocation ends it.
            for (int freeCount = _chunks.Capacity - _chunks.Count, index = 0; index != freeCount; index++) {
                GroundChunk frontChunk;
                if (!_chunks.TryPeekFront(out frontChunk)) {
                    break;
                }
                float chunkLeft = frontChunk.LocalLeft;
                if (chunkLeft < renderBoundLocalLeft) {
                    break;
                }
                Vector3 chunkPos = frontChunk.CachedTransform.localPosition;
                // A front chunk lying wholly right of the window is walked left by MaxStep until
                // its right edge drops below the bound, then moved back one step, so the new chunk
                // lands near the window. Example: right edge 50, bound 30, step 6 give 44, 38, 32,
                // 26, then back to 32, a net shift of -18.
                if (chunkLeft > renderBoundLocalRight) {
                    Vector3 maxStep = frontChunk.MaxStep;
                    float chunkRight = frontChunk.LocalRight;
                    for (int stepIndex = 0; stepIndex != freeCount; stepIndex++) {
                        if (chunkRight < renderBoundLocalRight) {
                            chunkPos.x += maxStep.x;
                            break;
                        }
                        chunkPos.x -= maxStep.x;
                        chunkLeft -= maxStep.x;
                        chunkRight -= maxStep.x;
                    }
                }
                GroundChunk newChunk;
                if (!_TryMakeChunk(chunkPos, -1f, out newChunk)) {
                    break;
                }
                _chunks.TryPushFront(newChunk);
            }
        }
        /// <summary>
        /// Pops front chunks whose right edge is at or left of the bound and returns them to the
        /// pool, stopping at the first chunk that still reaches past it.
        /// </summary>
        private void _RemoveLeftChunks(float renderBoundLocalLeft) {
            GroundChunk chunk;
            while (_chunks.TryPeekFront(out chunk)) {
                float chunkRight = chunk.LocalRight;
                if (chunkRight > renderBoundLocalLeft) {
                    break;
                }
                if (!_chunks.TryPopFront(out chunk)) {
                    break;
                }
                _FreeChunk(chunk);
            }
        }
        private void _AddRightChunks(float renderBoundLocalLeft, float renderBoundLocalRight) {
            for (int freeCount = _chunks.Capacity - _chunks.Count, index = 0; index != freeCount; index++) {
                GroundChunk backChunk;
                if (!_chunks.TryPeekBack(out backChunk)) {
                    break;
                }
                float chunkRight = backChunk.LocalRight;
                if (chunkRight > renderBoundLocalRight) {
                    break;
                }
                Vector3 chunkPos = backChunk.CachedTransform.localPosition;
                // Mirrors the left case: a back chunk wholly left of the window is walked right by
                // MaxStep until its left edge passes the left bound, then stepped back once; a
                // zero MaxStep skips the walk.
                if (chunkRight < renderBoundLocalLeft) {
                    Vector3 maxStep = backChunk.MaxStep;
                    if (maxStep.x > 0f) {
                        float chunkLeft = backChunk.LocalLeft;
                        for (int stepIndex = 0; stepIndex != freeCount; stepIndex++) {
                            if (chunkLeft > renderBoundLocalLeft) {
                                chunkPos.x -= maxStep.x;
                                break;
                            }
                            chunkPos.x += maxStep.x;
                            chunkLeft += maxStep.x;
                            chunkRight += maxStep.x;
                        }
                    }
                }
                GroundChunk newChunk;
                if (!_TryMakeChunk(chunkPos, 1f, out newChunk)) {
                    break;
                }
                _chunks.TryPushBack(newChunk);
            }
        }
        /// <summary>
        /// Pops back chunks whose left edge is at or right of the bound.
        /// </summary>
        private void _RemoveRightChunks(float renderBoundLocalRight) {
            GroundChunk chunk;
            while (_chunks.TryPeekBack(out chunk)) {
                float chunkLeft = chunk.LocalLeft;
                if (chunkLeft < renderBoundLocalRight) {
                    break;
                }
                if (!_chunks.TryPopBack(out chunk)) {
                    break;
                }
                _FreeChunk(chunk);
            }
        }
        /// <summary>
        /// dir -1 places the chunk left of oldChunkPos, 1 places it right, and 0 places it exactly
        /// there for the seed chunk; returns false only when the pool yields no object.
        /// </summary>
        private bool _TryMakeChunk(Vector3 oldChunkPos, float dir, out GroundChunk outChunkController) {
            GameObject chunkObj;
            if (!_objPool.TryAllocObject(_sourceTransform.name, out chunkObj)) {
                outChunkController = null;
                return false;
            }
            GroundChunk chunk = chunkObj.GetComponent<GroundChunk>();
            if (!chunk.UsePredictedPosition) {
                chunk.Randomize();
            } else {
                GroundChunk neighbor = null;
                // The pad span is rounded to a whole number and used as a modulus: with min 1 and
                // max 4 the span is 3, so a value of 10 gives pad 1 + 10 % 3 = 2.
                ulong padRange = Convert.ToUInt64(chunk.MaxPadSizeX - chunk.MinPadSizeX);
                if (padRange == 0ul) {
                    chunk.SetCurrentPadSizeX(chunk.MinPadSizeX);
                } else if (dir < 0f) {
                    // Going left, the front chunk's seed is stepped back once; that earlier value
                    // sets this chunk's pad and becomes its own seed.
                    _chunks.TryPeekFront(out neighbor);
                    _reversibleRand.SetSeed(neighbor.PositionSeed);
                    ulong prevSeed = _reversibleRand.Prev();
                    chunk.SetCurrentPadSizeX(chunk.MinPadSizeX + (float)(prevSeed % padRange));
                    chunk.PositionSeed = Convert.ToInt32(prevSeed);
                } else if (dir > 0f) {
                    // Going right, the pad comes from the back chunk's current value, and this
                    // chunk's seed is the next value in the sequence.
                    _chunks.TryPeekBack(out neighbor);
                    _reversibleRand.SetSeed(neighbor.PositionSeed);
                    chunk.SetCurrentPadSizeX(chunk.MinPadSizeX + (float)(_reversibleRand.Current % padRange));
                    chunk.PositionSeed = Convert.ToInt32(_reversibleRand.Next());
                } else {
                    // The seed chunk has no neighbor, so its pad comes from its own serialized
                    // seed.
                    chunk.SetCurrentPadSizeX(chunk.MinPadSizeX + (float)(Convert.ToUInt64(chunk.PositionSeed) % padRange));
                }
            }
            Vector3 newPos = oldChunkPos;
            // Moves one full step, the fitted width plus the current pad, from the neighbor's
            // position; dir 0 leaves the seed position as it is.
            newPos.x += chunk.CurrentStep.x * dir;
            Transform chunkTransform = chunkObj.transform;
            chunkTransform.parent = _cachedTransform;
            chunkTransform.localScale = _sourceTransform.localScale;
            chunkTransform.localPosition = newPos;
            // After a leftward placement, the pad the chunk keeps on its left edge is recomputed
            // from one step before its own seed. That is the same value the next chunk placed to
            // its left takes as its seed and pad, so this left edge matches that chunk's right
            // edge.
            if (chunk.UsePredictedPosition && dir < 0f) {
                ulong reversePadRange = Convert.ToUInt64(chunk.MaxPadSizeX - chunk.MinPadSizeX);
                if (reversePadRange > 0ul) {
                    _reversibleRand.SetSeed(chunk.PositionSeed);
                    ulong seed = _reversibleRand.Prev();
                    chunk.SetCurrentPadSizeX(chunk.MinPadSizeX + (float)(seed % reversePadRange));
                } else {
                    chunk.SetCurrentPadSizeX(chunk.MinPadSizeX);
                }
            }
            outChunkController = chunk;
            return true;
        }
        private void _FreeChunk(GroundChunk delChunk) {
            _objPool.FreeObject(delChunk.gameObject);
        }
        public MapObjectType TemplateMapObjectType {
            get {
                return _templateMapObjType;
            }
        }
        public Transform CachedTransform {
            get {
                return _cachedTransform;
            }
        }
    }
}
