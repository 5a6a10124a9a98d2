/*
 * A melee slam that strikes one enemy and splashes a second, separately configured damage onto
 * other enemies around it. SlamBashSkillStat is filled from skill data, and TryPrepare turns it
 * into a search with a single main target and a circular sub-area of size 3. In play, the caster
 * binds to the looked-up target, animates, then either damages the target or raises a dodge event.
 * It then spawns a ground effect at the target's position and builds one splash DamageModel that
 * it reuses for every other enemy found in the ellipse sub-area.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using Controller = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
	/// <summary>
	/// All four fields are marked required, so each must be present in the mapped data.
	/// </summary>
	[Telreto.ObjectMapper.Mappable]
	public class SlamBashSkillStat
	{
		[Telreto.ObjectMapper.MappingField( "skill_damage", Telreto.ObjectMapper.MappingFieldOption.Required )]
		public float		SkillDamage;
		[Telreto.ObjectMapper.MappingField( "damage_scale", Telreto.ObjectMapper.MappingFieldOption.Required )]
		public float		DamageScale;
		[Telreto.ObjectMapper.MappingField( "splash_skill_damage", Telreto.ObjectMapper.MappingFieldOption.Required )]
		public float		SplashSkillDamage;
		[Telreto.ObjectMapper.MappingField( "splash_damage_scale", Telreto.ObjectMapper.MappingFieldOption.Required )]
		public float		SplashDamageScale;
	}
	
	public class SlamBashActionSkillModel : ActionSkillModel
	{
		protected SlamBashSkillStat				_skillStat;
		
		/// <summary>
		/// Feeds SearchInfo.SubSearchSize, the radius used for the splash area.
		/// </summary>
		int										_splashAreaSize = 3;
		string									_attackAnimationName = string.Empty;
		string									_splashGroundEffectID = string.Empty;

		public SlamBashActionSkillModel() : base()
		{
		}

		public override bool TryPrepare()
		{
			if( this._TryGetSkillStat( out _skillStat ) == false ) return false;
			
			SearchInfo.IsSingleTarget = true;
			SearchInfo.IsIgnoreEnemy = false;
			SearchInfo.IsIgnoreSameTeam = true;
			SearchInfo.MainSearchSize = 1;
			SearchInfo.MainTargetType = ActionSkillTargetType.SINGLE;
			SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;
			SearchInfo.SubSearchSize = _splashAreaSize;
			SearchInfo.SubTargetType = ActionSkillTargetType.MULTI;
			SearchInfo.SubAreaType = ActionSkillAreaType.CIRCLE;

			if( this._TryGetSkillTypeData( "attack_animation_name", out _attackAnimationName ) == false ) return false;
			if( this._TryGetSkillTypeEffectID( "splash_ground_effect_id", out _splashGroundEffectID ) == false ) return false;
			
			return base.TryPrepare();
		}

		protected override IEnumerator _OnPlayActionSkill( ActionSkillPlayInfo playInfo )
		{
			// An empty target list ends the skill before any animation or binding.
			if( playInfo.TargetObjectIDs.Count <= 0 ) yield break;
			
			CharacterModel				casterCharModel = playInfo.CharModel;
			CharacterView				casterCharView = playInfo.CharView;
			CharacterManager			charMgr = playInfo.WorldStageControllable.CharacterManager;

			string						targetObjID = playInfo.TargetObjectIDs[0];
			CharacterModel 				targetModel = null;
			Controller					targetCtrl;
			if( charMgr.TryGetCtrl( targetObjID, out targetCtrl ) == true ) 
			{
				targetModel = targetCtrl.CharacterModel;
			}
			else yield break;
			// targetCtrl is used here only after the lookup succeeded, so the target still
			// exists.
			casterCharModel.BindTargetActorModel( targetCtrl.ActorModel, false );

			casterCharView.PlaySkillAnimation( _attackAnimationName );
			yield return _StartSkillEmphasis( playInfo, "main_angry" );
			yield return _EndSkillEmphasis( playInfo, 0.3f );

			// If no stat is loaded, damage, dodge checks and splash are skipped, but the final
			// wait and the spine unbind below still run.
			if( _skillStat != null ) 
			{
				if( targetModel.IsDodgeSucceed() == false ) 
				{
					_ApplyDamageModel( casterCharModel, targetModel, _skillStat.SkillDamage, _skillStat.DamageScale );
				}
				else 
				{
					ObjectEventManager.RaiseEvent( new ActorDodgedObjectEvent( targetModel ) );
				}

				// The ground effect appears at the target's position whether the main hit landed
				// or was dodged.
				ObjectEventManager.RaiseEvent( new CreateEffectObjectEvent( _splashGroundEffectID, targetModel.CurrentPosition ) );

				// One DamageModel is built once, using the splash damage, element, skill-damage
				// type and splash scale. It is then shared by every splashed enemy, so each one
				// receives identical input values.
				DamageModel					damageModel = new DamageModel( _skillStat.SplashSkillDamage, casterCharModel, false );
				damageModel.SetElementalType( ElementalType );
				damageModel.SetDamageType( DamageType.SkillDamage );
				damageModel.SetAttackScale( _skillStat.SplashDamageScale );

				List<Controller>			outEnemies;
				// The sub-area is built around the target's position, with the caster's position
				// passed as the second point.
				if( charMgr.TryFindSkillAreaControllers( casterCharModel.TeamID, false, true,
						SearchInfo.GetEllipseSubArea( targetModel.CurrentPosition, casterCharModel.CurrentPosition ), out outEnemies ) == true ) 
				{
					foreach( Controller ctrl in outEnemies ) 
					{
						CharacterModel				enemyModel = ctrl.CharacterModel;
						// The main target is skipped so that it does not also take splash damage
						// on top of the main hit.
						if( enemyModel.IsObjectID( targetModel.ObjectID ) == true ) continue;

						if( enemyModel.IsDodgeSucceed() == false ) 
						{
							_ApplyDamageModel( casterCharModel, enemyModel, damageModel );
						}
						else 
						{
							ObjectEventManager.RaiseEvent( new ActorDodgedObjectEvent( enemyModel ) );
						}
					}
				}
			}

			// After the 0.83 second tail, the caster view's spine event binding is released.
			yield return new WaitForSeconds( 0.83f );
			casterCharView.UnbindSpineEventRaised();
		}
	}
}
