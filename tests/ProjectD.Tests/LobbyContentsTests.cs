using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Telreto;
using Telreto.ProjectD;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Managers;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace ProjectD.Tests
{
	/// <summary>
	/// The lobby's contents (characters, inventory, store, search, money exchange, quests) opened from
	/// the lobby of scene OutGame and run against the game server stand-in, on OutGameTests' start.
	/// A new player has Kael, 1000 money, 10 SP, Lena's 10 memories and 3 each of iron, shells and
	/// guidebooks.
	/// </summary>
	public class LobbyContentsTests : IDisposable
	{
		private readonly OutGameTests _lobby = new OutGameTests();
		private readonly TestEngine _engine;

		public LobbyContentsTests()
		{
			// The server must be up before _Start, whose returned engine performs the named clicks
			// below.
			_lobby._StartServer();
			_engine = _lobby._Start();
		}

		public void Dispose()
		{
			// Checked before the lobby is disposed; the failure message lists every error the
			// engine logged.
			Assert.True(Engine.Exceptions.Count == 0, string.Join("\n", Engine.Errors));
			_lobby.Dispose();
		}

		/// <summary>The player's state on the server.</summary>
		private JsonObject _Player
		{
			get { return _lobby._Player; }
		}

		private void _SetPossession(string key, long value)
		{
			_lobby._SetPossession(key, value);
		}

		/// <summary>The host's `click NAME N`, then the frames a popup opened by an answer needs to start.</summary>
		private void _Click(string name, int nth = 0)
		{
			// An nth of 0 means the host's plain click by name; a positive nth taps that active
			// object as ProjectD.Host.Program.NthActive picks it, for lists with several buttons
			// of one name.
			if (nth == 0)
				_engine.Click(name);
			else
				OutGameTests._Tap(ProjectD.Host.Program.NthActive(name, nth));
			// A fixed second, not a wait on a condition; tests whose answers take longer, such as
			// searches, run extra time after the click.
			Engine.Run(1f);
		}

		private static List<string> _Texts(Component window, string name)
		{
			var texts = new List<string>();
			foreach (UILabel label in window.GetComponentsInChildren<UILabel>())
			{
				// Blank labels are skipped, so empty slots in a list don't enter the lists
				// compared in the tests.
				if (label.name == name && label.text != "")
					texts.Add(label.text);
			}
			return texts;
		}

		private int _Calls(string method)
		{
			// The trailing space keeps one method from matching a longer name it begins; refused
			// calls are logged with the same prefix, so they count too.
			return _lobby._Calls().FindAll(c => c.StartsWith("server: " + method + " ", StringComparison.Ordinal)).Count;
		}

		private static string _Money
		{
			// Read from the HUD on each use, so it shows the money after the latest server answer.
			get { return OutGameTests._Label(OutGameTests._Open<OutGameHUDController>(), "LABEL:_Possesion.Money").text; }
		}

		[Fact]
		public void B3_CharactersFromTheHud_RecruitsLenaForHerMemories()
		{
			_Click("BUTTON:_Characters");
			var popup = OutGameTests._Open<CharactersPopupController>();
			Assert.Equal("1/2", OutGameTests._Label(popup, "LABEL:_CharactersCount").text);
			Assert.Equal(new[] { "10/10" }, _Texts(popup, "LABEL:_CharModel.JoinCurMax"));

			_Click("BUTTON:_CharModel.JoinButton");
			Assert.Equal("2/2", OutGameTests._Label(popup, "LABEL:_CharactersCount").text);
			Assert.Equal(new[] { "Kael", "Lena" }, _Texts(popup, "LABEL:_CharModel.Name"));
			Assert.True(ModelManager.Instance.UserModel.IsOwnedCharacter("hero_002_lena"));
			// Joining spent the memories: the server removed the inventory entry rather than
			// leaving a zero count.
			Assert.Null(_Player["inventory"]["memory_hero_002_lena"]);
		}

		[Fact]
		public void B4_CharacterInfo_TabsAndASkillLevelUpForMoneyAndSp()
		{
			_Click("BUTTON:_Characters");
			_Click("BUTTON:_SelectButton", 1);
			var info = OutGameTests._Open<CharacterInfoPopupController>();
			Assert.Equal("Kael", OutGameTests._Label(info, "LABEL:_CharModel.Name").text);
			// The [FFFFFF] prefix is NGUI color markup around the SP count.
			Assert.Equal("[FFFFFF]10", OutGameTests._Label(info, "LABEL:_SkillPointLabel").text);

			_Click("TOGGLE:_DetailTab");
			Assert.Contains("Attack", _Texts(info, "LABEL:_StatName"));
			_Click("TOGGLE:_SkillTab");
			// The level-up takes 100 money and 1 SP, as the checks below show: 1000 to 900, 10 to
			// 9.
			_Click("BUTTON:_SkillLevelUpButton", 1);
			Assert.Equal(new[] { "Slash, Lv.2", "Guard, Lv.1" }, _Texts(info, "LABEL:_SkillModel.NameAndLevel"));
			Assert.Equal("900", _Money);
			Assert.Equal("[FFFFFF]9", OutGameTests._Label(info, "LABEL:_SkillPointLabel").text);
		}

		[Fact]
		public void B5_GearUpgrade_ForMoneyAndIron_ShowsTheResult()
		{
			_Click("BUTTON:_Characters");
			_Click("BUTTON:_SelectButton", 1);
			_Click("BUTTON:_GearUpgradePopup");
			var gear = OutGameTests._Open<GearUpgradePopupConrtroller>();
			Assert.Equal(new[] { "Bronze Sword", "Iron Sword" }, _Texts(gear, "LABEL:_GearModel.Name"));
			Assert.Equal(new[] { "Attack", "HP" }, _Texts(gear, "LABEL:_StatName"));

			_Click("BUTTON:_UpgradeButton");
			var result = OutGameTests._Open<GearUpgradeResultPopupController>();
			Assert.Equal("Iron Sword", OutGameTests._Label(result, "LABEL:_GearModel.Name").text);
			Assert.Equal("(+25)", OutGameTests._Label(result, "LABEL:_ChangedBattlePoint").text);
			Assert.Equal("900", _Money);
			// The upgrade took 100 money and one iron, its count going from 3 to 2.
			Assert.Equal(2, ProjectD.GameServer.GameServer.Number(_Player["inventory"]["ingredient_iron"], "count", 0));
			_Click("BUTTON:_Ok");
			Assert.Equal(new[] { "Iron Sword" }, _Texts(OutGameTests._Open<CharacterInfoPopupController>(), "LABEL:_GearModel.Name"));
		}

		[Fact]
		public void B6_GuidebookFromTheInventory_TrainsKaelOnClose()
		{
			_Click("BUTTON:_Inventory");
			_Click("BUTTON:_ItemCellButton", 4);
			_Click("BUTTON:_UseItem");
			var guide = OutGameTests._Open<UseGuidebookPopupController>();
			Assert.Equal("3 left", OutGameTests._Label(guide, "LABEL:_RemainGuide").text);
			// Three uses raise the shown level to 2 with no training call yet; the single call is
			// made when the popup closes.
			for (int i = 0; i < 3; i++)
				_Click("BUTTON:_UseGuide", 1);
			Assert.Equal("Lv.2", OutGameTests._Label(guide, "LABEL:_CharModel.LevelString").text);
			Assert.Equal(0, _Calls("character.training"));

			_Click("BUTTON:_Close");
			Assert.Equal(1, _Calls("character.training"));
			Assert.Equal(2, ModelManager.Instance.UserModel.LeaderCharModel.CurLevel);
			Assert.Null(_Player["inventory"]["guide_novice"]);
		}

		/// <summary>The books were spent elsewhere: the refused training opens the alert as the popup closes.</summary>
		[Fact]
		public void B6_ARefusedTrainingIsShownOnClose()
		{
			_Click("BUTTON:_Inventory");
			_Click("BUTTON:_ItemCellButton", 4);
			_Click("BUTTON:_UseItem");
			// The server now holds one book while the client still counts three, so the training
			// sent on close is refused and the level stays 1.
			_Player["inventory"]["guide_novice"]["count"] = 1;
			for (int i = 0; i < 3; i++)
				_Click("BUTTON:_UseGuide", 1);

			_Click("BUTTON:_Close");
			Assert.Equal("Network error", OutGameTests._Label(OutGameTests._Open<AlertPopupController>(), "LABEL:_Title").text);
			Assert.Equal(1, ModelManager.Instance.UserModel.LeaderCharModel.CurLevel);
		}

		[Fact]
		public void B7_IronsDetailListsItsGears_SellsSeveralThenOne_TheCountStaysWithinOneAndTheCountHeld()
		{
			_Click("BUTTON:_Inventory");
			_Click("BUTTON:_ItemCellButton", 2);
			_Click("BUTTON:_DetailView");
			Assert.Equal(new[] { "Iron Sword", "Steel Sword" }, _Texts(OutGameTests._Open<ItemDetailViewPopupController>(), "LABEL:_GearName"));
			_Click("BUTTON:_Close");
			_Click("BUTTON:_ItemCellButton", 3);
			_Click("BUTTON:_ItemSell");
			var multi = OutGameTests._Open<ItemMultiSellPopupController>();
			// Before any change the decrease button's collider is off, so it can't be tapped.
			Assert.False(Engine.FindActiveForInput("BUTTON:_DecreaseCount").GetComponent<BoxCollider2D>().enabled);
			_Click("BUTTON:_SetMaximum");
			Assert.Equal("3 / 3", OutGameTests._Label(multi, "LABEL:_SellCount").text);
			// The maximum of 3 less one sells two shells, 1000 to 1200, so 100 each; the single
			// sale below brings 1300.
			_Click("BUTTON:_DecreaseCount");
			_Click("BUTTON:_SellItem");
			Assert.Equal("1200", _Money);

			_Click("BUTTON:_ItemSell");
			Assert.Equal("Sell Shell?", OutGameTests._Label(OutGameTests._Open<ItemSellPopupController>(), "LABEL:_SellInfo").text);
			_Click("BUTTON:_SellItem");
			Assert.Equal("1300", _Money);
			// With the last shell sold, its cell is gone from the inventory list.
			Assert.Empty(_Texts(OutGameTests._Open<ItemInvenPopupController>(), "LABEL:_ItemModel.Name").FindAll(t => t == "Shell"));
		}

		[Fact]
		public void B8_Store_AutoSellsSouvenirs_BuysAProduct_RenewsForCash()
		{
			// The store tile; the auto-sell popup needs the extra two seconds to open, and selling
			// the souvenirs takes money from 1000 to 1300.
			_Click("BUTTON:_EnableMenuButton", 2);
			Engine.Run(2f);
			OutGameTests._Open<AutoSellPopupController>();
			_Click("BUTTON:_SellButton");
			Assert.True(OutGameTests._Find<AutoSellPopupController>() == null);
			Assert.Equal("1300", _Money);

			_Click("BUTTON:_ProductButton", 2);
			Assert.Equal("Lena's Memory", OutGameTests._Label(OutGameTests._Open<ItemInfoViewController>(), "LABEL:_ItemModel.Name").text);
			_Click("BUTTON:_ItemBuyButton");
			// Lena's Memory costs 20 money, and the product is then marked sold out.
			Assert.Equal("1280", _Money);
			var store = OutGameTests._Open<StorePopupController>();
			Assert.Single(_Texts(store, "LABEL:_ItemModel.SoldOut"));

			_Click("BUTTON:_RefreshButton");
			// The new player has no cash, so renewal is refused; with cash set to 20 it succeeds,
			// clears the sold-out mark and leaves 0 cash.
			Assert.Contains("server: store.renew error " + ApiErrorType.STATUS_NOT_ENOUGH_CASH + " not enough cash", _lobby._Calls());
			_SetPossession("cash", 20);
			_Click("BUTTON:_RefreshButton");
			Assert.Empty(_Texts(store, "LABEL:_ItemModel.SoldOut"));
			Assert.Equal(0, ModelManager.Instance.UserModel.PossessionModel.Cash);
		}

		[Fact]
		public void B9_SearchFromTheQuestMove_SingleThenMulti_WithTheirResultPopups()
		{
			_Click("BUTTON:_Quest");
			_Click("BUTTON:QuestMoveButton", 2);
			OutGameTests._Open<SearchPopupController>();
			_Click("BUTTON:_SearchBuyButton", 1);
			Engine.Run(6f);
			var single = OutGameTests._Open<SearchSingleResultPopupContoller>();
			Assert.StartsWith("Found ", OutGameTests._Label(single, "LABEL:_SearchResultLabel").text);
			Assert.Equal("1000", _Money);
			_Click("BUTTON:_CloseButton");
			// The free single search starts a ten-minute timer; moving the server's free time to
			// now lets the second single search go free as well, so money stays 1000.
			Assert.Equal("00:09:59", OutGameTests._Label(OutGameTests._Open<SearchPopupController>(), "LABEL:_Search.FreeTimer").text);
			_Player["search"]["search_normal_single"]["_free_at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			_Click("BUTTON:_SearchBuyButton", 1);
			Engine.Run(6f);
			Assert.Equal("1000", _Money);
			_Click("BUTTON:_CloseButton");

			_SetPossession("money", 5000);
			// The multi search takes 4500 of the 5000 set and yields ten items.
			_Click("BUTTON:_SearchBuyButton", 2);
			Engine.Run(10f);
			var multi = OutGameTests._Open<SearchMultiResultPopupController>();
			Assert.Equal(10, _Texts(multi, "LABEL:_ItemModel.Name").Count);
			Assert.Equal("500", _Money);
		}

		[Fact]
		public void B10_MoneyExchange_OnceThenRapidly_TheLogShowsEach()
		{
			_SetPossession("cash", 400);
			_Click("BUTTON:_Money");
			var exchange = OutGameTests._Open<MoneyExchangePopupController>();
			_Click("BUTTON:_SingleButton");
			// The single exchange gives 1,000 money, 1000 to 2000.
			Assert.Equal(new[] { "1,000" }, _Texts(exchange, "LABEL:_LogGetMoney"));
			Assert.Equal("2000", _Money);

			_Click("BUTTON:_RapidButton");
			var alert = OutGameTests._Open<MoneyExchangeAlertPopupController>();
			// The five rapid exchanges add 10,000 money for 100 cash; the single one cost 10, so
			// cash goes 400 to 290 and six of ten exchanges are used.
			Assert.Equal("Exchange 5 times?", OutGameTests._Label(alert, "LABEL:_RapidExchangeCount").text);
			Assert.Equal("100", OutGameTests._Label(alert, "LABEL:_RequiredPrice").text);
			_Click("BUTTON:_OKButton");
			Assert.Equal(6, _Texts(exchange, "LABEL:_LogGetMoney").Count);
			Assert.Equal("12000", _Money);
			Assert.Equal("6/10", OutGameTests._Label(exchange, "LABEL:_PossessionModel.ExchangeCount").text);
			Assert.Equal(290, ModelManager.Instance.UserModel.PossessionModel.Cash);
		}

		[Fact]
		public void B20_QuestsByTab_MoveOpensTheContent()
		{
			_Click("BUTTON:_Quest");
			var quests = OutGameTests._Open<OutGameQuestPopupController>();
			Assert.Equal(new[] { "Clear 3 campaign battles", "Search 3 times" }, _Texts(quests, "LABEL:_QuestModel.TypeText"));
			_Click("BUTTON:_ContinueQuestTab");
			Assert.Equal(new[] { "Reach adventurer level 5" }, _Texts(quests, "LABEL:_QuestModel.TypeText"));
			// The continue tab's quest has no move button to tap.
			Assert.Null(Engine.FindActiveForInput("BUTTON:QuestMoveButton"));
			_Click("BUTTON:_DailyQuestTab");
			_Click("BUTTON:QuestMoveButton", 2);
			Assert.True(OutGameTests._Open<SearchPopupController>().gameObject.activeInHierarchy);
			_Click("BUTTON:_SearchBuyButton", 1);
			Engine.Run(6f);
			// Only the search quest advanced; the campaign quest stays at 0.
			Assert.Equal(new[] { "0 / 3", "1 / 3" }, _Texts(quests, "LABEL:_QuestModel.ProgressText"));
		}

		[Fact]
		public void SkillLevelUp_IsCheckedBeforeTheCall_ForMoneySpAndTheCharactersLevel()
		{
			_SetPossession("money", 50);
			_Click("BUTTON:_Characters");
			_Click("BUTTON:_SelectButton", 1);
			_Click("BUTTON:_SkillLevelUpButton", 1);
			// With 50 money the client refuses before any call; with 0 SP likewise, showing the
			// overlay text; only with both does the call go out.
			Assert.Equal(0, _Calls("character.skillup"));

			_SetPossession("money", 1000);
			_SetPossession("sp", 0);
			_Click("BUTTON:_SkillLevelUpButton", 1);
			Assert.Equal(0, _Calls("character.skillup"));
			Assert.Equal("Not enough skill points.", OutGameTests._Label(OutGameTests._Open<CharacterInfoPopupController>(), "LABEL:_OverayText").text);

			_SetPossession("sp", 5);
			_Click("BUTTON:_SkillLevelUpButton", 1);
			Assert.Equal(1, _Calls("character.skillup"));
			Assert.False(ProjectD.Host.Program.NthActive("BUTTON:_SkillLevelUpButton", 1).GetComponent<BoxCollider2D>().enabled, "level 2 is Kael's cap at level 1");
		}

		[Fact]
		public void RankAndStarUp_TheServerRefusesTooLittleMoney_TheResultPopupsShowTheChange()
		{
			_Click("BUTTON:_Characters");
			_Click("BUTTON:_SelectButton", 1);
			_Click("BUTTON:_RankUpButton");
			// The client refuses rank-up until the gear is upgraded; the upgrade takes 100 money,
			// and the 900 left is too little for the server.
			Assert.Equal("Upgrade every gear first.", OutGameTests._Label(OutGameTests._Open<CharacterInfoPopupController>(), "LABEL:_OverayText").text);
			_Click("BUTTON:_GearUpgradePopup");
			_Click("BUTTON:_UpgradeButton");
			_Click("BUTTON:_Ok");
			_Click("BUTTON:_CloseButton");

			_Click("BUTTON:_RankUpButton");
			Assert.Contains("server: character.rankup error " + ApiErrorType.STATUS_NOT_ENOUGH_MONEY + " not enough money", _lobby._Calls());
			_SetPossession("money", 1000);
			_Click("BUTTON:_RankUpButton");
			Assert.Equal(2, _Texts(OutGameTests._Open<CharRankUpResultPopupController>(), "LABEL:_CharModel.RankString").Count);
			Assert.Equal(2, ModelManager.Instance.UserModel.LeaderCharModel.CurRank);
			_Click("BUTTON:_Ok");

			// Kael's memories are put on the server and user.load brings them to the client;
			// star-up then fails at 900 without spending them and succeeds at 1000, leaving 0.
			_Player["inventory"]["memory_hero_001_kael"] = new JsonObject { ["count"] = 10, ["type"] = "MEMORY" };
			BehaviourSingleton<ApiManager>.Instance.CallApi("user.load", null, null, null);
			_SetPossession("money", 900);
			_Click("BUTTON:_StarUpButton");
			Assert.Contains("server: character.starup error " + ApiErrorType.STATUS_NOT_ENOUGH_MONEY + " not enough money", _lobby._Calls());
			Assert.Equal(10, ProjectD.GameServer.GameServer.Number(_Player["inventory"]["memory_hero_001_kael"], "count", 0));
			_SetPossession("money", 1000);
			_Click("BUTTON:_StarUpButton");
			var star = OutGameTests._Open<CharStarUpResultPopupController>();
			Assert.Equal(new[] { "1", "2" }, _Texts(star, "LABEL:_CharModel.StarString"));
			Assert.Equal("0", _Money);
		}

		[Fact]
		public void AssaultPopup_RebuildsOnTheAssaultKeysTheUserModelReads()
		{
			WindowManager windows = OutGameTests._Open<OutGameHUDController>().WindowManager;
			// Opened by content type through the HUD's window manager rather than a tile.
			windows.OpenWindowByContentType(ContentsType.ColonyAssault);
			Engine.Run(1f);
			UILabel title = OutGameTests._Label(OutGameTests._Open<AssaultPopupController>(), "LABEL:_AssaultTitle");
			Assert.Equal("Colony assault", title.text);

			title.text = string.Empty;
			// With the title blanked, a reload that changes the colony_assaults key has to rebuild
			// the popup, which fills the title again.
			_Player["colony_assaults"] = new JsonObject();
			BehaviourSingleton<ApiManager>.Instance.CallApi("user.load", null, null, null);
			Engine.RunUntilIdle();
			Assert.Equal("Colony assault", title.text);
		}
	}
}
