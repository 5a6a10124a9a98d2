/*
 * A vanish-and-strike skill. The caster plays a hiding animation, disappears, is briefly
 * untargetable, and then warps to the hex next to its target on the X side chosen by the target's
 * facing. It reappears, faces the target, deals damage with no dodge roll and applies a confuse
 * condition. The caster and target controllers are stored in _charCtrl and _targetCtrl during
 * play. Waits go through TimeManager.WaitForTimeSpan rather than WaitForSeconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using Controller = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
	[Telreto.ObjectMapper.Mappable]
	public class SuddenAttackSkillStat
	{
		[Telreto.ObjectMapper.MappingField( "skill_damage", Telreto.ObjectMapper.MappingFieldOption.Required )]
		public float 						SkillDamage;
		[Telreto.ObjectMapper.MappingField( "damage_scale", Telreto.ObjectMapper.MappingFieldOption.Required )]
		public float 						DamageScale;
		/// <summary>
		/// Optional, and used as the length of the confuse condition added to the target.
		/// </summary>
		[Telreto.ObjectMapper.MappingField( "confuse_duration", Telreto.ObjectMapper.MappingFieldOption.Optional )]
		public float 						ConfuseDuration;
	}
		
	public class SuddenAttackActionSkillModel : ActionSkillModel
	{
		SuddenAttackSkillStat				_skillStat;

		Controller							_charCtrl;
		Controller							_targetCtrl;

		string								_confuseConditionID = string.Empty;
		int									_mainAreaSize = 4;
		string								_hidingAnimationName = string.Empty;
		string								_attackAnimationName = string.Empty;
		string								_disappearEffectID = string.Empty;
		string								_appearEffectID = string.Empty;
		/// <summary>
		/// How long the hiding animation plays before the caster switches back to its idle
		/// animation and vanishes.
		/// </summary>
		float								_spineHideTime = 0.35f;

		public SuddenAttackActionSkillModel() : base()
		{
		}

		public override bool TryPrepare()
		{
			if( this._TryGetSkillStat( out _skillStat ) == false ) return false;

			if( this._TryGetSkillTypeData( "hiding_animation_name", out _hidingAnimationName ) == false ) return false;
			if( this._TryGetSkillTypeData( "attack_animation_name", out _attackAnimationName ) == false ) return false;
			if( this._TryGetSkillTypeData( "confuse_condition_id", out _confuseConditionID ) == false ) return false;
			if( this._TryGetSkillTypeEffectID( "disappear_effect_id", out _disappearEffectID ) == false ) return false;
			if( this._TryGetSkillTypeEffectID( "appear_effect_id", out _appearEffectID ) == false ) return false;

			SearchInfo.IsSingleTarget = true;
			SearchInfo.IsIgnoreEnemy = false;
			SearchInfo.IsIgnoreSameTeam = true;
			SearchInfo.MainSearchSize = 1;
			SearchInfo.MainTargetType = ActionSkillTargetType.SINGLE;
			SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;
			return base.TryPrepare();
		}

		public override void ChoiceAutoActionTarget( CharacterManager charManager, CharacterModel casterCharModel, 
									out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs )
		{
			groundPos = casterCharModel.TargetActorModel.CurrentPosition;
			targetObjIDs = new List<string>() { casterCharModel.TargetActorModel.ObjectID };
			subTargetObjIDs = null;
		}

		protected override IEnumerator _OnPlayActionSkill( ActionSkillPlayInfo playInfo )
		{
			CharacterManager			charMgr = playInfo.WorldStageControllable.CharacterManager;

			CharacterView				charView = playInfo.CharView;
			CharacterModel				charModel = playInfo.CharModel;
			// If the caster's own controller is missing, the skill ends before any effect is
			// shown.
			if( charMgr.TryGetCtrl( charModel.ObjectID, out _charCtrl ) == false ) yield break;

			// Index 0 is read without a count check, so the caller must supply at least one target
			// ID.
			string						targetObjID = playInfo.TargetObjectIDs[0];
			if( charMgr.TryGetCtrl( targetObjID, out _targetCtrl ) == false ) yield break;

			ObjectEventManager.RaiseEvent( new CreateEffectObjectEvent( _skillStartingEffectID, charModel.CurrentPosition ) );

			{
				charView.PlaySkillAnimation( _hidingAnimationName );
				yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan( _spineHideTime );
				charView.PlaySkillAnimation( charModel.IdleAnimationName );

				ObjectEventManager.RaiseEvent( new CreateActorEffectObjectEvent( _disappearEffectID, _CharModel.ObjectID ) );
				charView.ShowBodyRenderer( false );
				// The caster is untargetable for 0.5 s, while the hidden phase that follows waits
				// 0.75 s.
				charModel.SetNotTargetableTime( 0.5f );

				yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan( 0.75f );
			}
			
			{
				CharacterModel				targetModel = _targetCtrl.CharacterModel;

				HexCoord2					warpTargetCoord = targetModel.CurrentCoord;
				// A target facing positive x gets the caster on its X − 1 hex; any other facing,
				// including x exactly 0, gives X + 1. For example, a target at (5,3) facing +x
				// puts the caster at (4,3).
				if( targetModel.FrontDirection.x > 0.0f ) 
				{
					warpTargetCoord.SetCoord2( targetModel.CurrentCoord.X - 1, targetModel.CurrentCoord.Y );
				}
				else 
				{
					warpTargetCoord.SetCoord2( targetModel.CurrentCoord.X + 1, targetModel.CurrentCoord.Y );
				}
				// The hex is converted to a 3D position before the warp, and the body is shown
				// again only afterward.
				_charCtrl.WarpPosition( warpTargetCoord.ExtractPosition3() );
				_charCtrl.CharacterView.ShowBodyRenderer( true );

				ObjectEventManager.RaiseEvent( new CreateActorEffectObjectEvent( _appearEffectID, _CharModel.ObjectID ) );

				charView.PlaySkillAnimation( _attackAnimationName );
				// Facing is changed on the model first and then synced to the view, so the turn
				// becomes visible.
				charModel.ChangeFrontDirectionForTargetPosition( targetModel.CurrentPosition );
				charView.SyncFrontDirection();

				yield return _StartSkillEmphasis( playInfo, "face_angry" );
				yield return _EndSkillEmphasis( playInfo, 0.15f );
				
				// Unlike the other skills here, there is no dodge check, so this hit always
				// applies.
				_ApplyDamageModel( charModel, targetModel, _skillStat.SkillDamage, _skillStat.DamageScale );

				InGameCharConditionController		condCtrl = _targetCtrl.ConditionController;
				condCtrl.AddCondition( charModel, ActionSkillID, _confuseConditionID, _skillStat.ConfuseDuration, 0.0f, true, 1.0f );

				yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan( 0.4f );
			}
		}
	}
}
