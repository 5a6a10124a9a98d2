/*
 * Runs a full-size window that shows one owned character: stats, skills, gear slots, a spine
 * avatar, and a skill point counter with a countdown. A character ID arrives through
 * BindInfoByCharID or a restored window meta, and _BindCharacterID clears the grids, looks up the
 * model and refills every section. While the window is enabled it listens to the possession and
 * character inventory session data: possession changes update the skill point fields and may start
 * a one-second countdown coroutine, and inventory changes rebind the current character. Skill
 * cells call back into this window to show the description overlay, the disabled-message overlay
 * and level-up effects.
 */
using Telreto;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.UI;
using System.Collections;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Types;
using System;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
	/// <summary>
	/// Implements IRestorableWindow, so the shown character ID can be saved into a meta model and
	/// applied again when the window is restored.
	/// </summary>
	public class CharacterInfoPopupController : WindowController, IRestorableWindow
	{
		/// <summary>
		/// ID of the character being shown; it is kept even when the model lookup fails, and
		/// next/prev and inventory refreshes start from it.
		/// </summary>
		private string _bindCharID				= string.Empty;
		/// <summary>
		/// Model filled by TryGetCharModel for _bindCharID; click handlers return early while it is
		/// null.
		/// </summary>
		private OutGameCharModel _cachedCharModel	= null;
		
		/// <summary>
		/// Maps ActionSkillID to its cell so a successful skill-up can flag the right cell; rebuilt
		/// on each skill bind, and Add throws if two skills share an ID.
		/// </summary>
		private Dictionary<string, CharacterInfoSkillCellController> _skillIDCellCtrlDict	= new Dictionary<string, CharacterInfoSkillCellController>();

		/// <summary>
		/// Seconds left until the next skill point, copied from the possession model; null means no
		/// countdown, and the coroutine lowers it by one each second.
		/// </summary>
		private double? _skillTimer					= null;
		private int _skillPoint						= 0;
        private UILabel _cachedSkillPointLabel		= null;

		private SkeletonAnimation _cashedSkelAni	= null;
		/// <summary>
		/// Index into _cashedAniNames of the last animation played by tapping the avatar; reset to
		/// 0 on every character bind.
		/// </summary>
		private int _lastPlayedAniIndex				= 0;
		private List<string> _cashedAniNames		= null;

		/// <summary>
		/// True while a countdown coroutine is running, so possession changes don't start a second
		/// one; also set when skill points are infinite, so no countdown starts.
		/// </summary>
		private bool _onTimer						= false;

		private UIWidget _disableOveray;
		private UILabel _disableText;
		private UIWidget _skillOverlay;
		private UITable _skillTexts;

		#region override
		protected override WindowType WindowType			{ get { return WindowType.FULLSIZE; } }
        #endregion
        #region life cycle
        /// <summary>
        /// Stores only the character ID and no API request, so restoring the window needs no server
        /// call before BindWindowMeta reapplies the ID.
        /// </summary>
        public WindowMetaModel MakeWindowMeta()
        {
			var model			= new CharacterInfoPopupMetaModel();
			model.Type			= GetType();
			model.ApiName		= string.Empty;
			model.ApiRequest	= null;
			
			model.CharID		= _bindCharID;
			return model;
        }
        public void BindWindowMeta(WindowMetaModel meta)
        {
		    // Meta of any other type is ignored and leaves the current binding unchanged.
		    var data = meta as CharacterInfoPopupMetaModel;
			if(data != null)
			{
				_BindCharacterID(data.CharID);
			}
        }
        public void BindApiResult(object result)
        {
		}
		public void BindInfoByCharID(string charID)
		{
			_BindCharacterID(charID);
		}
		protected override void _OnStartSucceeded()
		{
			_CachWidget();
			_BindButtons();
		}   
		protected override void _OnEnable()
		{
			base._OnEnable();
			
			UIToggle toggle;
			// Every enable switches back to the Skill tab.
			if(TryFindFirstUIView<UIToggle>("_SkillTab", out toggle))
			{
				toggle.value			= true;
			}

			// Both handlers stay registered from enable to disable; _OnDisable removes them
			// through the same method references.
			ApiManager.RegisterToSession(1, _OnchangePossessionModel, "possession");
			ApiManager.RegisterToSession(1, _OnChangeCharInven, "characters", "inventory");

			_CallPossessionLoad();
		}
		protected override void _OnDisable()
		{
			base._OnDisable();
			// Clearing the flag lets the first possession change after the next enable start a
			// fresh countdown.
			_onTimer = false;
			ApiManager.UnregisterFromSession(_OnchangePossessionModel);
			ApiManager.UnregisterFromSession(_OnChangeCharInven);
		}
		private void _CallPossessionLoad()
		{
			// Blank the label while the load is in flight so a stale count is not shown.
			if(_cachedSkillPointLabel != null)
			{
				_cachedSkillPointLabel.text = string.Empty;
			}

			var parameters = new Dictionary<string, object>();
			BehaviourSingleton<ApiManager>.Instance.CallApi
			(
				"possession.load",
				parameters,
				(data) =>
				{
					// On success the label is redrawn from the stored fields; errors are ignored
					// here.
					_RefreshSkillPointLabel();
				},
				(code, msg, param) =>
				{
				}
			);
		}
		private void _OnchangePossessionModel(Dictionary<string, object> prevData, Dictionary<string, object> curData)
		{
			// Copies the timer and point count into fields so the countdown can lower the timer
			// locally without touching the model.
			var possessionModel	= BehaviourSingleton<ModelManager>.Instance.UserModel.PossessionModel;
			_skillTimer			= possessionModel.LastSyncedSkillPointTimer;
			_skillPoint			= possessionModel.SkillPoint;

			_RefreshSkillPointLabel();

			// Example: a change that brings a timer of 90 while no countdown runs starts the
			// coroutine; if one is already running, only the fields change and the running loop
			// keeps counting from the new value.
			if(_onTimer == false)
			{
				StopCoroutine(_SkillTimerCouroutine());
				if(_skillTimer != null)
				{
					_onTimer		= true;
					StartCoroutine(_SkillTimerCouroutine());
				}
			}
		}
		private void _OnChangeCharInven(Dictionary<string, object> prevData, Dictionary<string, object> curData)
		{
			_BindCharacterID(_bindCharID);
		}
		/// <summary>
		/// Example: 3 points with a timer of 90 gives "[FFFFFF]3(" plus the formatted 90 seconds
		/// plus ")"; with no timer it gives "[FFFFFF]3". A MaxSkillPoint of -1 shows the infinity
		/// text instead.
		/// </summary>
		private void _RefreshSkillPointLabel()
		{
			if(_cachedSkillPointLabel == null)
			{
				return;
			}
			var possessionModel	= BehaviourSingleton<ModelManager>.Instance.UserModel.PossessionModel;
			if(possessionModel.MaxSkillPoint == -1)
			{
				_cachedSkillPointLabel.text	= "[94D6BD]" + StringHelper.GetText("CharacterInfo.Infinity");
				// Marking the timer as running stops possession changes from starting a countdown
				// while points are unlimited.
				_onTimer					= true;
			}
			else
			{
				string time					= string.Empty;
				if(_skillTimer != null)
				{
					time					= StringHelper.GetTimeFormatString((int)_skillTimer.Value);
					_cachedSkillPointLabel.text = string.Format("{2}{0}({1})", _skillPoint, time, "[FFFFFF]");
				}
				else
				{
					_cachedSkillPointLabel.text = string.Format("{1}{0}", _skillPoint, "[FFFFFF]");
				}
			}
		}
		/// <summary>
		/// Counts _skillTimer down once a second and redraws the label, then reloads possession.
		/// Example: a timer of 3 shows 2, 1 and 0 over about three seconds, then the timer is
		/// cleared and possession.load runs.
		/// </summary>
		private IEnumerator _SkillTimerCouroutine()
		{
			// With no timer the label is redrawn and the flag cleared, then after one frame the
			// loop is skipped and possession is reloaded.
			if(_skillTimer == null)
			{
				_RefreshSkillPointLabel();

				StopCoroutine(_SkillTimerCouroutine());
				_onTimer		= false;
				yield return null;
			}

			while(_skillTimer != null && _skillTimer.Value > 0)
			{
				_skillTimer		= _skillTimer - 1;
				_RefreshSkillPointLabel();
				yield return new WaitForSeconds(1);
			}

			// Reloading at zero fetches the new point count and next timer, which comes back
			// through the possession subscription.
			_skillTimer			= null;
			_onTimer			= false;
			_CallPossessionLoad();
		}
		private void _OnClickedNaviStarUpButton()
		{
		}
		/// <summary>
		/// Checks run in order: no model, star-up not allowed (shows the overlay), and no
		/// requirement row for the current star, which aborts silently.
		/// </summary>
		private void _OnClickedStarUpButton()
		{
			if(_cachedCharModel == null)
			{
				return;
			}
			if(_cachedCharModel.EnableStarUp == false)
			{
				ShowDisableOverlayView(StringHelper.GetText("CharacterInfo.DisabledStarUp"));
				return;
			}
			int price, maxPossession;
			if(BehaviourSingleton<TableManager>.Instance.MemoryRequireTable.TryGetStarUpRequire(_cachedCharModel.CurStar, out price, out maxPossession) == false)
			{
				return;
			}
			_CallStarUpApi();
		}
		private void _CallStarUpApi()
		{
			// Captures the model before the call so the result popup can compare against the old
			// values even if a rebind replaces _cachedCharModel.
			var prevModel = _cachedCharModel;
			_CallCharacterApi("character.starup", prevModel.CharID, () =>
			{
				if(WindowManager.TryOpenWindow("UI/Popups/CharStarUpResultPopup", out CharStarUpResultPopupController resultPopup))
				{
					resultPopup.SetBeforeCharModel(prevModel);
				}
			});
		}
		/// <summary>
		/// Sends the character ID as "character_id"; success runs the callback, and errors are
		/// passed to ApiErrorHelper with this window's manager.
		/// </summary>
		private void _CallCharacterApi(string apiName, string charID, Action onSucceeded)
		{
			var parameters = new Dictionary<string, object> { { "character_id", charID } };
			BehaviourSingleton<ApiManager>.Instance.CallApi(apiName, parameters,
				(data) =>
				{
					onSucceeded();
				},
				(code, msg, param) =>
				{
					ApiErrorHelper.TryProcessError(WindowManager, code, msg, param);
				});
		}
		private void _ShowSkillPointStorePopup()
		{
		}
		/// <summary>
		/// Max rank returns silently, a disabled rank-up shows the overlay, and a missing price row
		/// for the current rank aborts before the API call.
		/// </summary>
		private void _OnClickedCharRankUpButton()
		{
			if(_cachedCharModel == null)
			{
				return;
			}
			if(_cachedCharModel.IsMaxRank)
			{
				return;
			}
			if(_cachedCharModel.EnableRankUp == false)
			{
				ShowDisableOverlayView(StringHelper.GetText("CharacterInfo.DisabledRankUp"));
				return;
			}

			int price;
			if(BehaviourSingleton<TableManager>.Instance.CharRankUpTable.TryGetRankUpPrice(_cachedCharModel.CurRank, out price) == false)
			{
				return;
			}
			_RankUpCharacter(_cachedCharModel);
		}		
		private void _RankUpCharacter(OutGameCharModel prevModel)
		{
			_CallCharacterApi("character.rankup", prevModel.CharID, () =>
			{
				if(WindowManager.TryOpenWindow("UI/Popups/CharRankUpResultPopup", out CharRankUpResultPopupController resultPopup))
				{
					resultPopup.SetBeforeCharModel(prevModel);
				}
			});
		}
		/// <summary>
		/// A slot with no next gear model has nothing to upgrade, so no popup opens.
		/// </summary>
		private void _OnClickedGearButton(int slotNum, GearSlotModel gearModel)
		{
			if(_cachedCharModel == null)
			{
				return;
			}	
			if(gearModel.NextGearModel == null)
			{
				return;
			}
			if(WindowManager.TryOpenWindow("UI/Popups/GearUpgradePopup", out GearUpgradePopupConrtroller gearPopup))
			{
				gearPopup.BindGearSlotModel(_bindCharID, slotNum, gearModel);
			}
		}
		/// <summary>
		/// Cycles through the tap animations and never returns to index 0. Example with 3 names:
		/// 0→1→2→(0 becomes)1→2.
		/// </summary>
		private void _OnClickedAvartaButton()
		{
			if(_cashedSkelAni == null)
			{
				return;
			}
			if(_cachedCharModel == null)
			{
				return;
			}	
			if(_cashedAniNames.Count == 0)
			{
				return;
			}
			_lastPlayedAniIndex					= (_lastPlayedAniIndex + 1) % _cashedAniNames.Count;
			if(_lastPlayedAniIndex == 0)
			{
				_lastPlayedAniIndex				+= 1;
			}
			_SetSkelAni(_lastPlayedAniIndex);
		}
		/// <summary>
		/// Plays the chosen animation once on track 0, then queues the character's waiting
		/// animation to loop after it; an empty name on either side skips both.
		/// </summary>
		private void _SetSkelAni(int aniIdx)
		{
			if(_cashedSkelAni == null)
			{
				return;
			}
			if(_cachedCharModel == null)
			{
				return;
			}
			if(_cashedAniNames.Count == 0)
			{
				return;
			}
			string animName						= _cashedAniNames[aniIdx];
			string waitingAnimName				= _cachedCharModel.WaitingAnimantionName;
			if (string.IsNullOrEmpty(animName) == true ||
				string.IsNullOrEmpty(waitingAnimName) == true)
			{
				return;
			}
			_cashedSkelAni.state.SetAnimation(0, animName, false);
			_cashedSkelAni.state.AddAnimation(0, waitingAnimName, true, 0f);
		}
        private void _OnClickedNextButton()
        {
			// Wraps to the first character after the last; an ID not in the list gives index -1,
			// so next becomes 0.
			var levelCharList			= BehaviourSingleton<ModelManager>.Instance.UserModel.OutGameCharModels;
			int curr					= levelCharList.FindIndex(m => m.CharID == _bindCharID);
			int next					= curr + 1;
			if(next >= levelCharList.Count)
			{
				next					= 0;
			}
			_BindCharacterID(levelCharList[next].CharID);
        }
        private void _OnClickedPrevButton()
        {
			var levelCharList			= BehaviourSingleton<ModelManager>.Instance.UserModel.OutGameCharModels;
			int curr					= levelCharList.FindIndex(m => m.CharID == _bindCharID);
			// Wraps to the last character before the first; a missing ID gives -2, which also
			// wraps to the last.
			int prev					= curr - 1;
			if(prev < 0)
			{
				prev					= levelCharList.Count - 1;
			}
			_BindCharacterID(levelCharList[prev].CharID);
        }
		/// <summary>
		/// Handlers run on both check and uncheck, so each returns unless its tab became active.
		/// </summary>
		private void _OnToggledSkillTab(UIToggle toggle)
        {
			if(toggle.value == false)
			{
				return;
			}
			_BindCharSkills(_cachedCharModel);
        }
		private void _OnToggledRuneTab(UIToggle toggle)
        {
			if(toggle.value == false)
			{
				return;
			}
        }
		private void _OnToggledDetailTab(UIToggle toggle)
        {
			if(toggle.value == false)
			{
				return;
			}
			// Stats are rebound before sorting because the description position depends on the
			// stat row count.
			_BindCharStats(_cachedCharModel);
			_DetailTabSort();
        }
		/// <summary>
		/// The gear grid is only emptied here, since _BindCharGears adds cells without clearing.
		/// </summary>
		private void _ClearCharInfo()
		{
			_lastPlayedAniIndex			= 0;
			ClearGridCell("_Stats");
			ClearGridCell("_Skills");
			ClearGridCell("_Gears");
		}
		#endregion
		#region skill
		#endregion
		public void ShowSkillDescOverlayView(OutGameSkillModel skillModel)
		{
			// Restarts the overlay's tweener with a delay of one frame's deltaTime before showing
			// the overlay.
			var tweener = MRTweenerHelper.FindTweener(_skillOverlay);
			if(tweener != null)
			{
				tweener.delay = Time.deltaTime;
				tweener.ResetToBeginning();
				tweener.PlayForward();
			}
			_skillOverlay.gameObject.SetActive(true);
			BindDocument("_SkillModel", skillModel);
			// Slots 0, 1 and 2 get their own overlay and text pivots; any other slot keeps the
			// pivots from the previous show.
			switch(skillModel.SlotNum)
			{
				case 0:
					_skillOverlay.pivot = UIWidget.Pivot.Top;
					_skillTexts.pivot = UIWidget.Pivot.Top;
					_skillTexts.Reposition();
				break;
				case 1:
					_skillOverlay.pivot = UIWidget.Pivot.Center;
					_skillTexts.pivot = UIWidget.Pivot.Bottom;
					_skillTexts.Reposition();
				break;
				case 2:
					_skillOverlay.pivot = UIWidget.Pivot.Center;
					_skillTexts.pivot = UIWidget.Pivot.Top;
					_skillTexts.Reposition();
				break;
				default:
				break;
			}
		}
		public void HideSkillDescOverlayView()
		{
			if(_skillOverlay != null)
			{
				_skillOverlay.gameObject.SetActive(false);
				// Resetting the tweener after hiding lets the next show play from the beginning.
				var tweener = MRTweenerHelper.FindTweener(_skillOverlay);
				if(tweener != null)
				{
					tweener.ResetToBeginning();
				}
			}
		}
		#region disabled overlay view
		public void ShowDisableOverlayView(string bodyText)
		{
			_disableText.text = bodyText;
			_disableOveray.gameObject.SetActive(true);
			var tweener = _disableOveray.GetComponent<MRTweener>();
			// Sets the tween's alpha values to 1 and 0 and replays it from the start each time a
			// message is shown.
			tweener.SetTweenAlpha(1f, 0f);
			tweener.ResetToBeginning();
			tweener.PlayForward();
		}
		#endregion
		#region widget
		private void _CachWidget()
		{
			// Runs once when the window starts; the label refresh here shows whatever the fields
			// hold before the first possession load.
			if(TryFindFirstUIView<UILabel>("_SkillPointLabel", out _cachedSkillPointLabel))
			{
				_RefreshSkillPointLabel();
			}
			UIWidget avarta;
			if(TryFindFirstUIView<UIWidget>("_CharModel", "Body", out avarta) == true)
			{
				_cashedSkelAni = avarta.GetComponent<SkeletonAnimation>();
			}
			if(TryFindFirstUIView("_DisableOveray", out _disableOveray) == true)
			{
				_disableOveray.gameObject.SetActive(false);
			}

			TryFindFirstUIView<UILabel>("_OverayText", out _disableText);

			if(TryFindFirstUIView("_SkillOveray", out _skillOverlay) == true)
			{
				_skillOverlay.gameObject.SetActive(false);
			}
			TryFindFirstUIView("_SkillTexts", out _skillTexts);
		}
		private void _BindButtons()
		{
			BindButtonClickEvent("_AvartaButton",			_OnClickedAvartaButton);
			BindButtonClickEvent("_NextCharacterButton",	_OnClickedNextButton);
			BindButtonClickEvent("_PrevCharacterButton",	_OnClickedPrevButton);
			BindButtonClickEvent("_RankUpButton",			_OnClickedCharRankUpButton);
			BindButtonClickEvent("_StarUpButton",			_OnClickedStarUpButton);
			BindButtonClickEvent("_NaviStarUpButton",		_OnClickedNaviStarUpButton);

			BindToggleChangedEvent("_SkillTab",		_OnToggledSkillTab);
			BindToggleChangedEvent("_RuneTab",		_OnToggledRuneTab);
			BindToggleChangedEvent("_DetailTab",	_OnToggledDetailTab);
		}
		#endregion
        #region bind
		private void _BindCharacterID(string charID)
		{
			// Grids are cleared before the lookup, so an unknown ID leaves the window empty but
			// still remembers that ID.
			_ClearCharInfo();
			_bindCharID							= charID;
			if(BehaviourSingleton<ModelManager>.Instance.UserModel.TryGetCharModel(_bindCharID, out _cachedCharModel) == false)
			{
				return;
			}
			_cashedAniNames						= _cachedCharModel.MakeCharInfoAniNames();
			
			BindDocument("_CharModel",			_cachedCharModel);
			_BindCharStats(_cachedCharModel);
			_BindCharSkills(_cachedCharModel);
			_BindCharGears(_cachedCharModel);
			// The third argument is passed as true for both buttons; a maxed star or rank turns
			// its button off.
			SetButtonEnabled("_StarUpButton",	_cachedCharModel.IsMaxStar == false, true);
			SetButtonEnabled("_RankUpButton",	_cachedCharModel.IsMaxRank == false, true);
			
			_DetailTabSort();
		}
		/// <summary>
		/// Places the description widget just below the last stat row. Example: grid y of -100, 5
		/// rows, cell height 40 gives a description y of -300.
		/// </summary>
		private void _DetailTabSort()
		{
			UIWidget desc;
			if(TryFindFirstUIView<UIWidget>("_CharModel", "Desc", out desc) == false)
			{
				return;
			}
			
			UIGrid grid;
			if(TryFindFirstUIView<UIGrid>("_Stats", out grid) == false)
			{
				return;
			}

			int rowCount = grid.GetChildList().Count;
			float cellHeight = grid.cellHeight;

			Vector3 pos = desc.transform.localPosition;
			pos.y = grid.transform.localPosition.y - rowCount * cellHeight;

			desc.transform.localPosition = pos;
			RefreshScrollPosition("_StatScrollView");
		}
		private void _BindCharGears(OutGameCharModel model)
		{
			var gearModelDict	= model.GearSlotModelDict;
			foreach(var pair in gearModelDict)
			{
				// Slot state is refreshed against the character before the cell reads it; the
				// click passes the dictionary key as the slot number.
				pair.Value.RefreshSlotState(model);
				var ctrl		= AddGridCell<WindowController>("_Gears", "_SlotModel", pair.Value);
				ctrl.BindDocument("_GearModel", pair.Value.CurGearModel);
				ctrl.BindButtonClickEvent("_GearUpgradePopup", this, "_OnClickedGearButton", pair.Key, pair.Value);
			}
			RefreshGrid("_Gears");
		}
		private void _BindCharSkills(OutGameCharModel model)
		{
			ClearGridCell("_Skills");
			_skillIDCellCtrlDict.Clear();
			var skillModels		= model.SkillModels;
			// Sorts the model's own skill list in place by SlotNum, so cells appear in slot order.
			skillModels.Sort((aSkill, bSkill) =>
			{
				return aSkill.SlotNum.CompareTo(bSkill.SlotNum);
			});
			foreach(var skillModel in skillModels)
			{
				var skillCellCtrl = AddGridCell<CharacterInfoSkillCellController>("_Skills", "_SkillModel", skillModel);
				skillCellCtrl.SetCellDatas(skillModel, _cachedCharModel, this);
				skillCellCtrl.BindWindowManager(WindowManager);
				_skillIDCellCtrlDict.Add(skillModel.ActionSkillID, skillCellCtrl);
			}
			RefreshGrid("_Skills");
		}
		/// <summary>
		/// Only flags the cell; the cell plays the effect from its start handler when the flag is
		/// set.
		/// </summary>
		public void OnEffectingSkillLevelUp(string skillID)
		{
			if(_skillIDCellCtrlDict.ContainsKey(skillID))
			{
				_skillIDCellCtrlDict[skillID].SetSkillUpEffecting();
			}	
		}
		private void _BindCharStats(OutGameCharModel model)
		{
			ClearGridCell("_Stats");
			
			SetLabel("_BattlePointLabel", model.BattlePoint.ToString());
			var nameDict			= AppConfig.Instance.StatNameZeroViewDict;
			// Each stat name maps to whether a zero value should still be shown. Example: a false
			// entry with value 0 is skipped, and a true entry shows "0".
			foreach(var pair in nameDict)
			{
				float value			= model.GetCharacterStatValue(pair.Key);
				if( pair.Value == false && value == 0f)
				{
					continue;
				}
				_AddStatCell(pair.Key, value);
			}
			RefreshGrid("_Stats");
		}
		private void _AddStatCell(string statName, float statValue)
		{
			// A cell that is not active and enabled is left without labels.
			var ctrl = AddGridCell<WindowController>("_Stats");
			if(ctrl.isActiveAndEnabled == false)
			{
				return;
			}
			ctrl.SetLabel("_StatName",	StringHelper.GetText("StatName." + statName));

			var percentNames		= AppConfig.Instance.PercentValueStatNames;
			string text;
			// Percent stats are scaled by 100: 0.15 is shown as "15%".
			if(percentNames.Contains(statName) == true)
			{
				text				= string.Format("{0}%", statValue * 100f);
			}
			else
			{
				text				= statValue.ToString();
			}
			ctrl.SetLabel("_StatCharValue",		text);
		}
        #endregion
        #region static
        #endregion
	}
}
