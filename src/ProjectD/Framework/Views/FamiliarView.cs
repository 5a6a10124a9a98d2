/*
 * Shows a familiar attached to its master. BindMasterTransform must be called before Sync, which
 * parents this object under the master and places it at the model's DeltaPosition. UpdatePosition
 * mirrors that offset's x by the master model's facing, and PlayAction briefly enlarges the
 * familiar.
 */
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.Util;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Views
{
    public class FamiliarView : ActorView
    {
        #region Fields
        Transform _cachedTransform;
        Transform _masterTransform;

        Vector3 _prevMasterDirection;
        bool _directionChanged;
        Vector3 _movingTargetPos;
        #endregion

        #region Bind

        public void BindFamiliarProto(FamiliarProto familiarProto)
        {
            FamiliarProto = familiarProto;
        }

        public FamiliarProto FamiliarProto
        {
            get;
            private set;
        }
        /// <summary>
        /// Without this call, Sync returns at once and the familiar stays where it is.
        /// </summary>
        public void BindMasterTransform(Transform masterTransform)
        {
            _masterTransform = masterTransform;
        }

        public void BindFamiliarModel(FamiliarModel familiarModel)
        {
            FamiliarModel = familiarModel;
            BindActorModel(familiarModel);
        }

        public FamiliarModel FamiliarModel
        {
            get;
            private set;
        }
        #endregion

        CharacterModel _MasterCharModel
        {
            get { return FamiliarModel.MasterCharModel; }
        }

        #region
        /// <summary>
        /// Caches the transform that Sync, UpdatePosition and the scale methods use.
        /// </summary>
        protected override void _OnAwake()
        {
            _cachedTransform = transform;
        }

        #endregion

        public override void Sync()
        {
            if (_masterTransform == null)
                return;

            _cachedTransform.parent = _masterTransform;
            _cachedTransform.localPosition = FamiliarModel.DeltaPosition;
        }
        
        Vector3 _masterModelDirection
        {
            get { return FamiliarModel.MasterCharModel.FrontDirection; }
        }
        /// <summary>
        /// Example: DeltaPosition (0.5, 1, 0) with the master facing x = -1 gives a local position
        /// of (-0.5, 1, 0).
        /// </summary>
        public void UpdatePosition()
        {
            if (_prevMasterDirection.x != _masterModelDirection.x)
            {
                _directionChanged = true;
                _movingTargetPos = FamiliarModel.DeltaPosition;

                _movingTargetPos.x = _movingTargetPos.x * _masterModelDirection.x;
                _cachedTransform.localPosition = _movingTargetPos;
            }
        }

        public void PlaySummoning()
        {

        }

        /// <summary>
        /// Scales the familiar to 1.2 on each axis and schedules returnScaleOne after 0.25 s.
        /// Invoke finds the method by its string name, so renaming that method stops the reset from
        /// running.
        /// </summary>
        public void PlayAction()
        {
            _cachedTransform.localScale = Vector3.one * 1.2f;
            Invoke("returnScaleOne", 0.25f);

        }

        public void PlayDying()
        {

        }

        /// <summary>
        /// Resets to unit scale, not to the scale the familiar had before PlayAction.
        /// </summary>
        void returnScaleOne()
        {
            _cachedTransform.localScale = Vector3.one;
        }
    }
}
