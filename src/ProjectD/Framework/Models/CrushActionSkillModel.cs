/*
 * Implements a charged area slam in which the caster holds a waiting pose while immune, then plays
 * the crush animation and damages the characters in the target list it is given. TryPrepare must
 * succeed first. It loads the stat block and sets up a circular multi-target search centred on the
 * caster's target. It also reads the two animation names and the jump effect ID that the coroutine
 * uses later. ChoiceAutoActionTarget fills the target list from that search area.
 * _OnPlayActionSkill then resolves each ID through the character manager and either applies damage
 * or raises a dodge event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using CharacterController = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
    public class CrushActionSkillModel : ActionSkillModel
    {
        /// <summary>
        /// Search size for the circular main area set up in TryPrepare.
        /// </summary>
        protected const int      _mainAreaSize = 3;
        /// <summary>
        /// Seconds the caster waits, and stays immune, before the crush; the angry face is asked
        /// for half a second longer, 3.5 seconds.
        /// </summary>
        private const float      _waitingDuration = 3.0f;
        
        private string           _waitingAnimationName = string.Empty;
        private string           _crushAnimationName = string.Empty;
        private string           _jumpEffectID = string.Empty;

        private CrushSkillStat   _skillStat = null;
        
        public CrushActionSkillModel() : base()
        {
            
        }
        
        /// <summary>
        /// Returns false at the first missing stat or skill-type entry, leaving later fields unset;
        /// the base preparation runs only when every entry loads.
        /// </summary>
        public override bool TryPrepare()
        {
            if (!_TryGetSkillStat<CrushSkillStat>(out _skillStat))
                return false;
            
            // A new search info replaces any existing one, so no settings from an earlier
            // preparation carry over.
            SearchInfo = new ActionSkillTargetSearchInfo();
            SearchInfo.IsTargetOwnSelf = true;
            SearchInfo.MainSearchSize = _mainAreaSize;
            SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
            SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;
            
            if (!_TryGetSkillTypeData<string>("waiting_animation_name", out _waitingAnimationName))
                return false;
            if (!_TryGetSkillTypeData<string>("crush_animation_name", out _crushAnimationName))
                return false;
            if (!_TryGetSkillTypeEffectID("jump_effect_id", out _jumpEffectID))
                return false;
            
            return base.TryPrepare();
        }
        
        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos,
                                                    out List<string> targetObjIDs, out List<string> subTargetObjIDs)
        {
            // Both centre points of the ellipse are the target actor's position, so the area is
            // centred on it; TargetActorModel must be set when this is called.
            groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            List<CharacterController> targetCtrls;
            // Collects controllers inside the area for the caster's team; the result is turned
            // into object IDs, and no sub-targets are used.
            charManager.TryFindSkillAreaControllers(casterCharModel.TeamID, false, true, SearchInfo.GetEllipseMainArea(groundPos, groundPos), out targetCtrls);
            targetObjIDs = targetCtrls.Select(ctr => ctr.CharacterModel.ObjectID).ToList();
            subTargetObjIDs = new List<string>();
        }
        
        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var charModel     = playInfo.CharModel;
            var charView      = playInfo.CharView;
            var charManager   = playInfo.WorldStageControllable.CharacterManager;
            
            charView.PlayConditionAnimation(_waitingAnimationName, true);
            charView.PlayFace(CharacterFaceType.Angry, _waitingDuration + 0.5f, true);
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_skillStartingEffectID, charModel.CurrentPosition));

            CharacterController charCtrl;
            // Without a caster controller the skill ends after the waiting animation and start
            // effect, with no immunity and no damage.
            if (!charManager.TryGetCtrl(charModel.ObjectID, out charCtrl))
                yield break;
            
            // Immunity covers the wait and both emphasis steps and is reset before any damage is
            // dealt.
            charCtrl.SetTemporaryImmueType(ImmuneType.AllDamageAndCondition);
            
            yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(_waitingDuration);
            
            charView.PlaySkillAnimation(_crushAnimationName);
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_jumpEffectID, charModel.CurrentPosition));
            
            yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.3f);
            
            charCtrl.ResetImmuneType();
            
            // IDs that no longer resolve to a controller are skipped; each remaining target rolls
            // its own dodge.
            foreach (var objID in playInfo.TargetObjectIDs)
            {
                CharacterController targetCtrl;
                if (!charManager.TryGetCtrl(objID, out targetCtrl))
                    continue;

                if (!targetCtrl.CharacterModel.IsDodgeSucceed())
                {
                    // All damage lands in one pass after the emphasis, using the stat's base
                    // damage and scale.
                    _ApplyDamageModel(charModel, targetCtrl.CharacterModel, _skillStat.SkillDamage, _skillStat.DamageScale);
                }
                else
                {
                    ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetCtrl.CharacterModel));
                }
            }
        }
    }
}
