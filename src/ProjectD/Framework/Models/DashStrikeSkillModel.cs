/*
 * Dash attack along one hex row. The caster goes to one end of a five-column span centred on the
 * selected point, then dashes to the other end, damaging the characters in each column it passes
 * and optionally adding a condition. DashStrikeSkillStat is filled by the object mapper: damage,
 * scale and dash distance are required, while the Y reach and condition settings are optional.
 * _OnPlayActionSkill computes both end coords and binds a Spine handler that moves the caster to
 * the start. After a wait it warps the caster there if needed, starts a linear dash and checks one
 * column per time slice.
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
    /// <summary>
    /// DashDistance is the number of columns checked and also divides the dash time;
    /// InteractDistanceY is the vertical reach from the dash row; an empty ConditionID turns the
    /// condition off.
    /// </summary>
    [ObjectMapper.Mappable]
    public class DashStrikeSkillStat
    {
        [ObjectMapper.MappingField("damage_scale", ObjectMapper.MappingFieldOption.Required)]
        public float DamageScale;
      
        [ObjectMapper.MappingField("skill_damage", ObjectMapper.MappingFieldOption.Required)]
        public float SkillDamage;
        
        [ObjectMapper.MappingField("dash_distance", ObjectMapper.MappingFieldOption.Required)]
        public int DashDistance;

        [ObjectMapper.MappingField("interact_y_distance", ObjectMapper.MappingFieldOption.Optional)]
        public int InteractDistanceY;
      
        [ObjectMapper.MappingField("condition_id", ObjectMapper.MappingFieldOption.Optional)]
        public string ConditionID = string.Empty;
      
        [ObjectMapper.MappingField("condition_duration", ObjectMapper.MappingFieldOption.Optional)]
        public float ConditionDuration;
      
        [ObjectMapper.MappingField("condition_affect_value", ObjectMapper.MappingFieldOption.Optional)]
        public float ConditionAffectValue;
      
        /// <summary>
        /// When nonzero, this adds a share of the caster's attack to ConditionAffectValue; zero
        /// leaves the base value as it is.
        /// </summary>
        [ObjectMapper.MappingField("condition_affect_value_scale", ObjectMapper.MappingFieldOption.Optional)]
        public float ConditionAffectValueScale;
    }
    
    public class DashStrikeActionSkillModel : ActionSkillModel
    {
        private string                  _jumpDashAnimationName = string.Empty;
        private string                  _dashEffectID = string.Empty;
        
        protected DashStrikeSkillStat   _skillStat = null;
        
        /// <summary>
        /// Seconds for the main dash; with DashDistance 5, each column gets 0.06 seconds.
        /// </summary>
        protected float                 _dashDuration = 0.30f;
        
        /// <summary>
        /// Assigned at play time and read by the Spine event handler, so they must be set before
        /// the animation raises its event.
        /// </summary>
        private HexCoord2               _dashStartCoord         = HexCoord2.ZERO;
        private HexCoord2               _dashTargetCoord        = HexCoord2.ZERO;
        
        private ActionSkillPlayInfo     _playInfo               = null;
        
        public DashStrikeActionSkillModel() : base()
        {

        }

        public override bool IsInstantSkill
        {
            get
            {
                return false;
            }
        }
        
        public override bool TryPrepare()
        {
            if (!_TryGetSkillStat<DashStrikeSkillStat>(out _skillStat))
            {
                // On a missing stat, an empty default stat is stored before returning false, so
                // _skillStat is not null afterwards.
                _skillStat = new DashStrikeSkillStat();
                return false;
            }
            
            SearchInfo.IsSingleTarget = false;
            SearchInfo.IsIgnoreEnemy = false;              
            SearchInfo.IsIgnoreSameTeam = true;
            
            // The skill uses a circular, multi-target search of size 4 that skips the caster's
            // team.
            SearchInfo.MainSearchSize = 4;
            SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
            SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;
            
            if (!_TryGetSkillTypeData<string>("jump_dash_animation_name", out _jumpDashAnimationName))
                return false;
            if (!_TryGetSkillTypeEffectID("dash_start_effect_id", out _dashEffectID))
                return false;
            
            return base.TryPrepare();
        }
        
        protected override IEnumerator _OnMovingActionSkill(ActionSkillPlayInfo playInfo)
        {
            yield break;
        }
        
        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var casterCharModel = playInfo.CharModel;
            var casterCharView = playInfo.CharView;
            var casterMover = playInfo.Mover;
            var charMgr     = playInfo.WorldStageControllable.CharacterManager;

            _playInfo = playInfo;
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID, casterCharModel.ObjectID, 5.0f));
            
            // Example: a selected X of 10 gives ends at X 8 and X 12; a caster left of 10 dashes
            // from 8 to 12, otherwise from 12 to 8.
            HexCoord2 selectedCoord = new HexCoord2(playInfo.SelectedPosition);
            HexCoord2 leftEndCoord  = new HexCoord2(selectedCoord.X-2, selectedCoord.Y);
            HexCoord2 rightEndCoord = new HexCoord2(selectedCoord.X+2, selectedCoord.Y);
            // Direction compares world x, so a caster at exactly the selected x counts as dashing
            // left.
            bool isDashRight = casterCharModel.CurrentPosition.x < playInfo.SelectedPosition.x;
            _dashStartCoord = isDashRight ? leftEndCoord : rightEndCoord;
            _dashTargetCoord = isDashRight ? rightEndCoord : leftEndCoord;
            
            // The caster turns to face the far end before the jump animation starts.
            casterCharModel.ChangeFrontDirectionForTargetPosition(_dashTargetCoord.ExtractPosition3());
            casterCharView.SyncFrontDirection();
            casterCharView.PlaySkillAnimation(_jumpDashAnimationName);
            // The handler stays bound until the damage loop has finished.
            casterCharView.BindSkillSpineEventRaised(
                (spineEvent) => { _OnStatePlayingSpineEventRaised(spineEvent, casterMover, casterCharModel, null); });

            yield return _StartSkillEmphasis(playInfo, "main_happy");
            yield return _EndSkillEmphasis(playInfo, 0.15f);
            
            yield return new WaitForSeconds(0.95f);

            CharacterController charCtrl;
            // If the Spine event move has not left the caster on the start coord after the wait,
            // the caster is warped there so the dash always begins at the row's end.
            if (!casterCharModel.IsCurrentCoord(_dashStartCoord) && charMgr.TryGetCtrl(casterCharModel.ObjectID, out charCtrl))
                charCtrl.WarpPosition(_dashStartCoord.ExtractPosition3());
            _DashToTarget(casterMover, _dashTargetCoord, _dashDuration, EasingType.Linear);
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_dashEffectID, _CharModel.ObjectID, _dashDuration));
            
            // Float division; a DashDistance of 0 gives an infinite interval, but the loop then
            // runs no times.
            float interval = _dashDuration / _skillStat.DashDistance;
            
            List<CharacterController> curTargets = new List<CharacterController>();
            // Targets are fetched once, before the dash, so characters that appear during it are
            // never hit.
            if (!charMgr.TryFindActiveControllers(casterCharModel.TeamID, false, true, out curTargets))
            {
                
            }

            for (int i=0; i<_skillStat.DashDistance; i++)
            {
                // Column i steps from the start toward the target: starting at X 8 and dashing
                // right with DashDistance 5, columns 8 to 12 are checked, i = 0 being the start
                // column.
                int candidateXCoord = _dashStartCoord.X + (isDashRight ? i : -i);

                var targetCtrls = curTargets.Where((ctrl) =>
                                                   {
                                                       if (ctrl.CharacterModel.CurrentCoord.X == candidateXCoord)
                                                       {
                                                           // A character counts when it is in the column and
                                                           // within InteractDistanceY of the dash row; with the
                                                           // optional value left at 0, only characters whose
                                                           // DistanceY is 0 qualify.
                                                           if (ctrl.CharacterModel.CurrentCoord.DistanceY(_dashStartCoord)
                                                               <= _skillStat.InteractDistanceY)
                                                               return true;
                                                       }
                                                       return false;
                                                   }).ToList();

                foreach (var targetCtrl in targetCtrls)
                {
                    var targetModel = targetCtrl.CharacterModel;
                    if (!targetModel.IsDodgeSucceed())
                    {
                        _ApplyDamageModel(casterCharModel, targetModel, _skillStat.SkillDamage, _skillStat.DamageScale);
                        if (!string.IsNullOrEmpty(_skillStat.ConditionID))
                        {
                            float affectValue = _skillStat.ConditionAffectValue;
                            if (_skillStat.ConditionAffectValueScale != 0.0f)
                            {
                                // Example: value 10, scale 0.5 and attack 40 give 10 + 20 = 30;
                                // value -10 gives -30, so the base value's sign sets the
                                // direction, and a base of exactly 0 counts as negative.
                                affectValue += _skillStat.ConditionAffectValueScale * casterCharModel.AttackPoint *
                                    (_skillStat.ConditionAffectValue > 0.0f ? 1.0f : -1.0f);
                            }
                            var condCtrl = targetCtrl.ConditionController;
                            condCtrl.AddCondition(casterCharModel, ActionSkillID, _skillStat.ConditionID,
                                                  _skillStat.ConditionDuration, affectValue, true);
                        }
                    }
                    else
                    {
                        ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetModel));
                    }
                }
                
                // Spreads the column checks over the dash time so that hits follow the caster's
                // movement.
                yield return new WaitForSeconds(interval);
            }

            casterCharView.UnbindSkillSpineEventRaised();
        }
        
        /// <summary>
        /// Handles only the "broadcast_start_moving" event, which moves the caster to the dash
        /// start in 0.4 seconds with a cubic ease-in.
        /// </summary>
        private void _OnStatePlayingSpineEventRaised(Spine.Event spineEvent, HexMover casterMover, CharacterModel charModel, CharacterModel targetModel)
        {
            switch (spineEvent.Data.Name)
            {
                case "broadcast_start_moving":
                {
                    _DashToTarget(casterMover, _dashStartCoord, 0.4f, EasingType.CubicEaseIn);
                }
                break;
            }
        }
        
        /// <summary>
        /// Speed is hex steps per second, so the move takes about the given duration: 4 steps over
        /// 0.3 seconds gives about 13.3. The trace is counted with no step limit, and a failed
        /// start is ignored.
        /// </summary>
        private void _DashToTarget(HexMover mover, HexCoord2 targetCoord, float duration, EasingType easingType)
        {
            float speed;
            int totalTrace = HexHelper.Trace(mover.CurrentFrameCoord, targetCoord, int.MaxValue);
            speed = (float)totalTrace / (float)duration;
            if (mover.TryStartMoving(targetCoord, speed, easingType))
            {
                
            }
        }
        
        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel,
                                                    out UnityEngine.Vector3 groundPos,
                                                    out System.Collections.Generic.List<string> targetObjIDs,
                                                    out System.Collections.Generic.List<string> subTargetObjIDs)
        {
            groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            targetObjIDs = new List<string> { casterCharModel.TargetActorModel.ObjectID };
            // Sub-targets are returned as null, not as an empty list.
            subTargetObjIDs = null;
        }
    }
}
