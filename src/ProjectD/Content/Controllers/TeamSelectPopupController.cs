/*
 * Drives the team selection screen before a battle. BindBattleProto stores the battle description
 * and binds the map background, a grid of owned characters and four party slots. Clicking an
 * inventory cell adds that character to the party, or raises a release event if it is already a
 * member. Both paths end in _PartyMemberSort, which reorders the party IDs, rebinds the slots and
 * tweens the total battle point. The battle button checks the party size, then calls the start API
 * chosen by battle type; on success the handler caches the stage data and window stack and loads
 * the loading scene.
 */
namespace Telreto.ProjectD.Content.Controllers
{
	using Telreto.ProjectD.Content.Events;
	using Telreto.ProjectD.Content.Managers;
	using Telreto.ProjectD.Content.Models;
	using Telreto.ProjectD.Framework.Api;
	using Telreto.ProjectD.Framework.Configs;
	using Telreto.ProjectD.Framework.Controllers;
	using Telreto.ProjectD.Framework.Protos;
	using Telreto.ProjectD.Framework.Types;
	using System.Collections.Generic;
	using UnityEngine;
	using Random = UnityEngine.Random;
	using Telreto.ProjectD.Framework.Models;

	public class TeamSelectPopupController : WindowController
	{
		/// <summary>
		/// Inventory cells keyed by CharID, so each character gets one cell however often the grid
		/// is rebound; it is emptied together with the grid on disable.
		/// </summary>
		private Dictionary<string, TeamSelectInvenCellController> _invenCharIDControllerDict = new Dictionary<string, TeamSelectInvenCellController>();

		/// <summary>
		/// Set by BindBattleProto; every binding and request reads it, and _BindInvenCharacters
		/// does nothing while it is null.
		/// </summary>
		private BattleProto _battleProto;

		/// <summary>
		/// Start value for the next total battle point tween; it begins at 0 and then holds the
		/// last total shown.
		/// </summary>
		private int _prevBattlePoint;

		private List<TeamSelectTeamCellController> _selectedPartyCells;

		protected override WindowType WindowType
		{
			get { return WindowType.FULLSIZE; }
		}

		/// <summary>
		/// Must be called before the screen is used, because it both stores the proto and binds
		/// every view from it.
		/// </summary>
		public void BindBattleProto(BattleProto proto)
		{
			_battleProto = proto;
			_BindModels();
		}

		protected override void _OnStartSucceeded()
		{
			_BindButtons();
		}

		protected override void _OnEnable()
		{
			_RegisterEvents();
		}

		protected override void _OnDisable()
		{
			// The grid and the dictionary are cleared together; otherwise the dictionary would
			// still hold cells that are gone from the grid, and rebinding would skip creating
			// them.
			ClearGridCell("_InvenCharacters");
			_invenCharIDControllerDict.Clear();

			_UnregisterEvents();
		}

		private void _RequestInGameStart()
		{
			// Battle types other than NORMAL, HARD, RUINS, COLONY and PARALLEL_EXPEDITION send no
			// request.
			switch (_battleProto.BattleType)
			{
				case BattleType.NORMAL:
				case BattleType.HARD:
					_RequestCampaignStart();
					break;
				case BattleType.RUINS:
				case BattleType.COLONY:
					_RequestExpeditionStart();
					break;
				case BattleType.PARALLEL_EXPEDITION:
					_RequestParallelExpeditionStart();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Starts a RUINS or COLONY battle with the phase's AssaultID and the party member IDs. The
		/// party is stored under its party type name before the call, so it is saved whether or not
		/// the request succeeds.
		/// </summary>
		private void _RequestExpeditionStart()
		{
			var userModel = ModelManager.Instance.UserModel;
			PartyModel partyModel = null;
			if (userModel.TryGetBattlePartyModel(_battleProto, out partyModel) == false)
				return;

			AssaultModel assaultModel = null;
			ModelManager.Instance.UserModel.GetAssaultModel(_battleProto.AssaultType, out assaultModel);

			var paramData = new Dictionary<string, object>();
			paramData.Add("phase_id", assaultModel.GetAssaultPhase(_battleProto.AssaultPhase).AssaultID);
			paramData.Add("party", partyModel.PartyMemberCharIDs);

			PlayPrefsHelper.SetStringList(userModel.FindPartyType(_battleProto).ToString(), partyModel.PartyMemberCharIDs);

			ApiManager.Instance.CallApi(
				"assault.start"
				, paramData
				, (data) =>
				{
					// The three start methods differ only in key and parameters. On success each
					// caches the response under the battle ID, captures the current window stack
					// before the scene change, then loads InGameLoading.
					ModelManager.Instance.TryCachingStageProto(_battleProto.BattleID, "assault_id", data);

					List<WindowMetaModel> metas = WindowManager.MakeStackWindowMetas();
					AppModel appModel = ModelManager.Instance.AppModel;
					appModel.CachingWindows(metas);

					Application.LoadLevel("InGameLoading");
				}
				, (errorCode, errorData, extend) =>
				{
				}
			);
		}

		private void _RequestCampaignStart()
		{
			var userModel = ModelManager.Instance.UserModel;
			PartyModel partyModel = null;
			if (userModel.TryGetBattlePartyModel(_battleProto, out partyModel) == false)
				return;

			var paramData = new Dictionary<string, object>();
			// The type name is lower-cased, so HARD is sent as "hard", along with the map and spot
			// indexes.
			paramData.Add("campaign_type", _battleProto.BattleType.ToString().ToLower());
			paramData.Add("world_map_idx", _battleProto.WorldMapIndex);
			paramData.Add("spot_idx", _battleProto.SpotIndex);
			paramData.Add("party", partyModel.PartyMemberCharIDs);

			PlayPrefsHelper.SetStringList(userModel.FindPartyType(_battleProto).ToString(), partyModel.PartyMemberCharIDs);

			ApiManager.Instance.CallApi(
				"campaign.start"
				, paramData
				, (data) =>
				{
					ModelManager.Instance.TryCachingStageProto(_battleProto.BattleID, "campaign_id", data);

					List<WindowMetaModel> metas = WindowManager.MakeStackWindowMetas();
					AppModel appModel = ModelManager.Instance.AppModel;
					appModel.CachingWindows(metas);

					Application.LoadLevel("InGameLoading");
				}
				, (errorCode, errorData, extend) =>
				{
				}
			);
		}

		private void _RequestParallelExpeditionStart()
		{
			var userModel = ModelManager.Instance.UserModel;
			PartyModel partyModel = null;
			if (userModel.TryGetBattlePartyModel(_battleProto, out partyModel) == false)
				return;

			// A PARALLEL_EXPEDITION proto that is not a ParallelBattleProto sends nothing, since
			// the expedition index exists only on that subtype.
			if ((_battleProto is ParallelBattleProto) == false)
				return;

			var parallelExpedtiotionBattleProto = _battleProto as ParallelBattleProto;

			var paramData = new Dictionary<string, object>();
			paramData.Add("parallel_expedition_idx", parallelExpedtiotionBattleProto.ParallelExpeditionIndex);
			paramData.Add("party", partyModel.PartyMemberCharIDs);

			PlayPrefsHelper.SetStringList(userModel.FindPartyType(_battleProto).ToString(), partyModel.PartyMemberCharIDs);

			ApiManager.Instance.CallApi(
				"parallel_expedition.start"
				, paramData
				, (data) =>
				{
					ModelManager.Instance.TryCachingStageProto(_battleProto.BattleID, "parallel_expedition_id", data);

					List<WindowMetaModel> metas = WindowManager.MakeStackWindowMetas();
					AppModel appModel = ModelManager.Instance.AppModel;
					appModel.CachingWindows(metas);

					Application.LoadLevel("InGameLoading");
				}
				, (errorCode, errorData, extend) =>
				{
				}
			);
		}

		/// <summary>
		/// Called from _OnEnable and undone in _OnDisable, so handlers are live only while the
		/// window is enabled. A change to the session's characters rebinds the whole screen.
		/// </summary>
		private void _RegisterEvents()
		{
			WindowEventManager.RegisterEvent<TeamMemberReleaseWindowEvent>(_OnTeamReleaseCharEvent);

			ApiManager.RegisterToSession(_OnChangeCharacters, "characters");
		}

		private void _UnregisterEvents()
		{
			WindowEventManager.UnregisterEvent<TeamMemberReleaseWindowEvent>(_OnTeamReleaseCharEvent);

			ApiManager.UnregisterFromSession(_OnChangeCharacters);
		}

		/// <summary>
		/// Handles releases from both inventory cells and slot release buttons. The party is
		/// re-sorted only when TryReleseMember reports success.
		/// </summary>
		private void _OnTeamReleaseCharEvent(TeamMemberReleaseWindowEvent releaseEvent)
		{
			if (releaseEvent.ReleaseModel == null)
				return;

			PartyModel partyModel;
			if (ModelManager.Instance.UserModel.TryGetBattlePartyModel(_battleProto, out partyModel) == false)
				return;

			if (partyModel.TryReleseMember(releaseEvent.ReleaseModel.CharID))
			{
				_PartyMemberSort(partyModel);
			}
		}

		private void _OnChangeCharacters(Dictionary<string, object> previous, Dictionary<string, object> changed)
		{
			_BindModels();
		}

		/// <summary>
		/// userCharCount is all owned characters, or the parallel expedition's available count. An
		/// empty party does nothing and a party of four always starts. A smaller party starts only
		/// if it is not smaller than userCharCount. For example, 6 owned with 3 in the party does
		/// nothing, 6 owned with 4 starts, and 2 owned with 2 starts.
		/// </summary>
		private void _OnClickedBattleButton()
		{
			var userModel = ModelManager.Instance.UserModel;

			var userCharCount = userModel.OutGameCharModels.Count;
			if (_battleProto.BattleType == BattleType.PARALLEL_EXPEDITION)
			{
				userCharCount = userModel.ParallelExpeditionModel.AvailableCharCount;
			}

			PartyModel partyModel;
			if (userModel.TryGetBattlePartyModel(_battleProto, out partyModel) == false)
				return;

			int currentCharCount = partyModel.PartyMemberCharIDs.Count;

			if (partyModel.PartyMemberCharIDs.Count <= 0)
			{
				return;
			}

			if (userCharCount > currentCharCount)
			{
				if (currentCharCount == 4)
				{
					_RequestInGameStart();
				}

				return;
			}
			else
			{
				_RequestInGameStart();
			}
		}

		/// <summary>
		/// Each toggle handler acts only when its toggle turns on. All passes no role, so every
		/// cell is shown.
		/// </summary>
		private void _OnToggledAllMembers(UIToggle toggle)
		{
			if (toggle.value == false)
				return;

			var userModel = ModelManager.Instance.UserModel;
			_BindInvenCharacters(userModel.OutGameCharModels);
		}

		private void _OnToggledTankerMembers(UIToggle toggle)
		{
			if (toggle.value == false)
				return;

			var userModel = ModelManager.Instance.UserModel;
			_BindInvenCharacters(userModel.OutGameCharModels, CharacterRoleType.TANKER);

		}

		private void _OnToggledDealerMembers(UIToggle toggle)
		{
			if (toggle.value == false)
				return;

			var userModel = ModelManager.Instance.UserModel;
			_BindInvenCharacters(userModel.OutGameCharModels, CharacterRoleType.DEALER);
		}

		private void _OnToggledSupporterMembers(UIToggle toggle)
		{
			if (toggle.value == false)
				return;

			var userModel = ModelManager.Instance.UserModel;
			_BindInvenCharacters(userModel.OutGameCharModels, CharacterRoleType.SUPPORTER);
		}

		/// <summary>
		/// Party capacity is four, so a fifth pick is ignored. A member's cell raises a release
		/// event instead, which _OnTeamReleaseCharEvent handles.
		/// </summary>
		private void _OnClickedInvenCell(TeamSelectInvenCellController controller, OutGameCharModel charModel)
		{
			PartyModel partyModel;
			ModelManager.Instance.UserModel.TryGetBattlePartyModel(_battleProto, out partyModel);

			if (controller.IsTeamMember)
			{
				WindowEventManager.RaiseEvent(new TeamMemberReleaseWindowEvent(charModel));
				return;
			}

			if (partyModel.PartyMemberCharIDs.Count == 4)
				return;

			controller.SetTeamCheak();
			partyModel.PartyMemberCharIDs.Add(charModel.CharID);
			_PartyMemberSort(partyModel);

			// Party 캐릭터중 지금 장착한 캐릭터 에니메이션 재생
			foreach (var cell in _selectedPartyCells)
			{
				// Slots are searched by ID because sorting may have moved the new member into any
				// slot.
				if (cell.IsCharacterID(charModel.CharID))
					cell.PlayPartyJoinAnimation();
			}
		}

		/// <summary>
		/// Rebuilds the party ID list in sorted order and rebinds the slots. IDs with no matching
		/// character model are dropped from the list. Slots past the party size are emptied, and
		/// the total battle point sums only the bound members.
		/// </summary>
		private void _PartyMemberSort(PartyModel partyModel)
		{
			var userModel = ModelManager.Instance.UserModel;

			var partyList = new List<OutGameCharModel>();
			var battleType = _battleProto.BattleType;
			foreach (string charID in partyModel.PartyMemberCharIDs)
			{
				OutGameCharModel model;
				if (userModel.TryGetCharModel(charID, out model))
				{
					partyList.Add(model);
				}
			}

			// Sorts ascending by Reach, then Role, then TeamSortOder. For example, two members
			// with equal Reach are ordered by their Role values, and only a tie there falls
			// through to TeamSortOder.
			partyList.Sort((OutGameCharModel a, OutGameCharModel b) => {
				int result = a.Reach.CompareTo(b.Reach);
				if (result == 0)
				{
					result = a.Role.CompareTo(b.Role);
					if (result == 0)
						result = a.TeamSortOder.CompareTo(b.TeamSortOder);
				}
				return result;
			});

			partyModel.PartyMemberCharIDs.Clear();

			foreach (var charModel in partyList)
			{
				partyModel.PartyMemberCharIDs.Add(charModel.CharID);
			}

			// Bind Cell
			int totBattlePoint = 0;
			int index = 0;
			foreach (var cell in _selectedPartyCells)
			{
				if (index < partyList.Count)
				{
					cell.SetCharModel(partyList[index], battleType);
					totBattlePoint += partyList[index].BattlePoint;
				}
				else
				{
					cell.SetCharModel(null, BattleType.NORMAL);
				}

				index++;
			}

			// Tweens from the previous total to the new one, then keeps the new total as the next
			// start value.
			SetTweenLabel("_TotalBattlePoint", _prevBattlePoint, totBattlePoint, StaticSingleton<AppConfig>.Instance.BattlePointTweenDuration, "{0}");
			_prevBattlePoint = totBattlePoint;
		}

		private void _BindButtons()
		{
			SetLabel("_BattleRequireLevel", StringHelper.GetText("TeamSelect.RequireLevel"));

			BindButtonClickEvent("_BattleStart", _OnClickedBattleButton);

			BindToggleChangedEvent("_All", _OnToggledAllMembers);
			BindToggleChangedEvent("_Tanker", _OnToggledTankerMembers);
			BindToggleChangedEvent("_Dealer", _OnToggledDealerMembers);
			BindToggleChangedEvent("_Supporter", _OnToggledSupporterMembers);
		}

		private void _BindModels()
		{
			// From proto
			Set2DSprite("_MapBG", _battleProto.WorldMapBgSpritePath);

			var userModel = ModelManager.Instance.UserModel;

			// Order matters here: _BindTeamCharacter fills _selectedPartyCells, which
			// _PartyMemberSort then walks to rebind the slots with the sorted party.
			_BindInvenCharacters(userModel.OutGameCharModels);
			_BindTeamCharacter(userModel);

			PartyModel partyModel;
			if (userModel.TryGetBattlePartyModel(_battleProto, out partyModel))
			{
				_PartyMemberSort(partyModel);
			}
		}

		/// <summary>
		/// Only COLONY narrows the list. It keeps owned characters whose IDs appear in the colony
		/// model's AbleCharIDs, in that list's order, and skips IDs that are not owned. Other types
		/// return the input list itself.
		/// </summary>
		private List<OutGameCharModel> _FilteringCharacters(List<OutGameCharModel> invenCharList, BattleType battleType)
		{
			if (battleType == BattleType.COLONY)
			{
				AssaultModel colonyModel;
				ModelManager.Instance.UserModel.GetAssaultModel(BattleType.COLONY, _battleProto.AssaultType, out colonyModel);

				var colonyChars = new List<OutGameCharModel>();

				foreach (var eachID in colonyModel.AbleCharIDs)
				{
					var findingChar = invenCharList.Find(m => m.CharID == eachID);
					if (findingChar != null)
						colonyChars.Add(findingChar);
				}

				return colonyChars;
			}
			return invenCharList;
		}

		/// <summary>
		/// role 0 is the default and shows every cell; any other role hides the cells of other
		/// roles. An existing cell keeps the team mark it was created with, and only its battle
		/// type UI is refreshed.
		/// </summary>
		private void _BindInvenCharacters(List<OutGameCharModel> invenCharList, CharacterRoleType role = 0)
		{
			if (_battleProto == null)
				return;

			invenCharList = _FilteringCharacters(invenCharList, _battleProto.BattleType);

			PartyModel partyModel;
			ModelManager.Instance.UserModel.TryGetBattlePartyModel(_battleProto, out partyModel);
			var battleType = _battleProto.BattleType;

			foreach (var eachChar in invenCharList)
			{
				TeamSelectInvenCellController cachingCell;
				var findCharID = partyModel.PartyMemberCharIDs.Find(m => m == eachChar.CharID);

				if (_invenCharIDControllerDict.TryGetValue(eachChar.CharID, out cachingCell) == false)
				{
					cachingCell = AddTableCell<TeamSelectInvenCellController>("_InvenCharacters");
					cachingCell.SetCharModel(eachChar, findCharID != null, battleType);
					// The click handler is given by method name, with this cell and its character
					// as the arguments that _OnClickedInvenCell receives.
					cachingCell.BindButtonClickEvent("_Select", this, "_OnClickedInvenCell", new object[] { cachingCell, eachChar });

					_invenCharIDControllerDict.Add(eachChar.CharID, cachingCell);
				}

				cachingCell.SetBattleTypeUI(battleType);

				if (role == 0)
				{
					cachingCell.gameObject.SetActive(true);
					continue;
				}

				if (role == eachChar.Role)
					cachingCell.gameObject.SetActive(true);
				else
					cachingCell.gameObject.SetActive(false);
			}

			RefreshTable("_InvenCharacters");
			RefreshScrollPosition("_CharacterList");
		}

		/// <summary>
		/// Binds slot i to party member i. A slot with no member at that index is emptied, and one
		/// whose member ID has no character model is left as it was.
		/// </summary>
		private void _BindTeamCharacter(UserModel userModel)
		{ 
			int teamSlotCout = 4;

			PartyModel userPartyModel;
			var battleType = _battleProto.BattleType;
			if (userModel.TryGetBattlePartyModel(_battleProto, out userPartyModel) == false)
				return;

			// Find UI views
			_CachingTeamCellControllers();

			// 유저 파티테이블 그리기
			for (int i = 0; i < teamSlotCout; ++i)
			{
				var uiCell = _selectedPartyCells[i];

				var charID = string.Empty;
				if (userPartyModel.TryGetMemeberID(i, out charID) == false)
				{
					// SetModel
					uiCell.SetCharModel(null);
					continue;
				}

				OutGameCharModel model;
				if (userModel.TryGetCharModel(charID, out model) == false)
					continue;

				uiCell.SetCharModel(model, battleType);
			}
		}

		/// <summary>
		/// Adds a slot controller as a component to each child of _TeamCharacters, and reuses the
		/// cache while it holds four cells. The list is filled only when that view has exactly four
		/// children; otherwise it stays empty.
		/// </summary>
		private void _CachingTeamCellControllers()
		{
			int teamSlotCount = 4;

			// if Cached is list
			if (_selectedPartyCells != null && _selectedPartyCells.Count == teamSlotCount)
				return;

			_selectedPartyCells = new List<TeamSelectTeamCellController>();
			_selectedPartyCells.Clear();

			// Find UI views
			UIView teamViews;
			if (TryFindFirstUIView<UIView>("_TeamCharacters", out teamViews) == false)
				return;

			int teamSlotTweenCount = teamViews.transform.childCount;
			if (teamSlotTweenCount != teamSlotCount)
			{
				return;
			}

			for (int i = 0; i < teamSlotTweenCount; ++i)
			{
				var child = teamViews.transform.GetChild(i);
				var uiCell = child.gameObject.AddComponent<TeamSelectTeamCellController>();
				_selectedPartyCells.Add(uiCell);
			}
		}
	}
}
