/*
 * Describes a spawned visual effect actor built from an EffectProto. Binding the proto starts it
 * in the OPENING state. It can follow a target transform, attach to a named pivot child and be
 * offset by a scaled delta position. A requested total duration is turned into its looping part by
 * subtracting the proto's fixed phases, and a one-shot flag tells the reader that a new duration
 * was set. Object IDs combine the effect ID with a counter shared by all EffectModels.
 */
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.States;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    [ObjectMapper.Mappable]
    public class EffectModel : ActorModel
    {
        private string _effectID = "EFFECT0000";
        private Transform _targetTransform;
        private bool _isResetLoopingDuration;
        private float _loopingDuration;
        private string _actorObjectID;
        public bool IsActorHighlight;

        private Vector3 _deltaPositionScale = Vector3.one;

        public void BindEffectProto(EffectProto effectProto)
        {
            EffectProto = effectProto;
            StateID = EffectState.OPENING;
        }

        public EffectProto EffectProto { get; private set; }

        public void BindTargetTransform(Transform targetTransform)
        {
            _targetTransform = targetTransform;
        }

        public bool HasTarget { get { return _targetTransform != null; } }

        public Transform TargetTransform { get { return _targetTransform; } }

        /// <summary>
        /// Returns null when there is no target or the proto names no pivot. Otherwise it returns
        /// the target's child with that name, which is null if no such child exists.
        /// </summary>
        public Transform PivotTransform
        {
            get
            {
                if (_targetTransform == null)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(EffectProto.PivotName))
                {
                    return null;
                }

                return _targetTransform.FindChild(EffectProto.PivotName);
            }
        }

        public void SetDeltaPositionScale(Vector3 scale)
        {
            _deltaPositionScale = scale;
        }

        /// <summary>
        /// Scales the proto's offset per axis, so a scale of (-1,1,1) mirrors it horizontally.
        /// </summary>
        public Vector3 DeltaPosition { get { return Vector3.Scale(_deltaPositionScale,EffectProto.DeltaPosition); } }

        public void SetLoopingDuration(float duration)
        {
            _isResetLoopingDuration = true;
            _loopingDuration = duration;
        }

        /// <summary>
        /// Example: a duration of 3 with opening 0.5, closing 0.5 and fade-out 1 leaves 1 second of
        /// looping. Any duration below the sum of the three phases gives 0.
        /// </summary>
        public float LoopingDuration
        {
            get
            {
                float elapsedLoopingTime = _loopingDuration -
                (EffectProto.OpeningDuration + EffectProto.ClosingDuration + EffectProto.FadeOutDuration);

                if (elapsedLoopingTime < 0f)
                {
                    return 0f;
                }

                return elapsedLoopingTime;
            }
        }

        /// <summary>
        /// Returns true only on the first call after SetLoopingDuration and clears the flag, so
        /// each new duration is reported once.
        /// </summary>
        public bool IsResetLoopingDuration()
        {
            if (_isResetLoopingDuration)
            {
                _isResetLoopingDuration = false;
                return true;
            }

            return false;
        }

        private static int _newClientObjectID = 1;

        public void MakeObjectID(string effectID)
        {
            int cid = _newClientObjectID;
            _newClientObjectID++;

            _effectID = effectID;

            _objectID = string.Format("{0}.{1}", _effectID, cid);
        }

        public string EffectID { get { return _effectID; } }

        public void BindActorObjectID(string objectId)
        {
            _actorObjectID = objectId;
        }

        public string ActorObjectID { get { return _actorObjectID; } }

        public bool IsActorEffect { get { return _actorObjectID != null; } }
    }

}
