/*
 * Runs a multi-target skill in which the caster warps beside targets and strikes four times.
 * TryPrepare loads the stat block and two per-hit lists, which _WarpAttack indexes by hit number.
 * _OnPlayActionSkill resets the per-cast counters, sorts the resolved targets nearest first, and
 * runs each _WarpAttack to completion on the caster controller before pausing. _WarpAttack keeps a
 * per-target tally that scales its damage, and a shared _hitCount that _OnTrailShowCallback reads
 * to pick a weapon effect.
 */
using System;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using UnityEngine;
using CharacterController = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
	public class AlphaStrikeActionSkillModel : ActionSkillModel
	{
		private const float _warpInterval = 0.15f;

		private const int _warpMaxCount = 4;

		protected AlphaStrikeSkillStat _skillStat;

		/// <summary>
		/// Animation name for each hit, chosen by hit index modulo the list length, so a shorter
		/// list repeats.
		/// </summary>
		private List<string> _usingAnimationNames = new List<string>();

		/// <summary>
		/// Per-hit fraction of the animation duration that a warp waits, split evenly before and
		/// after the damage step.
		/// </summary>
		private List<float> _spineAniHideRatios = new List<float>();

		/// <summary>
		/// Number of warps finished in the current cast; cleared at cast start.
		/// </summary>
		private int _hitCount;

		/// <summary>
		/// Hits per target object ID in the current cast, which drives the damage falloff in
		/// _WarpAttack.
		/// </summary>
		private Dictionary<string, int> _hitObjectCountDict = new Dictionary<string, int>();

		public override bool IsInstantSkill
		{
			get
			{
				return false;
			}
		}

		public override bool TryPrepare()
		{
			// A failed load still leaves a default instance in _skillStat, but preparation reports
			// failure.
			if (!_TryGetSkillStat<AlphaStrikeSkillStat>(out _skillStat))
			{
				_skillStat = new AlphaStrikeSkillStat();
				return false;
			}
			SearchInfo.IsSingleTarget = false;
			SearchInfo.IsIgnoreEnemy = false;
			SearchInfo.IsIgnoreSameTeam = true;
			SearchInfo.MainSearchSize = 4;
			SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
			SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;
			// Both per-hit lists are required, and a missing one fails preparation before base
			// setup runs.
			if (!_TryGetSkillTypeData("hit_animation_list", out _usingAnimationNames))
			{
				return false;
			}
			if (!_TryGetSkillTypeData("spine_hide_ratio_list", out _spineAniHideRatios))
			{
				return false;
			}
			return base.TryPrepare();
		}

		protected override global::System.Collections.IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
		{
			_hitCount = 0;
			_hitObjectCountDict.Clear();
			CharacterModel casterCharModel = playInfo.CharModel;
			CharacterView casterCharView = playInfo.CharView;
			CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;
			ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID, casterCharModel.ObjectID, 5f));
			if (playInfo.TargetObjectIDs.Count <= 0)
			{
				yield break;
			}
			yield return _StartSkillEmphasis(playInfo, "face_angry");
			yield return _EndSkillEmphasis(playInfo, 0.25f);
			CharacterController casterCtrl = null;
			if (!charMgr.TryGetCtrl(casterCharModel.ObjectID, out casterCtrl))
			{
				yield break;
			}
			if (playInfo.TargetObjectIDs.Count <= 0)
			{
				yield break;
			}
			// The skeleton runs at triple speed during the warps, and every exit after this point
			// sets it back to 2.
			playInfo.CharView.SetSkelAniTimeScale(3f);
			List<CharacterController> targetCtrls = new List<CharacterController>();
			foreach (string targetObjID in playInfo.TargetObjectIDs)
			{
				CharacterController targetCtrl;
				if (charMgr.TryGetCtrl(targetObjID, out targetCtrl))
				{
					targetCtrls.Add(targetCtrl);
				}
			}
			// Sorts targets by hex distance from the caster, nearest first, so the first warp hits
			// the closest one.
			targetCtrls.Sort(delegate(CharacterController aCtrl, CharacterController bCtrl)
			{
				int aDistance = casterCharModel.CurrentCoord.Distance(aCtrl.CharacterModel.CurrentCoord);
				int bDistance = casterCharModel.CurrentCoord.Distance(bCtrl.CharacterModel.CurrentCoord);
				return aDistance.CompareTo(bDistance);
			});
			if (targetCtrls.Count <= 0)
			{
				playInfo.CharView.ShowBodyRenderer(true);
				playInfo.CharView.SetSkelAniTimeScale(2f);
				yield break;
			}
			int i = 0;
			// Always four warps that cycle through the sorted targets: two targets give the order
			// 0, 1, 0, 1, and a single target is hit four times.
			while (i < 4)
			{
				// At least one target resolved to a controller, so the count is never zero.
				CharacterController targetCharCtrl = targetCtrls[i % targetCtrls.Count];
				// Awaiting the coroutine keeps the warps in sequence, so each pause follows a
				// whole warp.
				yield return casterCtrl.StartCoroutine(_WarpAttack(i, casterCtrl, targetCharCtrl));
				yield return new WaitForSeconds(0.15f);
				i++;
			}
			playInfo.CharView.ShowBodyRenderer(true);
			playInfo.CharView.SetSkelAniTimeScale(2f);
		}

		private global::System.Collections.IEnumerator _WarpAttack(int index, CharacterController casterCharCtrl, CharacterController targetCharCtrl, bool endWithSpineDisable = true)
		{
			string targetObjID = targetCharCtrl.CharacterModel.ObjectID;
			if (_hitObjectCountDict.ContainsKey(targetObjID))
			{
				_hitObjectCountDict[targetObjID]++;
			}
			else
			{
				_hitObjectCountDict.Add(targetObjID, 1);
			}
			int hitCount = _hitObjectCountDict[targetObjID];
			CharacterModel charModel = casterCharCtrl.CharacterModel;
			CharacterView charView = casterCharCtrl.CharacterView;
			CharacterModel targetModel = targetCharCtrl.CharacterModel;
			// Even warps face left and land at X+1 beside the target; odd warps face right and
			// land at X-1.
			bool blinkRight = index % 2 == 0;
			charModel.ChangeFrontDirection(blinkRight ? Vector3.left : Vector3.right);
			charView.SyncFrontDirection();
			HexCoord2 warpCoord = new HexCoord2(targetModel.CurrentCoord.X + (blinkRight ? 1 : -1), targetModel.CurrentCoord.Y);
			casterCharCtrl.WarpPosition(warpCoord.ExtractPosition3());
			charView.ShowBodyRenderer(true);
			float duration = 1f;
			string aniName = _usingAnimationNames[index % _usingAnimationNames.Count];
			float spineHideRatio = _spineAniHideRatios[index % _spineAniHideRatios.Count];
			if (!charView.TryGetAnimationDuration(aniName, out duration))
			{
			}
			charView.PlaySkillAnimation(aniName);
			// Damage lands at the midpoint. With duration 0.8 and ratio 0.5 the warp waits 0.2 s,
			// resolves the hit, then waits another 0.2 s.
			yield return new WaitForSeconds(duration * spineHideRatio * 0.5f);
			if (!targetModel.IsDodgeSucceed())
			{
				DamageModel damageModel = new DamageModel(_skillStat.SkillDamage, charModel);
				damageModel.SetAttackScale(_skillStat.DamageScale);
				damageModel.SetElementalType(ElementalType);
				damageModel.SetDamageType(DamageType.SkillDamage);
				// Each repeat hit on the same target loses a quarter: hits one to four deal 1,
				// 0.75, 0.5 and 0.25.
				damageModel.SetTotalMultiplier(1f - 0.25f * (hitCount - 1));
				_ApplyDamageModel(charModel, targetModel, damageModel);
			}
			else
			{
				ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetModel));
			}
			yield return new WaitForSeconds(duration * spineHideRatio * 0.5f);
			charView.ShowBodyRenderer(endWithSpineDisable);
			// Counted whether the hit landed or was dodged.
			_hitCount++;
		}

		public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs)
		{
			groundPos = casterCharModel.TargetActorModel.CurrentPosition;
			targetObjIDs = new List<string>
			{
				casterCharModel.TargetActorModel.ObjectID
			};
			subTargetObjIDs = null;
		}

		protected override void _OnTrailShowCallback(int trailIdx)
		{
			// Clamping makes hits beyond the end of the effect list reuse its last entry. An empty
			// ID skips the effect.
			int index = Mathf.Clamp(_hitCount, 0, _WeaponEffectIDs.Count - 1);
			string effectID = _WeaponEffectIDs[index];
			if (effectID == string.Empty)
			{
				return;
			}
			ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(effectID, _CharModel.ObjectID));
		}
	}
}
