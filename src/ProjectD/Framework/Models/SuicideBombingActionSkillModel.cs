/*
 * A self-destruct skill. The caster's own position is the centre of a multi-target circle of size
 * 6. ChoiceAutoActionTarget fills the target list from every controller found in that area. Play
 * runs the bomb animation and emphasis, spawns the explosion effect and event, then pauses 0.1 s.
 * After that it damages each listed target that is still present and does not dodge, and finally
 * forces the caster to die.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Factories;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using Controller = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
	[Telreto.ObjectMapper.Mappable]
	public class SuicideBombingSkillStat
	{
		[Telreto.ObjectMapper.MappingField( "skill_damage", Telreto.ObjectMapper.MappingFieldOption.Required )]
		public float SkillDamage;
		[Telreto.ObjectMapper.MappingField( "damage_scale", Telreto.ObjectMapper.MappingFieldOption.Required )]
		public float DamageScale;
	}
	
	public class SuicideBombingActionSkillModel : ActionSkillModel
	{
		SuicideBombingSkillStat			_skillStat;
		
		/// <summary>
		/// Used as SearchInfo.MainSearchSize for the blast radius.
		/// </summary>
		protected int					_mainAreaSize = 6;

		string							_suicideBombAnimationName = string.Empty;
		string							_explodeEffectID = string.Empty;

		public SuicideBombingActionSkillModel() : base()
		{
		}

		public override bool TryPrepare()
		{
			if( this._TryGetSkillStat( out _skillStat ) == false ) return false;
			
			// Marks the caster itself as the target point, since the blast is centred on the
			// caster.
			SearchInfo.IsTargetOwnSelf = true;
			SearchInfo.MainSearchSize = _mainAreaSize;
			SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
			SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;

			if( this._TryGetSkillTypeData( "suicide_bomb_animation_name", out _suicideBombAnimationName ) == false ) return false;
			if( this._TryGetSkillTypeEffectID( "explode_effect_id", out _explodeEffectID ) == false ) return false;

			return base.TryPrepare();
		}

		public override void ChoiceAutoActionTarget( CharacterManager charManager, CharacterModel casterCharModel, 
									out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs )
		{
			// The same caster position is passed as both points of the ellipse, so the area is
			// centred on the caster.
			groundPos = casterCharModel.CurrentPosition;

			List<Controller>			result;
			charManager.TryFindSkillAreaControllers( casterCharModel.TeamID, false, true, SearchInfo.GetEllipseMainArea( groundPos, groundPos ), out result );
			// Every controller found becomes a main target; the sub-target list is empty rather
			// than null.
			targetObjIDs = result.Select( ctr => ctr.CharacterModel.ObjectID ).ToList();
			subTargetObjIDs = new List<string>();
		}

		protected override IEnumerator _OnPlayActionSkill( ActionSkillPlayInfo playInfo )
		{
			CharacterModel				charModel = playInfo.CharModel;
			CharacterView				charView = playInfo.CharView;

			// The bomb animation is played as a condition animation.
			charView.PlayConditionAnimation( _suicideBombAnimationName, true );
			yield return _StartSkillEmphasis( playInfo, "main_angry" );
			yield return _EndSkillEmphasis( playInfo, 0.3f );

			ObjectEventManager.RaiseEvent( new CreateEffectObjectEvent( _explodeEffectID, charModel.CurrentPosition ) );
			ObjectEventManager.RaiseEvent( new ActionSkillExplosionEvent( charModel.ObjectID, ActionSkillID ) );
			yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan( 0.1f );

			foreach( string objID in playInfo.TargetObjectIDs ) 
			{
				CharacterManager			charMgr = playInfo.WorldStageControllable.CharacterManager;
				Controller					ctrl;
				// Targets that left the manager between choosing and exploding are skipped.
				if( charMgr.TryGetCtrl( objID, out ctrl ) == false ) continue;

				CharacterModel				targetModel = ctrl.CharacterModel;
				if( targetModel.IsDodgeSucceed() == false ) 
				{
					_ApplyDamageModel( charModel, targetModel, _skillStat.SkillDamage, _skillStat.DamageScale );
				}
				else 
				{
					ObjectEventManager.RaiseEvent( new ActorDodgedObjectEvent( targetModel ) );
				}
			}

			// The caster always dies at the end, whether any target was hit or not.
			charModel.ForcedDie( null );
		}
	}
}
