/*
 * Shows an effect in up to three phases, opening, looping and closing, each cloned from a prefab
 * path in the bound EffectProto. _OnAwake caches the transform that AsyncLoad clones under, so it
 * must run first. AsyncLoad loads the phases and hides the view. Sync then attaches the view to
 * the model's pivot or target and mirrors it for a left-facing model. The Play methods start
 * phases and record the latest one, and OnPlayClosing plays the closing phase if it loaded and
 * otherwise fades or hides the recorded phase.
 */
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.Util;
using System.Collections;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Views
{
    public class EffectView : ActorView
    {
        #region Fields

        Transform _cachedTransform;
        /// <summary>
        /// Holds the phase most recently started by PlayOpening, PlayLooping or OnPlayClosing, or
        /// null when the last of those calls found no loaded instance.
        /// </summary>
        Transform _playingEffectTransform;

        /// <summary>
        /// These hold the clones made by AsyncLoad, and each is null if its prefab path failed to
        /// load.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        Transform _openingEffectTransform;

        [HideInInspector]
        [SerializeField]
        Transform _loopingEffectTransform;

        [SerializeField]
        [HideInInspector]
        Transform _closingEffectTransform;

        #endregion


        #region Bind
        public void BindEffectProto(EffectProto effectProto)
        {
            EffectProto = effectProto;
        }

        public EffectProto EffectProto
        {
            get;
            private set;
        }

        public void BindEffectModel(EffectModel effectModel)
        {
            EffectModel = effectModel;
            BindActorModel(effectModel);
        }

        public EffectModel EffectModel
        {
            get;
            private set;
        }
        #endregion
        #region Virtual Methods

        /// <summary>
        /// Also finds a GroupSortingOrderSetter among the children and records its starting layer
        /// name; both properties stay null when none is found.
        /// </summary>
        protected override void _OnAwake()
        {
            _cachedTransform = transform;

            SortingOrderSetter = GetComponentInChildren<GroupSortingOrderSetter>();
            if(SortingOrderSetter != null)
                InitialSortingLayerName = SortingOrderSetter.SortingLayerName;
        }

        public override IEnumerator AsyncLoad()
        {
            // The result is ignored; a missing prefab leaves this phase null, and each later step
            // skips it.
            _TryLoadEffect(EffectProto.OpeningPrefabPath, out _openingEffectTransform);

            if (_TryLoadEffect(EffectProto.LoopingPrefabPath, out _loopingEffectTransform))
            {
                // Only the looping phase gets a fade component added, and only when
                // FadeOutDuration is nonzero; the component starts disabled so it waits for
                // _OnHideEffect.
                if(EffectProto.FadeOutDuration != 0)
                {
                    NcChangeAlpha changeAlphaScript= _loopingEffectTransform.gameObject.AddComponent<NcChangeAlpha>();
                    changeAlphaScript.SetChangeTime(0f, EffectProto.FadeOutDuration, 1f, 0f);
                    changeAlphaScript.enabled = false;
                }
            }

            _TryLoadEffect(EffectProto.ClosingPrefabPath, out _closingEffectTransform);

            gameObject.SetActive(false);

            // All loading above is synchronous, so this yield only makes the coroutine end one
            // frame later.
            yield return null;
        }

        /// <summary>
        /// Returns 0 for a null transform or for one without NcChangeAlpha, and otherwise returns
        /// that component's m_fChangeTime.
        /// </summary>
        private float _SafeGetEffectChangeAlphaTime(Transform effectTransform)
        {
            if (effectTransform == null)
                return 0f;

            NcChangeAlpha changeAlpha = effectTransform.GetComponent<NcChangeAlpha>();
            if (changeAlpha == null)
                return 0f;

            return changeAlpha.m_fChangeTime;
        }

        /// <summary>
        /// If the load fails, it sets the out value to null and returns false; otherwise it clones
        /// the prefab under _cachedTransform, so _OnAwake must already have run.
        /// </summary>
        bool _TryLoadEffect(string effectPrefabPath, out Transform outTransform)
        {
            GameObject effectPrefab;
            if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(effectPrefabPath, out effectPrefab))
            {
                outTransform = null;
                return false;
            }

            outTransform = CloningHelper.Clone(_cachedTransform, effectPrefab.transform);

            // If NcChangeAlpha component exists, initialize it
            NcChangeAlpha changeAlpha = outTransform.GetComponent<NcChangeAlpha>();
            // Disabling the component stops the prefab's own fade from running at spawn, and its
            // delay time is cleared.
            if (changeAlpha != null)
            {
                changeAlpha.enabled = false;
                changeAlpha.m_fDelayTime = 0f;
            }

            return true;
        }

        public override void Sync()
        {
            // Replay setup covers each loaded phase, skips null ones, and runs only when IsSafe
            // returns true.
            if (NcEffectBehaviour.IsSafe())
            {
                _PrepareEffect(_openingEffectTransform);
                _PrepareEffect(_loopingEffectTransform);
                _PrepareEffect(_closingEffectTransform);
            }

            // Without a target, the parent and position are left as they are.
            if (EffectModel.HasTarget)
            {
                Transform EffectPivotTransform = EffectModel.PivotTransform;

                if (EffectPivotTransform != null)
                {
                    _cachedTransform.parent = EffectPivotTransform;
                    // The highlight layer depends on the pivot name: exactly FootingPivot gives
                    // CarpetHighlight, and any other name gives CharacterHighlight.
                    if (EffectModel.IsActorHighlight)
                    {
                        string PivotName = EffectModel.EffectProto.PivotName;
                        if (PivotName.Equals("FootingPivot"))
                        { 
                            ChangeLayer(transform, "CarpetHighlight", true);
                        }
                        else
                        {
                            ChangeLayer(transform, "CharacterHighlight", true);
                        }
                    }
                }
                else
                {
                    Transform EffectTargetTransform = EffectModel.TargetTransform;
                    _cachedTransform.parent = EffectTargetTransform;
                 }

                _cachedTransform.localPosition = Vector3.zero;

         }

            // First undo the flip from the previous Sync by restoring the rotation and scale saved
            // before it. A flag marks a saved rotation, and zero scale means that no scale was saved.
            Vector3 effectModelDirection = EffectModel.FrontDirection;
            if (_hasCachedRotation)
                _cachedTransform.localRotation = _cachedRotation;

            if (_cachedScale != Vector3.zero)
                _cachedTransform.localScale = _cachedScale;

            // Example: for a model facing x = -1 with scale (1,1,1), the view is turned 180
            // degrees about y and given scale (1,1,-1). Each later Sync restores the saved values
            // first, so flips never stack, and a Sync that faces right leaves the restored values
            // in place.
            if (effectModelDirection.x < 0)
            {
                _cachedRotation = _cachedTransform.localRotation;
                _hasCachedRotation = true;
                _cachedTransform.Rotate(0f, 180f, 0f);

                _cachedScale = _cachedTransform.localScale;
                Vector3 negativeScale = _cachedScale;
                negativeScale.z *= (-1f);
                _cachedTransform.localScale = negativeScale;
            }

            
        }
        
        /// <summary>
        /// The saved values persist across Syncs and are never cleared, so after the first flip
        /// every Sync resets the rotation and scale to the values saved at the most recent flip.
        /// </summary>
        private Quaternion _cachedRotation = Quaternion.identity;
        private bool _hasCachedRotation = false;
        private Vector3 _cachedScale = Vector3.zero;

        private void _PrepareEffect(Transform effectTransform)
        {
            if (effectTransform != null)
            {
                NsEffectManager.SetReplayEffect(effectTransform.gameObject);
            }
        }
        /// <summary>
        /// Starting a phase does not hide the phase that was playing before it.
        /// </summary>
        public void PlayOpening()
        {
            if (_TryPlayEffect(_openingEffectTransform))
            {
                _playingEffectTransform = _openingEffectTransform;
            }
            else
            {
                _playingEffectTransform = null;
            }
        }

        public void PlayLooping()
        {
            if (_TryPlayEffect(_loopingEffectTransform))
            {
                _playingEffectTransform = _loopingEffectTransform;
            }
            else
            {
                _playingEffectTransform = null;
            }
        }

        /// <summary>
        /// Returns null when the closing phase plays, so a caller yielding on it waits only one
        /// frame; otherwise it returns the result of hiding the recorded phase.
        /// </summary>
        public YieldInstruction OnPlayClosing()
        {
            if (_TryPlayEffect(_closingEffectTransform))
            {
                _playingEffectTransform = _closingEffectTransform;
                return null;
            }

            return _OnHideEffect(_playingEffectTransform);
        }

        /// <summary>
        /// Returns null when there is nothing to hide. Without NcChangeAlpha, the object is
        /// deactivated at once. Otherwise the fade time is set to FadeOutDuration, the fade is
        /// enabled and restarted, and the caller gets a wait of that length, for example 0.5 s for
        /// a FadeOutDuration of 0.5.
        /// </summary>
        YieldInstruction _OnHideEffect(Transform effectTransform)
        {
            if (effectTransform == null)
                return null;

            var effectGameObject = effectTransform.gameObject;
            var changeAlpha = effectGameObject.GetComponent<NcChangeAlpha>();
            if (changeAlpha == null)
            {
                effectGameObject.SetActive(false);
                return null;
            }

            changeAlpha.m_fChangeTime = EffectProto.FadeOutDuration;
            changeAlpha.enabled = true;
            changeAlpha.Restart();

            return new WaitForSeconds(EffectProto.FadeOutDuration);
        }

        bool _TryPlayEffect(Transform effectTransform)
        {
            if (effectTransform == null)
                return false;

            // The model's y and z are swapped for the local position, so DeltaPosition (1, 2, 3)
            // becomes (1, 3, 2).
            effectTransform.localPosition = new Vector3( EffectModel.DeltaPosition.x, EffectModel.DeltaPosition.z, EffectModel.DeltaPosition.y);

            var effectGameObject = effectTransform.gameObject;
            effectGameObject.SetActive(true);
            NsEffectManager.RunReplayEffect(effectGameObject, false);

            var changeAlpha = effectTransform.GetComponent<NcChangeAlpha>();
            // Any fade is restarted and then disabled, so it stays idle until _OnHideEffect
            // enables it.
            if (changeAlpha != null)
            {
                changeAlpha.Restart();
                changeAlpha.enabled = false;

            }

            return true;
        }
        
        public GroupSortingOrderSetter SortingOrderSetter
        {
            get;
            private set;
        }

        public string InitialSortingLayerName
        {
            get;
            private set;
        }



        #endregion
    }

}
