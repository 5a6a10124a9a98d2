/*
 * An instant skill that only ever targets its own caster and, after a casting animation and
 * emphasis, applies two configured conditions to that caster. TryPrepare must run first: it loads
 * the stat, restricts the search to the caster, and reads the animation name and the two condition
 * IDs that _OnPlayActionSkill later uses. Both conditions share one duration but take separate
 * affect values from the stat. ChoiceAutoActionTarget returns the caster's currently bound target
 * actor, not the caster itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Factories;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using Controller = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
	public class SelfTwoConditionActionSkillModel : ActionSkillModel
	{
		protected SelfTwoConditionSkillStat			_skillStat;
		string										_castingAnimationName	= string.Empty;
		string										_firstConditionID		= string.Empty;
		string										_secondConditionID		= string.Empty;

		public SelfTwoConditionActionSkillModel() : base()
		{
		}


		public override bool IsInstantSkill
		{
			get{ return true; }
		}

		public override bool TryPrepare()
		{
			// On failure an empty stat is assigned before returning false, so _skillStat is never
			// left null after a prepare attempt.
			if( this._TryGetSkillStat( out _skillStat ) == false ) 
			{
				_skillStat = new SelfTwoConditionSkillStat();
				return false;
			}

			SearchInfo.IsSingleTarget = true;
			SearchInfo.IsTargetOwnSelf = true;

			// These three lookups run in order, and the first one that fails makes prepare fail;
			// strings read before it keep their values.
			if( this._TryGetSkillTypeData( "casting_animation_name", out _castingAnimationName ) == false ) return false;
			if( this._TryGetSkillTypeData( "first_condition_id", out _firstConditionID ) == false ) return false;
			if( this._TryGetSkillTypeData( "second_condition_id", out _secondConditionID ) == false ) return false;

			return base.TryPrepare();
		}

		protected override IEnumerator _OnPlayActionSkill( ActionSkillPlayInfo playInfo )
		{
			CharacterModel				casterCharModel = playInfo.CharModel;
			CharacterView				casterCharView = playInfo.CharView;
			CharacterManager			charMgr = playInfo.WorldStageControllable.CharacterManager;

			ObjectEventManager.RaiseEvent( new CreateActorEffectObjectEvent( _skillStartingEffectID, casterCharModel.ObjectID ) );
			casterCharView.PlaySkillAnimation( _castingAnimationName );
			yield return _StartSkillEmphasis( playInfo, "face_angry" );
			yield return _EndSkillEmphasis( playInfo, 0.25f );
		
			// This fixed 0.55 second pause after the emphasis delays the conditions relative to
			// the animation start.
			yield return new WaitForSeconds( 0.55f );

			Controller					casterCharCtrl;
			// If the caster's controller cannot be found, no condition is applied and the
			// coroutine ends without any error.
			if( charMgr.TryGetCtrl( casterCharModel.ObjectID, out casterCharCtrl ) == true ) 
			{
				InGameCharConditionController		condCtrl = casterCharCtrl.ConditionController;
				// Both calls use the same ConditionDuration, so the two conditions start and
				// expire together; only the affect values differ.
				condCtrl.AddCondition( casterCharModel, ActionSkillID, _firstConditionID, 
									_skillStat.ConditionDuration, _skillStat.FirstConditionAffectValue, true, 1.0f );
				condCtrl.AddCondition( casterCharModel, ActionSkillID, _secondConditionID, 
									_skillStat.ConditionDuration, _skillStat.SecondConditionAffectValue, true, 1.0f );
			}
		}

		/// <summary>
		/// The target comes from the caster's bound TargetActorModel, so that must be set before
		/// this is called; no sub-targets are produced.
		/// </summary>
		public override void ChoiceAutoActionTarget( CharacterManager charManager, CharacterModel casterCharModel, 
									out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs )
		{
			groundPos = casterCharModel.TargetActorModel.CurrentPosition;
			targetObjIDs = new List<string>() { casterCharModel.TargetActorModel.ObjectID };
			subTargetObjIDs = null;
		}

	}
}
