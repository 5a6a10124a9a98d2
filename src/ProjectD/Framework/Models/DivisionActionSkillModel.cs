/*
 * Trigger skill that splits the caster into copies. After an angry pose and emphasis, it runs a
 * coroutine on the caster's controller that spawns DivisionCount summoned characters of a
 * configured ID and level at the caster's position. Each copy is built from the table proto and
 * joined to the caster's team. It is then added to the manager asynchronously, levelled, put in
 * the current wave, set to moving and given auto skills. TryPrepare only loads the stat block
 * before the base preparation. ChoiceAutoActionTarget returns empty lists, because the skill uses
 * no targets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using CharacterController = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
    public class DivisionActionSkillModel : TriggerActionSkillModel
    {
        private Configs.DivisionSkillStat _skillStat          = null;
        
        protected string                  _actionPlayAniName  = "slime_common_waiting_2";
        protected string                  _mainEffectID       = "hit_003_forest_02";
        
        /// <summary>
        /// The counter is appended to the caster's object ID and is kept across plays on this
        /// model, giving copies IDs such as ID_0, ID_1 and ID_2.
        /// </summary>
        private int                       _genCount           = 0;

        public DivisionActionSkillModel() : base()
        {
            
        }
        
        public override bool TryPrepare()
        {
            if (!_TryGetSkillStat<Configs.DivisionSkillStat>(out _skillStat))
                return false;
            
            return base.TryPrepare();
        }
        
        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel,
                                                    out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs)
        {
            groundPos = casterCharModel.CurrentPosition;
            targetObjIDs = new List<string>();
            subTargetObjIDs = new List<string>();
        }
        
        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var charModel     = playInfo.CharModel;
            var charView      = playInfo.CharView;
            var charManager   = playInfo.WorldStageControllable.CharacterManager;

            charView.PlayConditionAnimation(_actionPlayAniName, true);
            
            yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.2f);
            
            CharacterController charCtrl;
            if (!charManager.TryGetCtrl(charModel.ObjectID, out charCtrl))
                yield break;

            // Runs on the caster's controller and waits for it to finish; if the controller is not
            // found, no copies spawn.
            yield return charCtrl.StartCoroutine(_MakeDivisionCharacters(charManager, charModel));
        }
        
        private IEnumerator _MakeDivisionCharacters(CharacterManager charManager, CharacterModel casterCharModel)
        {
            var charTable = TableManager.Instance.CharacterTable;
            Protos.CharacterProto charProto = null;
            Tables.CharStarUpStats charStarUpStats = null;
            
            string divisionCharID = _skillStat.DivisionCharID;
            int divisionCharLv = _skillStat.DivisionCharLv;
            int divisionCount = _skillStat.DivisionCount;
            
            // Growth stats are read for level 1; the copy's actual level, DivisionCharLv, is
            // applied through ApplyLevelStat after the copy is added.
            if (!charTable.TryGetCharacterLevelStat(divisionCharID, 1, out charStarUpStats))
                yield break;

            // If either table lookup fails, the coroutine ends before any copy is made.
            if (!charTable.TryGetCharacterProto(divisionCharID, out charProto))
                yield break;

            for (int i = 0; i < divisionCount; i++)
            {
                SummonedModel divisionCharModel = new SummonedModel();
                TeamModel teamModel = casterCharModel.TeamModel;
                
                divisionCharModel.CharacterID = divisionCharID;
                divisionCharModel.BindCharacterProto(charProto);
                divisionCharModel.BindTeamID(casterCharModel.TeamID);
                divisionCharModel.BindTeamModel(teamModel);
                
                string divisionObjectID = $"{casterCharModel.ObjectID}_{_genCount}";
                _genCount++;
                
                // Every copy starts on the caster's position, facing left.
                Vector3 divisionPos = casterCharModel.CurrentPosition; 
                
                divisionCharModel.InitObjectID(divisionObjectID, divisionPos, Vector3.left);
                // Prepared before being added, then prepared again after ApplyLevelStat changes
                // its stats.
                divisionCharModel.TryPrepare();
                
                // Each copy is fully added before the next is created, so copies appear one after
                // another.
                yield return charManager.AsyncAddCharacter(divisionCharModel);
                
                divisionCharModel.ApplyLevelStat(charStarUpStats.HealthPointGrowth, charStarUpStats.AttackPointGrowth, charStarUpStats.DefencePointGrowth, _skillStat.DivisionCharLv);
                divisionCharModel.TryPrepare();

                charManager.AddCharacterInWave(divisionCharModel);
                
                divisionCharModel.ChangeState(States.CharacterState.MOVING);
                
                CharacterController ctrl;
                // A copy without a controller gets no auto-skill setup but stays registered in the
                // wave.
                if (!charManager.TryGetCtrl(divisionCharModel.ObjectID, out ctrl))
                    continue;

                // Needs a CharacterAutoActionController component on the copy's game object.
                var autoActionCtrl = ctrl.gameObject.GetComponent<CharacterAutoActionController>();
                autoActionCtrl.InitializeAutoSkill();
                ctrl.CharacterView.SetSkeletonEnable(true);
            }
        }
    }
}
