/*
 * A ranged snipe that splits into two phases. The play coroutine only aims, turns and animates the
 * caster; damage is dealt later, when the base class calls _OnProjectileCallback. The target found
 * during play is kept in _targetModel, the one piece of state shared between the two phases. The
 * skill is marked non-instant, and its timing follows the length of the sniping animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Factories;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Views;
using Controller = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
	/// <summary>
	/// Both values are required and are passed straight to the base damage helper.
	/// </summary>
	[Telreto.ObjectMapper.Mappable]
	public class SnipingSkillStat
	{
		[Telreto.ObjectMapper.MappingField( "skill_damage", Telreto.ObjectMapper.MappingFieldOption.Required )]
		public float 						SkillDamage;
		[Telreto.ObjectMapper.MappingField( "damage_scale", Telreto.ObjectMapper.MappingFieldOption.Required )]
		public float 						DamageScale;
	}
		
	public class SnipingActionSkillModel : ActionSkillModel
	{
		protected SnipingSkillStat			_skillStat;
		
		string								_snipingAnimatinoName = string.Empty;
		string								_targetAimingEffectID = string.Empty;

		/// <summary>
		/// Set on every play and read by the projectile callback; it is null when the target's
		/// controller could not be found.
		/// </summary>
		CharacterModel						_targetModel;

		public SnipingActionSkillModel() : base()
		{
		}

		public override bool IsInstantSkill
		{
			get{ return false; }
		}

		public override bool TryPrepare()
		{
			if( this._TryGetSkillStat( out _skillStat ) == false ) return false;

			SearchInfo.IsSingleTarget = true;
			SearchInfo.IsIgnoreEnemy = false;
			SearchInfo.IsIgnoreSameTeam = true;

			if( this._TryGetSkillTypeData( "sniping_animation_name", out _snipingAnimatinoName ) == false ) return false;
			if( this._TryGetSkillTypeEffectID( "aiming_target_effect_id", out _targetAimingEffectID ) == false ) return false;

			return base.TryPrepare();
		}

		protected override IEnumerator _OnPlayActionSkill( ActionSkillPlayInfo playInfo )
		{
			CharacterModel				casterCharModel = playInfo.CharModel;
			CharacterView				casterCharView = playInfo.CharView;
			CharacterManager			charMgr = playInfo.WorldStageControllable.CharacterManager;

			// With no target IDs, the skill still occupies one second before it ends.
			if( playInfo.TargetObjectIDs == null || playInfo.TargetObjectIDs.Count <= 0 ) 
			{
				yield return new WaitForSeconds( 1.0f );
				yield break;
			}

			string						targetObjID = playInfo.TargetObjectIDs[0];
			Controller					targetCtrl;
			if( charMgr.TryGetCtrl( targetObjID, out targetCtrl ) == true ) 
			{
				_targetModel = targetCtrl.CharacterModel;
			}
			else
			{
				_targetModel = null;
			}

			// The duration lookup is an out call and always overwrites aniDuration, so on failure
			// it is reset to 3.0 seconds.
			float						aniDuration = 3.0f;
			if( casterCharView.TryGetAnimationDuration( _snipingAnimatinoName, out aniDuration ) == false ) 
			{
				aniDuration = 3.0f;
			}

			ObjectEventManager.RaiseEvent( new CreateActorEffectObjectEvent( _skillStartingEffectID, casterCharModel.ObjectID ) );
			// The aiming effect lasts 80% of the animation, for example 3.0 s gives 2.4 s. It is
			// raised with the target ID even when the controller lookup failed.
			ObjectEventManager.RaiseEvent( new CreateActorEffectObjectEvent( _targetAimingEffectID, targetObjID, aniDuration * 0.8f ) );

			// The caster turns toward the target only when a target model was resolved; otherwise
			// it keeps its current facing.
			if( _targetModel != null )
			{
				casterCharModel.ChangeFrontDirectionForTargetPosition( _targetModel.CurrentPosition );
				casterCharView.SyncFrontDirection();
			}

			casterCharView.PlaySkillAnimation( _snipingAnimatinoName );
			yield return _StartSkillEmphasis( playInfo, "main_happy" );
			yield return _EndSkillEmphasis( playInfo, 0.15f );

			// The caster holds for the animation length minus 0.35 seconds, for example 3.0 s
			// gives a further 2.65 s wait after the emphasis.
			yield return new WaitForSeconds( aniDuration - 0.35f );
		}

		protected override void _OnProjectileCallback( int projectileIdx )
		{
			// Damage is applied only if the target was resolved during play and is still alive
			// when the projectile arrives; projectileIdx is not used.
			if( _targetModel != null && (_targetModel.IsAlive == true) ) 
				_ApplyDamageModel( this._CharModel, this._targetModel, _skillStat.SkillDamage, _skillStat.DamageScale );
		}

		/// <summary>
		/// The target comes from the caster's bound TargetActorModel; no sub-targets are produced.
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
