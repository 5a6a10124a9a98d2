/*
 * Switches on a ScreenOverlay image effect on the world camera while any object has an action
 * skill emphasized or selected, and draws the two highlight layers through a second camera that
 * renders after the world camera. TryPrepare needs BindWorldCamera to have run first: it parents
 * the highlight camera to the world camera, sets the draw order of the two cameras and hands the
 * new camera back to the world camera controller. Skill events add object IDs to one shared list
 * and end, ground-click, cancel and death events remove them. The overlay turns on with the first
 * ID and off when the list empties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;

namespace Telreto.ProjectD.Content.Controllers
{
    public class InGameHighlightController : BaseBehaviour
    {
        // managed class..
        Framework.Controllers.WorldCameraController _worldCameraController = null;

        /// <summary>
        /// IDs of objects that currently hold a skill highlight, kept free of duplicates by
        /// _ShowSkillHighlight. The overlay stays enabled while the list has at least one entry.
        /// </summary>
        List<string> _skillObjectIDs = new List<string>();

        // Externals..

        public void BindWorldCamera(Framework.Controllers.WorldCameraController worldCameraController)
        {
            _worldCameraController = worldCameraController;
        }

        // LifeCycle methods..

        public bool TryPrepare()
        {
            if (null == _worldCameraController)
            {
                return false;
            }

            var worldCameraTransform = _worldCameraController.transform;
            var worldCamera = _worldCameraController.gameObject.GetComponent<Camera>();

            // decide to add highlight camera with spec..
            var highlightCameraObj = new GameObject("HighlightCamera");
            highlightCameraObj.transform.parent = worldCameraTransform;
            highlightCameraObj.transform.localPosition = Vector3.zero;
            highlightCameraObj.transform.localRotation = Quaternion.identity;
            highlightCameraObj.transform.localScale = Vector3.one;

            var highlightCamera = highlightCameraObj.AddComponent<Camera>();
            if (null == highlightCamera)
            {
                return false;
            }
            // Depth -1 here and -2 for the world camera make the world camera render first. Both
            // clear only the depth buffer, so the highlight pass draws on top of the world image
            // instead of wiping it.
            highlightCamera.depth = -1;
            highlightCamera.fieldOfView = worldCamera.fieldOfView;
            highlightCamera.clearFlags = CameraClearFlags.Depth;

            worldCamera.depth = highlightCamera.depth - 1;
            worldCamera.clearFlags = CameraClearFlags.Depth;

            int skillBatchMask = 0;
            // The mask holds only the two highlight layers. Masking the index with 31 keeps the
            // shift within 32 bits; for example, an undefined name (NameToLayer gives -1) becomes
            // bit 31.
            skillBatchMask |= (1 << (LayerMask.NameToLayer("CharacterHighlight") & 31));
            skillBatchMask |= (1 << (LayerMask.NameToLayer("CarpetHighlight") & 31));
            highlightCamera.cullingMask = skillBatchMask;

            if (null != _worldCameraController)
            {
                _worldCameraController.BindHighlightCamera(highlightCamera);
            }

            return true;
        }

        protected override void _OnAwake()
        {
            _RegisterEvents();
        }

        protected override void _OnDestroy()
        {
            _UnregisterEvents();
        }

        private void _RegisterEvents()
        {
            ObjectEventManager.RegisterEvent<ActionSkillEmphasisStartEvent>(_OnActionSkillEmphasisStart);
            ObjectEventManager.RegisterEvent<ActionSkillEmphasisEndEvent>(_OnActionSkillEmphasisEnd);
            ObjectEventManager.RegisterEvent<ActionSkillSelectedObjectEvent>(_OnActionSkillSelected);
            ObjectEventManager.RegisterEvent<GroundClickedObjectEvent>(_OnGroundClicked);
            ObjectEventManager.RegisterEvent<ActionSkillCancelObjectEvent>(_OnActionSkillCancel);
            ObjectEventManager.RegisterEvent<CharacterDiedObjectEvent>(_OnCharacterDied);
        }

        private void _UnregisterEvents()
        {
            ObjectEventManager.UnregisterEvent<ActionSkillEmphasisStartEvent>(_OnActionSkillEmphasisStart);
            ObjectEventManager.UnregisterEvent<ActionSkillEmphasisEndEvent>(_OnActionSkillEmphasisEnd);
            ObjectEventManager.UnregisterEvent<ActionSkillSelectedObjectEvent>(_OnActionSkillSelected);
            ObjectEventManager.UnregisterEvent<GroundClickedObjectEvent>(_OnGroundClicked);
            ObjectEventManager.UnregisterEvent<ActionSkillCancelObjectEvent>(_OnActionSkillCancel);
            ObjectEventManager.UnregisterEvent<CharacterDiedObjectEvent>(_OnCharacterDied);
        }

        /// <summary>
        /// Emphasis start and skill selection add the ID, while emphasis end, ground click, cancel
        /// and the character's death remove it.
        /// </summary>
        private void _OnActionSkillEmphasisStart(ActionSkillEmphasisStartEvent ev)
        {
            _ShowSkillHighlight(ev.ObjectID);
        }

        private void _OnActionSkillEmphasisEnd(ActionSkillEmphasisEndEvent ev)
        {
            _HideSkillHighlight(ev.ObjectID);
        }

        private void _OnActionSkillSelected(ActionSkillSelectedObjectEvent ev)
        {
            _ShowSkillHighlight(ev.ObjectID);
        }

        private void _OnGroundClicked(GroundClickedObjectEvent ev)
        {
            _HideSkillHighlight(ev.ObjectID);
        }

        private void _OnActionSkillCancel(ActionSkillCancelObjectEvent ev)
        {
            _HideSkillHighlight(ev.ObjectID);
        }

        private void _OnCharacterDied(CharacterDiedObjectEvent ev)
        {
            var objID = ev.CharacterModel.ObjectID;
            _HideSkillHighlight(objID);
        }

        /// <summary>
        /// A repeated ID returns before touching the overlay, so showing A twice and hiding A once
        /// still turns the overlay off.
        /// </summary>
        private void _ShowSkillHighlight(string objID)
        {
            if (_skillObjectIDs.Contains(objID))
            {
                return;
            }
                
            _skillObjectIDs.Add(objID);

            _SetSkillHighlightEffect(true);
        }

        /// <summary>
        /// Example: show A, show B, hide A leaves one ID and the overlay stays on; hide B then
        /// empties the list and switches it off. An unknown ID also disables the overlay if the
        /// list is already empty.
        /// </summary>
        private void _HideSkillHighlight(string objID)
        {
            if (_skillObjectIDs.Contains(objID))
            {
                _skillObjectIDs.Remove(objID);
            }

            if (_skillObjectIDs.Count == 0)
            {
                _SetSkillHighlightEffect(false);
            }
        }

        /// <summary>
        /// The overlay component is added to the world camera on first use and configured only then
        /// (shader, multiply blend, intensity 0.5, white texture). Later calls only flip its
        /// enabled flag.
        /// </summary>
        private void _SetSkillHighlightEffect(bool enable)
        {
            var screenOverLay = _worldCameraController.gameObject.GetComponent<ScreenOverlay>();

            if (null == screenOverLay)
            {
                screenOverLay = _worldCameraController.gameObject.AddComponent<ScreenOverlay>();
                screenOverLay.overlayShader = Shader.Find("Hidden/BlendModesOverlay");
                screenOverLay.blendMode = ScreenOverlay.OverlayBlendMode.Multiply;
                screenOverLay.intensity = 0.5f;
                screenOverLay.texture = Texture2D.whiteTexture;
            }

            screenOverLay.enabled = enable;
        }

    }
}
