/*
 * Defines a thrown flash bomb that lands on a chosen ground position and puts two timed conditions
 * on the enemies around it. TryPrepare must run first: it loads the stat, sets a multi-target
 * circle search of size 4 that skips allies and self, and reads the throw animation and arrival
 * effect. Playing the skill records the selected position and the caster, turns the caster toward
 * that position and plays the throw. Each projectile callback launches a lobbed projectile to that
 * position, and PositionRangeMatch then finds enemies around the landing point, cancels their
 * action skills and applies both conditions.
 */
using System.Collections;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
	/// <summary>
	/// Holds two conditions applied back to back by PositionRangeMatch: the first at once, the
	/// second delayed by the first one's duration.
	/// </summary>
	[Mappable]
	public class FlashBombSkillStat {
		[ MappingField("first_condition_id", MappingFieldOption.Required)]
		public string FirstConditionID = string.Empty;
		[MappingField("first_condition_duration", MappingFieldOption.Required)] 
		public float FirstConditionDuration;
		[MappingField("first_condition_affect_value", MappingFieldOption.Optional)] 
		public float FirstConditionAffectValue;

		[MappingField("second_condition_id", MappingFieldOption.Required)] 
		public string SecondConditionID = string.Empty;
		[MappingField("second_condition_duration", MappingFieldOption.Required)] 
		public float SecondConditionDuration;
		[MappingField("second_condition_affect_value", MappingFieldOption.Optional)] 
		public float SecondConditionAffectValue;
	}

	public class FlashBombActionSkillModel : ActionSkillModel, IPositionRangeMatchable
	{
		protected FlashBombSkillStat _skillStat;

		/// <summary>
		/// Written when the skill plays; the projectile callback uses it as the landing point and
		/// PositionRangeMatch spawns the arrival effect there.
		/// </summary>
		private Vector3 _selectedPosition;
		/// <summary>
		/// Read by PositionRangeMatch for the team filter and as the source of both conditions, so
		/// the skill must have played first.
		/// </summary>
		private CharacterModel _casterCharModel;

		// skillTypeData
		private string _bombThrowAnimationName = string.Empty;

		// skillTypeEffect
		private string _bombArriveEffectID = string.Empty;

		public FlashBombActionSkillModel () { }

		// Prepare

		public override bool IsInstantSkill { get { return false; }}
		protected override bool _containCrowdControl
		{
			get
			{
				return true;
			}
		}

		public override bool TryPrepare() {

			if (!_TryGetSkillStat (out _skillStat))
				return false;

			this.SearchInfo.IsSingleTarget = false;
			this.SearchInfo.IsIgnoreEnemy = false;
			this.SearchInfo.IsIgnoreSameTeam = true;
			this.SearchInfo.IsIgnoreSelf = true;
			this.SearchInfo.IsTargetOwnSelf = false;

			// This size feeds GetEllipseMainArea in PositionRangeMatch, which sets how wide the
			// landing area reaches.
			this.SearchInfo.MainSearchSize = 4;
			this.SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
			this.SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;

			if (!_TryGetSkillTypeData("bomb_throw_animation_name", out _bombThrowAnimationName))
				return false;

			if (!_TryGetSkillTypeEffectID ("bomb_effect_id", out _bombArriveEffectID))
				return false;

			return base.TryPrepare();
		}

		protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
		{
			_selectedPosition = playInfo.SelectedPosition;
			_casterCharModel = playInfo.CharModel;
			var charView = playInfo.CharView;

			// 스킬 시전시 진행방향에 전환
			_casterCharModel.ChangeFrontDirectionForTargetPosition(playInfo.SelectedPosition);
			// The model's facing was changed on the line above, so the view is synced before the
			// throw animation starts in the new direction.
			charView.SyncFrontDirection();
			charView.PlaySkillAnimation(_bombThrowAnimationName);

			ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID, _CharModel.ObjectID));
			yield return _StartSkillEmphasis (playInfo, "main_happy");

			yield return _EndSkillEmphasis (playInfo, 0.15f);

			yield return new WaitForSeconds (0.65f);
		}

		protected override void _OnProjectileCallback (int projectileIdx)
		{
			if (_ProjectileIDs.Count <= 0)
				return;

			// The arc height equals the hex distance from the caster to the target point; a target
			// 3 hexes away gives MaxHeight 3, so longer throws arc higher.
			int projectilePowerHeight = _CharModel.CurrentCoord.Distance( new HexCoord2(_selectedPosition));
			// The modulo cycles through the IDs; with 2 IDs, callback index 5 uses the ID at
			// position 1.
			var projId = _ProjectileIDs[projectileIdx % _ProjectileIDs.Count];
			var projProto = new ProjectileProto();
			projProto.ProjectileID = projId;
			projProto.MovingSpeed = 5f;
			projProto.IsOnGuide = false;
			projProto.MaxHeight = projectilePowerHeight;
			// This projectile is not guided and flies at speed 5 toward a fixed point, with
			// ExpoEaseOut shaping its height over the flight.
			projProto.LocalHeightEasingType = EasingType.ExpoEaseOut;
			ObjectEventManager.RaiseEvent(new CreateProjectileObjectEvent(projProto, this, _CharModel, _selectedPosition));
		}

		/*******************************************/
		// IPositionRangeMatchable

		public InteractionResultType PositionRangeMatch (
			IWorldStageControllable worldStageControllable,
			Vector3 initialPosition,
			Vector3 finalPosition,
			string projectileObjectID)
		{
			var charMgr = worldStageControllable.CharacterManager;

			var enemyCtrls = new List<CharacterController> ();
			// The arrival effect is placed at the stored selected position rather than at
			// finalPosition, and it is raised before the search, so it also shows on a MISS.
			ObjectEventManager.RaiseEvent (new CreateEffectObjectEvent (_bombArriveEffectID, _selectedPosition));

			// The area is built with finalPosition as both arguments; when
			// TryFindSkillAreaControllers returns false the result is MISS and no conditions are
			// applied.
			if (!charMgr.TryFindSkillAreaControllers (
					_casterCharModel.TeamID,
					this.SearchInfo.IsIgnoreEnemy,
					this.SearchInfo.IsIgnoreSameTeam,
					this.SearchInfo.GetEllipseMainArea(finalPosition, finalPosition),
					out enemyCtrls)) {
				return InteractionResultType.MISS;
			}

			foreach (var enemyCtrl in enemyCtrls) {
				var enemyModel = enemyCtrl.CharacterModel;

				ObjectEventManager.RaiseEvent (new CreateActorEffectObjectEvent (_HitEffectID, enemyModel.ObjectID));
				// Each enemy hit has its current action skill cancelled before the conditions are
				// added.
				_CancelActionSkill(enemyModel.ObjectID);
				var condCtrl = enemyCtrl.ConditionController;
				condCtrl.AddCondition(
					_casterCharModel,
					this.ActionSkillID,
					_skillStat.FirstConditionID, 
					_skillStat.FirstConditionDuration, 
					_skillStat.FirstConditionAffectValue, 
					true);
				// The last argument delays the second condition by the first one's duration; with
				// a first duration of 2, the second condition begins 2 seconds later.
				condCtrl.AddDelayedCondition(
					_casterCharModel,
					this.ActionSkillID,
					_skillStat.SecondConditionID,
					_skillStat.SecondConditionDuration, 
					_skillStat.SecondConditionAffectValue, 
					true,
					_skillStat.FirstConditionDuration);
			}

			return InteractionResultType.HIT;
		}

		public override void ChoiceAutoActionTarget (CharacterManager charManager,
			CharacterModel casterCharModel,
			out Vector3 groundPos,
			out List<string> targetObjIDs,
			out List<string> subTargetObjIDs) {

			// Both lines dereference TargetActorModel with no fallback, so the caster must have a
			// target; subTargetObjIDs is left null here.
			groundPos = casterCharModel.TargetActorModel.CurrentPosition;
			targetObjIDs = new List<string> ();
			targetObjIDs.Add (casterCharModel.TargetActorModel.ObjectID);
			subTargetObjIDs = null;
		}
	}
}
