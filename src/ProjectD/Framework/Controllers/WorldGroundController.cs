/*
 * Turns ground touches into action-skill targeting. An ActionSkillSelectedObjectEvent stores the
 * caster, skill ID and search info. While the ground is held, Update moves the range marker to the
 * stage hit point, works out which characters fall in the main and sub areas, and highlights them.
 * On release the collected IDs go out in an ActionSkillAreaSelectObjectEvent, or a cancel event is
 * raised, and the selection is cleared. BindStageSpace and BindWorldStageControllable must be
 * called before start and before any event arrives, because marker cloning and every handler
 * depend on them.
 */
using System.Collections.Generic;
using UnityEngine;

using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.States;

namespace Telreto.ProjectD.Framework.Controllers
{
    public class WorldGroundController : WorldObjectController
    {
        /// <summary>
        /// Parent for every cloned skill-area marker; it is set through BindStageSpace and read
        /// only when the markers are loaded.
        /// </summary>
        private Transform _stageSpaceTransform;

        private Transform _mainSkillAreaTranform;
        private Transform _mainSkillSelectedTransform;

        private Transform _subSkillAreaTranform;

        private Transform _cancelSkillAreaTransform;

        private Transform _aoeSkillAreaTransform;
        private Transform _aoeSkillSelectedTransform;
        /// <summary>
        /// Set by a skill selection and cleared by a reset; it gates _DrawActionSkillScope and is
        /// one of the four conditions of IsSelectingActionSkill.
        /// </summary>
        private bool _drawActionSkillArea = false;

        private string _curActionSkillID;

        /// <summary>
        /// Search rules from the selection event: the kind of target, the team filters, whether
        /// sub-targeting is used, and the ellipse builders for both areas.
        /// </summary>
        private ActionSkillModel.ActionSkillTargetSearchInfo _skillSearchInfo;
        /// <summary>
        /// Controller of the character using the skill; null means no skill is being aimed, which
        /// also makes OnPress fall back to waiting.
        /// </summary>
        private CharacterController _skillUseCtrl;

        /// <summary>
        /// Whichever of the four main or AOE markers is shown, or null when none is; _HideArea
        /// deactivates it and clears this reference, so only one is active at a time.
        /// </summary>
        private Transform _circleAreaTransform;

        /// <summary>
        /// Rebuilt on every held frame by the outline updates: main-area or single targets go here
        /// and sub-area targets go in the next list. Both are emptied on reset, and in the area
        /// case an actor can appear in both lists.
        /// </summary>
        private List<string> _targetObjectIDs = new List<string>();
        private List<string> _subTargetObjectIDs = new List<string>();

        /// <summary>
        /// Either WAITING or PRESSING; Update only redraws and retargets while PRESSING.
        /// </summary>
        private string _buttonStateID = ButtonState.WAITING;

        /// <summary>
        /// Loads the six skill-area markers named in AppConfig under the stage space, hidden, on the
        /// highlight layer.
        /// </summary>
        protected override void _OnStartSucceeded()
        {
            // BindStageSpace must already have run, because each marker is cloned under
            // _stageSpaceTransform.
            ResourceManager temp = ResourceManager.Instance;

            var highLightPath = "CharacterHighlight";
            var config = AppConfig.Instance;
            _mainSkillAreaTranform = _LoadSkillArea(temp, config.ActionSkillCircleArea, highLightPath);
            _mainSkillSelectedTransform = _LoadSkillArea(temp, config.ActionSkillCircleSelected, highLightPath);
            _subSkillAreaTranform = _LoadSkillArea(temp, config.ActionSkillCircleAreaSplash, highLightPath);
            _cancelSkillAreaTransform = _LoadSkillArea(temp, config.ActionSkillCancelArea, highLightPath);
            _aoeSkillAreaTransform = _LoadSkillArea(temp, config.AOESkillCircleArea, highLightPath);
            _aoeSkillSelectedTransform = _LoadSkillArea(temp, config.AOESkillCircleSelected, highLightPath);
        }

        /// <summary>
        /// Returns null if the prefab cannot be loaded; otherwise it returns a hidden clone
        /// parented to the stage space, with its whole hierarchy moved to layerName.
        /// </summary>
        private Transform _LoadSkillArea(ResourceManager resourceManager, string path, string layerName)
        {
            GameObject areaPrefab;
            if (!resourceManager.TryLoadPrefab(path, out areaPrefab))
            {
                return null;
            }

            Transform area = CloningHelper.Clone(_stageSpaceTransform, areaPrefab.transform);
            _SetRecursiveLayer(area, layerName);
            area.gameObject.SetActive(false);
            return area;
        }

        private void _SetRecursiveLayer(Transform targetTransform, string layerName)
        {
            // GetComponentsInChildren includes the root Transform itself, so the clone and its
            // descendants all get the layer.
            var arrTransform = targetTransform.GetComponentsInChildren<Transform>();
            var layer = LayerMask.NameToLayer(layerName);
            foreach (var child in arrTransform)
            {
                child.gameObject.layer = layer;
            }
        }

        protected override void _OnAwake()
        {
            _RegisterEvents();
        }

        protected override void _OnDestroy()
        {
            _UnregisterEvents();
        }

        /// <summary>
        /// Must be called before start, since the skill-area markers are cloned under this
        /// transform at that point.
        /// </summary>
        public void BindStageSpace(Transform stageSpace)
        {
            _stageSpaceTransform = stageSpace;
        }

        private void _RegisterEvents()
        {
            ObjectEventManager.RegisterEvent<ActionSkillSelectedObjectEvent>(_OnActionSkillSelected);
            ObjectEventManager.RegisterEvent<ActionSkillCancelObjectEvent>(_OnActionSkillCanceled);
            ObjectEventManager.RegisterEvent<CharacterDiedObjectEvent>(_OnCharacterDie);
        }

        private void _UnregisterEvents()
        {
            ObjectEventManager.UnregisterEvent<ActionSkillSelectedObjectEvent>(_OnActionSkillSelected);
            ObjectEventManager.UnregisterEvent<ActionSkillCancelObjectEvent>(_OnActionSkillCanceled);
            ObjectEventManager.UnregisterEvent<CharacterDiedObjectEvent>(_OnCharacterDie);
        }

        /// <summary>
        /// Drops the selection only when the character that died is the current caster; other
        /// deaths leave the aiming untouched.
        /// </summary>
        private void _OnCharacterDie(CharacterDiedObjectEvent ev)
        {
            if (_skillUseCtrl == null)
            {
                return;
            }

            if (_skillUseCtrl.CharacterModel == ev.CharacterModel)
            {
                _ResetSelectedSkill();
            }
        }

        /// <summary>
        /// Stores the pending skill, then resolves the caster by ObjectID; if no controller is
        /// found the whole selection is reset, so IsSelectingActionSkill stays false.
        /// </summary>
        private void _OnActionSkillSelected(ActionSkillSelectedObjectEvent ev)
        {
            _drawActionSkillArea = true;

            _curActionSkillID = ev.ActionSkillID;
            _skillSearchInfo = ev.SearchInfo;

            var charCtrlManager = WorldStageControllable.CharacterManager;
            if (!charCtrlManager.TryGetCtrl(ev.ObjectID, out _skillUseCtrl))
            {
                _ResetSelectedSkill();
            }
        }

        private void _OnActionSkillCanceled(ActionSkillCancelObjectEvent ev)
        {
            _ResetSelectedSkill();
        }

        /// <summary>
        /// Returns all aiming state to idle: hides the active marker and the sub-area and cancel
        /// markers, empties both target lists, nulls the skill fields, and removes the highlight
        /// from every CharacterView among the manager's actors.
        /// </summary>
        private void _ResetSelectedSkill()
        {
            _HideArea();

            _drawActionSkillArea = false;

            _targetObjectIDs.Clear();
            _subTargetObjectIDs.Clear();

            _curActionSkillID = null;
            _skillUseCtrl = null;
            _skillSearchInfo = null;

            _subSkillAreaTranform.gameObject.SetActive(false);
            _cancelSkillAreaTransform.gameObject.SetActive(false);

            var charCtrlManager = WorldStageControllable.CharacterManager;

            foreach (var charCtrl in charCtrlManager.TotalActorControllers)
            {
                var view = charCtrl.ActorView as Telreto.ProjectD.Framework.Views.CharacterView;
                if (view != null)
                {
                    view.HideHighLight();
                }
            }

        }

        /// <summary>
        /// True only when the draw flag, skill ID, caster and search info are all set; each
        /// per-frame step checks this before it dereferences them.
        /// </summary>
        public bool IsSelectingActionSkill
        {
            get
            {
                if (!_drawActionSkillArea)
                {
                    return false;
                }

                if (_curActionSkillID == null)
                {
                    return false;
                }

                if (_skillUseCtrl == null)
                {
                    return false;
                }

                if (_skillSearchInfo == null)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Chooses where to center the marker. Self-target skills use the caster's position, and
        /// single-target skills use the first target from the previous outline pass when there is
        /// one. Otherwise the raw stage hit point is used. If that target's controller can no
        /// longer be found, nothing is drawn this frame.
        /// </summary>
        private void _DrawActionSkillScope()
        {
            if (!_drawActionSkillArea)
            {
                return;
            }

            var hitPos = WorldStageControllable.LastStageHitPosition;

            if (_skillSearchInfo != null)
            {
                if (_skillSearchInfo.IsTargetOwnSelf)
                {
                    hitPos = _skillUseCtrl.ActorModel.CurrentPosition;
                }
                else if (_skillSearchInfo.IsSingleTarget && _targetObjectIDs.Count > 0)
                {
                    var charCtrlManager = WorldStageControllable.CharacterManager;
                    CharacterController target = null;
                    if (!charCtrlManager.TryGetCtrl(_targetObjectIDs[0], out target))
                    {
                        return;
                    }

                    hitPos = target.ActorModel.CurrentPosition;
                }
            }

            _DrawActionSkillArea(hitPos);
        }

        /// <summary>
        /// Single-target hit test. It takes the nearest eligible controller to the hit point and
        /// accepts it only if the hit lies in a box around it: x within plus or minus HexConfig
        /// Unit.x, and y from -1 to 1.5 times its top transform's height. With Unit.x 1 and a top
        /// at y 2 the box is x -1..1 and y -1..3. A hit 0.5 right and 2.5 up selects it; one 3.5 up
        /// does not.
        /// </summary>
        private void _UpdateSingleCharOutLine()
        {
            if (!IsSelectingActionSkill)
            {
                return;
            }

            if (!_skillSearchInfo.IsSingleTarget)
            {
                return;
            }

            var hitPos = WorldStageControllable.LastStageHitPosition;
            var orgPos = _skillUseCtrl.CharacterModel.CurrentPosition;

            HexCoord2 hexPos = new HexCoord2(hitPos);

            var charCtrlManager = WorldStageControllable.CharacterManager;

            _targetObjectIDs.Clear();
            _subTargetObjectIDs.Clear();

            CharacterController tempController = null;
            if (charCtrlManager.TryFindNearestController(
                    hitPos,
                    _skillUseCtrl.CharacterModel.TeamID,
                    _skillSearchInfo.IsIgnoreEnemy,
                    _skillSearchInfo.IsIgnoreSameTeam,
                    out tempController))
            {
                var config = HexConfig.Instance;

                float charSizeX = config.Unit.x;
                float charSizeY = tempController.CharacterView.TopTransform.localPosition.y * 1.5f;

                var hitDiff = hitPos - tempController.ActorModel.CurrentPosition;
                if (-charSizeX <= hitDiff.x && hitDiff.x <= charSizeX)
                {
                    if (-1.0f <= hitDiff.y && hitDiff.y <= charSizeY)
                    {
                        _targetObjectIDs.Add(tempController.ActorModel.ObjectID);
                    }
                }
            }

            // tempController is non-null here, because an ID is only added after a successful
            // nearest search; the sub ellipse is centered on that target rather than on the hit
            // point.
            if (_targetObjectIDs.Count != 0 && _skillSearchInfo.IsUseSubTargeting)
            {
                var areaCenter = tempController.ActorModel.CurrentPosition;

                List<CharacterController> subCharControllers;
                if (charCtrlManager.TryFindSkillAreaControllers(
                    _skillUseCtrl.CharacterModel.TeamID,
                    _skillSearchInfo.IsIgnoreEnemy,
                    _skillSearchInfo.IsIgnoreSameTeam,
                    _skillSearchInfo.GetEllipseSubArea(areaCenter, orgPos),
                    out subCharControllers))
                {
                    foreach (var subTarget in subCharControllers)
                    {
                        _subTargetObjectIDs.Add(subTarget.ActorModel.ObjectID);
                    }
                }
            }

            AppConfig appConfig = AppConfig.Instance;

            // Main and sub targets get the same highlight, and every other CharacterView is
            // cleared, so outlines left from earlier frames disappear.
            foreach (var actorController in charCtrlManager.TotalActorControllers)
            {
                var charCtrl = actorController.ActorView as Telreto.ProjectD.Framework.Views.CharacterView;
                if (charCtrl != null)
                {
                    if (_targetObjectIDs.Contains(actorController.ActorModel.ObjectID))
                    {
                        charCtrl.ShowHighLight();
                    }
                    else if (_subTargetObjectIDs.Contains(actorController.ActorModel.ObjectID))
                    {
                        charCtrl.ShowHighLight();
                    }
                    else
                    {
                        charCtrl.HideHighLight();
                    }
                }
            }
        }

        /// <summary>
        /// Area variant: both lists come from ellipses built from the hit point and the caster's
        /// position. The sub ellipse is only searched when sub-targeting is on.
        /// </summary>
        private void _UpdateMultiCharOutLine()
        {
            if (!IsSelectingActionSkill)
            {
                return;
            }

            if (_skillSearchInfo.IsSingleTarget)
            {
                return;
            }

            var hitPos = WorldStageControllable.LastStageHitPosition;
            var orgPos = _skillUseCtrl.CharacterModel.CurrentPosition;

            var charCtrlManager = WorldStageControllable.CharacterManager;
            var selectTeam = _skillUseCtrl.ActorModel.TeamID;

            _targetObjectIDs.Clear();
            _subTargetObjectIDs.Clear();

            List<CharacterController> targetControllers;
            if (charCtrlManager.TryFindSkillAreaControllers(
                _skillUseCtrl.CharacterModel.TeamID,
                _skillSearchInfo.IsIgnoreEnemy,
                _skillSearchInfo.IsIgnoreSameTeam,
                _skillSearchInfo.GetEllipseMainArea(hitPos, orgPos),
                out targetControllers))
            {
                foreach (var target in targetControllers)
                {
                    _targetObjectIDs.Add(target.ActorModel.ObjectID);
                }
            }

            List<CharacterController> subTargetControllers;
            if (_skillSearchInfo.IsUseSubTargeting && charCtrlManager.TryFindSkillAreaControllers(
                _skillUseCtrl.CharacterModel.TeamID,
                _skillSearchInfo.IsIgnoreEnemy,
                _skillSearchInfo.IsIgnoreSameTeam,
                _skillSearchInfo.GetEllipseSubArea(hitPos, orgPos),
                out subTargetControllers))
            {
                foreach (var subTarget in subTargetControllers)
                {
                    _subTargetObjectIDs.Add(subTarget.ActorModel.ObjectID);
                }
            }

            AppConfig appConfig = AppConfig.Instance;

            foreach (var actorController in charCtrlManager.TotalActorControllers)
            {
                var charCtrl = actorController.ActorView as Telreto.ProjectD.Framework.Views.CharacterView;
                if (charCtrl != null)
                {
                    if (_targetObjectIDs.Contains(actorController.ActorModel.ObjectID))
                    {
                        charCtrl.ShowHighLight();
                    }
                    else if (_subTargetObjectIDs.Contains(actorController.ActorModel.ObjectID))
                    {
                        charCtrl.ShowHighLight();
                    }
                    else
                    {
                        charCtrl.HideHighLight();
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a release. A hit at or above TargetSelectMaxY, or a single-target skill with no
        /// target, raises a cancel event. Otherwise the hit point and both ID lists are sent in an
        /// area-select event. The selection is reset in every case once the event has been raised.
        /// </summary>
        private void _TouchEndActionSkill()
        {
            if (!IsSelectingActionSkill)
            {
                return;
            }

            var hitPos = WorldStageControllable.LastStageHitPosition;

            if (hitPos.y < AppConfig.Instance.TargetSelectMaxY)
            {
                // A single-target skill released with no character under the touch counts as a
                // cancel, not as an empty selection.
                if (_skillSearchInfo.IsSingleTarget && _targetObjectIDs.Count == 0)
                {
                    var ev = new ActionSkillCancelObjectEvent(
                        _skillUseCtrl.CharacterModel.ObjectID,
                        _curActionSkillID,
                        true);

                    ObjectEventManager.RaiseEvent(ev);
                }
                else
                {
                    var ev = new ActionSkillAreaSelectObjectEvent(
                        _skillUseCtrl.CharacterModel.ObjectID,
                        _curActionSkillID,
                        hitPos,
                        _targetObjectIDs,
                        _subTargetObjectIDs);

                    ObjectEventManager.RaiseEvent(ev);
                }
            }

            else
            {
                var ev = new ActionSkillCancelObjectEvent(
                    _skillUseCtrl.CharacterModel.ObjectID,
                    _curActionSkillID,
                    true);

                ObjectEventManager.RaiseEvent(ev);
            }

            _ResetSelectedSkill();
        }

        /// <summary>
        /// A hit point at or above TargetSelectMaxY shows the cancel marker there and hides the
        /// range markers instead. Otherwise the selected-style marker is used when the previous
        /// pass found targets. Scale z is zeroed, so a MainAreaSize of 2 gives (2, 2, 0).
        /// </summary>
        private void _DrawActionSkillArea(Vector3 hitPos)
        {
            if (!IsSelectingActionSkill)
            {
                return;
            }

            if (hitPos.y >= AppConfig.Instance.TargetSelectMaxY)
            {
                if (_cancelSkillAreaTransform != null)
                {
                    _cancelSkillAreaTransform.localPosition = hitPos;
                    _cancelSkillAreaTransform.gameObject.SetActive(true);
                }

                _HideArea();
                _subSkillAreaTranform.gameObject.SetActive(false);
                return;
            }
            else if (_cancelSkillAreaTransform != null)
            {
                _cancelSkillAreaTransform.gameObject.SetActive(false);
            }

            var actorPos = _skillUseCtrl.ActorModel.CurrentPosition;

            EllipseAreaChecker mainArea = _skillSearchInfo.GetEllipseMainArea(hitPos, actorPos);

            if (_targetObjectIDs.Count == 0)
            {
                _ShowArea(false);
            }
            else
            {
                _ShowArea(true);
            }

            _circleAreaTransform.localScale = new Vector3(1.0f, 1.0f, 0.0f) * _skillSearchInfo.MainAreaSize;
            _circleAreaTransform.localPosition = mainArea.OrgPosition;

            if (_skillSearchInfo.IsUseSubTargeting)
            {
                EllipseAreaChecker subArea = _skillSearchInfo.GetEllipseSubArea(hitPos, actorPos);

                _subSkillAreaTranform.gameObject.SetActive(true);
                _subSkillAreaTranform.localScale = new Vector3(1.0f, 1.0f, 0.0f) * _skillSearchInfo.SubAreaSize;
                _subSkillAreaTranform.localPosition = subArea.OrgPosition;
            }
        }

        /// <summary>
        /// Nulling the reference is what lets _ShowArea and the next reset tell that no marker is
        /// active.
        /// </summary>
        private void _HideArea()
        {
            if (_circleAreaTransform != null)
            {
                _circleAreaTransform.gameObject.SetActive(false);
                _circleAreaTransform = null;
            }
        }

        /// <summary>
        /// Switches to one of four markers, AOE or main, each in an idle or selected style, after
        /// hiding whichever one was active.
        /// </summary>
        private void _ShowArea(bool isTargetHave)
        {
            if (_circleAreaTransform != null)
            {
                _HideArea();
            }

            if (!isTargetHave)
            {
                _circleAreaTransform = _skillSearchInfo.IsAOESkill ? _aoeSkillAreaTransform : _mainSkillAreaTranform;
            }
            else
            {
                _circleAreaTransform = _skillSearchInfo.IsAOESkill ? _aoeSkillSelectedTransform : _mainSkillSelectedTransform;
            }

            _circleAreaTransform.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only raises events while a caster is set; without one it returns to waiting. The state
        /// machine makes repeated press or release calls no-ops, so each press yields exactly one release.
        /// </summary>
        private void OnPress(bool isPressed)
        {
            if (_skillUseCtrl == null)
            {
                _buttonStateID = ButtonState.WAITING;
                return;
            }

            if (isPressed)
            {
                if (_buttonStateID == ButtonState.WAITING)
                {
                    _buttonStateID = ButtonState.PRESSING;

                    ObjectEventManager.RaiseEvent(new GroundPressedObjectEvent(WorldStageControllable.LastStageHitPosition));
                }
            }

            else
            {
                if (_buttonStateID == ButtonState.PRESSING)
                {
                    _buttonStateID = ButtonState.WAITING;

                    // The click event is raised before the release is resolved, so its listeners
                    // see it ahead of the area-select or cancel event.
                    ObjectEventManager.RaiseEvent(new GroundClickedObjectEvent(WorldStageControllable.LastStageHitPosition, _skillUseCtrl.CharacterModel.ObjectID, _curActionSkillID));

                    _TouchEndActionSkill();
                }
            }
        }

        /// <summary>
        /// The scope is drawn before the outlines are recomputed, so the marker style and the
        /// single-target snap use the previous frame's targets. Only one of the two outline methods
        /// does any work, depending on IsSingleTarget.
        /// </summary>
        private void Update()
        {
            if (_buttonStateID == ButtonState.PRESSING)
            {
                _DrawActionSkillScope();

                _UpdateSingleCharOutLine();
                _UpdateMultiCharOutLine();
            }
        }
    }
}
