/*
 * Defines a thrown heal bomb that lands on a ground point and heals the allies around it.
 * TryPrepare must run first: it loads the heal stat, sets a multi-target circle search of size 4
 * that skips enemies and includes allies and self, and reads the throw animation and arrival
 * effect. Playing the skill records the selected position and the caster and turns the caster
 * toward that point. Each projectile callback lobs a projectile there, and PositionRangeMatch then
 * heals every ally found around the landing point by one shared amount. When auto targeting, it
 * aims at the ally with the lowest HP.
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
	[Mappable]
	public class HealBombSkillStat {
		[MappingField("heal_point", MappingFieldOption.Required)]
		public float HealPoint;
		[MappingField("heal_scale", MappingFieldOption.Required)]
		public float HealScale;
	}

	public class HealBombActionSkillModel : ActionSkillModel, IPositionRangeMatchable
	{
		protected HealBombSkillStat _skillStat;

		/// <summary>
		/// Written when the skill plays; the projectile callback aims at it and PositionRangeMatch
		/// shows the arrival effect there.
		/// </summary>
		private Vector3 _selectedPosition;
		/// <summary>
		/// Its MindPoint sets the heal amount and its TeamID filters the search, so
		/// PositionRangeMatch relies on the skill having played first.
		/// </summary>
		private CharacterModel _casterCharModel;

		// skillTypeData
		private string _bombThrowAnimationName = string.Empty;

		// skillTypeEffect
		private string _bombArriveEffectID = string.Empty;

		public HealBombActionSkillModel () { }

		// Prepare

		public override bool IsInstantSkill { get { return false; }}

		public override bool TryPrepare() {

			if (!_TryGetSkillStat (out _skillStat))
				return false;
			
			this.SearchInfo.IsSingleTarget = false;
			// Enemies are left out while teammates and the caster stay in, so the caster can heal
			// themselves too.
			this.SearchInfo.IsIgnoreEnemy = true;
			this.SearchInfo.IsIgnoreSameTeam = false;
			this.SearchInfo.IsIgnoreSelf = false;
			this.SearchInfo.IsTargetOwnSelf = false;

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
			charView.SyncFrontDirection();
			charView.PlaySkillAnimation(_bombThrowAnimationName);

			ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID, _CharModel.ObjectID));
			yield return _StartSkillEmphasis(playInfo, "main_happy");
			yield return _EndSkillEmphasis (playInfo, 0.15f);

			yield return new WaitForSeconds (0.65f);
		}

		protected override void _OnProjectileCallback (int projectileIdx)
		{
			if (_ProjectileIDs.Count <= 0)
				return;

			// The arc height is the hex distance to the target point, as in the flash bomb; 4
			// hexes away gives MaxHeight 4, here shaped by CubicEaseOut.
			int projectilePowerHeight = _CharModel.CurrentCoord.Distance( new HexCoord2(_selectedPosition));
			// The modulo wraps the callback index over the projectile IDs; with 3 IDs, index 4
			// uses the ID at position 1.
			var projId = _ProjectileIDs[projectileIdx % _ProjectileIDs.Count];
			var projProto = new ProjectileProto();
			projProto.ProjectileID = projId;
			projProto.MovingSpeed = 5f;
			projProto.IsOnGuide = false;
			projProto.MaxHeight = projectilePowerHeight;
			projProto.LocalHeightEasingType = EasingType.CubicEaseOut;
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

			var teamCharCtrls = new List<CharacterController> ();
			// The effect is raised at the stored selected position before the search, so it shows
			// even when nothing is found.
			ObjectEventManager.RaiseEvent (new CreateEffectObjectEvent (_bombArriveEffectID, _selectedPosition));

			// The area is centered on finalPosition; when no controllers are found the result is
			// MISS and nobody is healed.
			if (!charMgr.TryFindSkillAreaControllers (
				_casterCharModel.TeamID,
				this.SearchInfo.IsIgnoreEnemy,
				this.SearchInfo.IsIgnoreSameTeam,
				this.SearchInfo.GetEllipseMainArea(finalPosition, finalPosition),
				out teamCharCtrls)) {
				return InteractionResultType.MISS;
			}

			// The amount is worked out once for all targets: HealPoint 50, MindPoint 20 and
			// HealScale 2 give 50 + 20 × 2 = 90 each.
			var healPoint = _skillStat.HealPoint + _casterCharModel.MindPoint * _skillStat.HealScale;
			foreach (var teamCharCtrl in teamCharCtrls) {
				var teamCharModel = teamCharCtrl.CharacterModel;
				// Unlike the single-target heal, this goes through RecoverHp and tags it as
				// SkillRecovery.
				teamCharModel.RecoverHp (healPoint, RecoveryType.SkillRecovery);
				ObjectEventManager.RaiseEvent (new CreateActorEffectObjectEvent (_HitEffectID, teamCharModel.ObjectID));
			}

			return InteractionResultType.HIT;
		}

		public override void ChoiceAutoActionTarget (CharacterManager charManager,
			CharacterModel casterCharModel,
			out Vector3 groundPos,
			out List<string> targetObjIDs,
			out List<string> subTargetObjIDs) {

			// The ground point defaults to the caster and moves to the lowest-HP ally when one is
			// found, so the bomb is thrown at that ally.
			groundPos = casterCharModel.CurrentPosition;
			targetObjIDs = new List<string> ();
			subTargetObjIDs = new List<string> ();

			CharacterModel lowestHpTargetModel;
			if (_TryFindLowestHpTargetInTeam (charManager, casterCharModel, out lowestHpTargetModel)) {
				targetObjIDs.Add (lowestHpTargetModel.ObjectID);
				groundPos = lowestHpTargetModel.CurrentPosition;
			}
		}
	}
}
