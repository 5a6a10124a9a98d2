/*
 * A single-target melee stab. When it lands, it is forced critical, knocks the target back from
 * the caster, adds a condition, calls _CancelActionSkill with the target's ID and may make the
 * target untargetable for a while. TryPrepare loads the stat and reads the animation name,
 * condition ID and charging effect. The play coroutine times its emphasis from the real animation
 * length, adjusted by the app's default spine time scale. The skill reports that it contains crowd
 * control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Factories;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using Controller = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
	/// <summary>
	/// The last three fields are optional, unlike the required damage and scale.
	/// </summary>
	[Telreto.ObjectMapper.Mappable]
	public class StabSkillStat
	{
		[Telreto.ObjectMapper.MappingField( "skill_damage", Telreto.ObjectMapper.MappingFieldOption.Required )]
		public float 						SkillDamage;
		[Telreto.ObjectMapper.MappingField( "damage_scale", Telreto.ObjectMapper.MappingFieldOption.Required )]
		public float 						DamageScale;
		[Telreto.ObjectMapper.MappingField( "knock_back_range", Telreto.ObjectMapper.MappingFieldOption.Optional )]
		public float 						KnockbackRange;
		[Telreto.ObjectMapper.MappingField( "condition_duration", Telreto.ObjectMapper.MappingFieldOption.Optional )]
		public float 						ConditionDuration;
		[Telreto.ObjectMapper.MappingField( "block_targetable_duration", Telreto.ObjectMapper.MappingFieldOption.Optional )]
		public float 						BlockTargetableDuration;
	}
	
	public class StabActionSkillModel : ActionSkillModel
	{
		protected 		StabSkillStat		_skillStat;
		
		string								_targetConditionID = string.Empty;
		string								_chargingEffectID = string.Empty;
		string								_stabAttackAnimationName = string.Empty;

		public StabActionSkillModel() : base()
		{
		}

		/// <summary>
		/// Tells the base class that this skill carries crowd control.
		/// </summary>
		protected override bool 			_containCrowdControl
		{
			get{ return true; }
		}

		public override bool TryPrepare()
		{
			if( this._TryGetSkillStat( out _skillStat ) == false ) return false;

			SearchInfo.IsSingleTarget = true;
			SearchInfo.IsIgnoreEnemy = false;
			SearchInfo.IsIgnoreSameTeam = true;

			if( this._TryGetSkillTypeData( "stab_attack_animation_name", out _stabAttackAnimationName ) == false ) return false;
			if( this._TryGetSkillTypeData( "target_condition_id", out _targetConditionID ) == false ) return false;
			if( this._TryGetSkillTypeEffectID( "charging_effect_id", out _chargingEffectID ) == false ) return false;
			
			return base.TryPrepare();
		}

		protected override IEnumerator _OnPlayActionSkill( ActionSkillPlayInfo playInfo )
		{
			CharacterModel				casterCharModel = playInfo.CharModel;
			CharacterView				casterCharView = playInfo.CharView;
			CharacterManager			charMgr = playInfo.WorldStageControllable.CharacterManager;

			// The target-list check comes before any effects are raised, so an empty list produces
			// no visuals at all.
			if( playInfo.TargetObjectIDs.Count <= 0 ) yield break;
			
			ObjectEventManager.RaiseEvent( new CreateActorEffectObjectEvent( _skillStartingEffectID, casterCharModel.ObjectID ) );
			ObjectEventManager.RaiseEvent( new CreateActorEffectObjectEvent( _chargingEffectID, casterCharModel.ObjectID ) );

			string						targetObjID = playInfo.TargetObjectIDs[0];
			CharacterModel 				targetModel = null;
			Controller					targetCtrl;
			if( charMgr.TryGetCtrl( targetObjID, out targetCtrl ) == true ) 
			{
				targetModel = targetCtrl.CharacterModel;
			}
			// A missing target ends the skill after the starting and charging effects have already
			// been created.
			if( targetModel == null ) yield break;
			casterCharModel.BindTargetActorModel( targetCtrl.ActorModel, false );

			casterCharView.PlaySkillAnimation( _stabAttackAnimationName );
			float			skillAniDuration = 1.0f;
			// The return value is ignored, and the out call overwrites the 1.0 set above in every
			// case.
			casterCharView.TryGetAnimationDuration( _stabAttackAnimationName, out skillAniDuration );
			// Dividing by the spine time scale converts animation time into real time. For
			// example, a scale of 2.0 gives 0.5.
			float			scale = 1.0f / AppConfig.Instance.DefaultSpineTimeScale;
			yield return _StartSkillEmphasis( playInfo, "face_angry" );
			// The emphasis lasts half the scaled animation minus 0.2 seconds. For example, a 1.2 s
			// animation at time scale 1.0 gives 1.2 × 0.5 × 1.0 − 0.2 = 0.4 s.
			yield return _EndSkillEmphasis( playInfo, skillAniDuration * 0.5f * scale - 0.2f );

			if( targetModel.IsDodgeSucceed() == false ) 
			{
				DamageModel					damageModel = new DamageModel( _skillStat.SkillDamage, casterCharModel, false );
				damageModel.SetAttackScale( _skillStat.DamageScale );
				damageModel.SetDamageType( DamageType.SkillDamage );
				// A critical probability of 1.0 makes every landed stab critical.
				damageModel.SetCriticalProb( 1.0f );
				// The knockback is measured from the caster's position and uses KnockbackRange
				// from the stat.
				damageModel.SetKnockBack( casterCharModel.CurrentPosition, _skillStat.KnockbackRange );
				
				_ApplyDamageModel( casterCharModel, targetModel, damageModel );

				targetCtrl.ConditionController.AddCondition( casterCharModel, ActionSkillID, _targetConditionID, _skillStat.ConditionDuration, 0.0f, true, 1.0f );
				// Damage, the condition, then the cancel call happen in that order, and only when
				// the target did not dodge.
				_CancelActionSkill( targetModel.ObjectID );

				// A zero or negative BlockTargetableDuration leaves the target targetable.
				if( _skillStat.BlockTargetableDuration > 0.0f ) 
				{
					targetCtrl.CharacterModel.SetNotTargetableTime( _skillStat.BlockTargetableDuration );
				}
			}
			else 
			{
				ObjectEventManager.RaiseEvent( new ActorDodgedObjectEvent( targetModel ) );
			}

			// A fixed 0.65 second tail ends the skill in both the hit and dodge cases.
			yield return new WaitForSeconds( 0.65f );
		}

		public override void ChoiceAutoActionTarget( CharacterManager charManager, CharacterModel casterCharModel, 
									out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs )
		{
			groundPos = casterCharModel.TargetActorModel.CurrentPosition;
			targetObjIDs = new List<string>() { casterCharModel.TargetActorModel.ObjectID };
			subTargetObjIDs = null;
		}
	}
}
