/*
 * Keeps the client's copy of the user's session state: adventurer, possession, owned characters,
 * items, stores, rewards, campaigns, search, quests, assaults, the parallel expedition and saved
 * parties. TryPrepare hands one change handler per group of session keys to ApiManager, and each
 * handler turns the changed values into models through ObjectMapperHelper and replaces the stored
 * model or dictionary. Adventurer and possession updates keep the prior model beside the new one,
 * so the increment methods can report deltas such as experience gained or money spent. Party
 * models exist only after TryPrepare has run, and later character and expedition updates prune
 * their member lists. Encounter reward lists are read-once: reading either list clears both.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telreto.ProjectD.Content.Models
{
	[Mappable]
	public class UserModel : Document
	{
		/// <summary>
		/// One PartyModel per PartyType, filled only by TryPrepare; until then TryGetPartyModelAt
		/// returns false and the party pruning in the character and expedition handlers does
		/// nothing.
		/// </summary>
		private Dictionary<PartyType, PartyModel> _partyTypeModelDict = new Dictionary<PartyType, PartyModel>();

		#region Adventurer

		/// <summary>
		/// Snapshot from before the latest adventurer update; still null after the first update,
		/// because that update copies the then-null current model into it.
		/// </summary>
		private AdventurerModel _befAdventurerModel  = null;
		private AdventurerModel _curAdventurerModel = null;

		public AdventurerModel AdventurerModel
		{
			get { return _curAdventurerModel; }
		}

		/// <summary>
		/// Falls back to the current model when no earlier snapshot exists, so before a second
		/// update callers get the same model from both properties.
		/// </summary>
		public AdventurerModel BefAdventurerModel
		{
			get
			{
				if (_befAdventurerModel == null)
				{
					return _curAdventurerModel;
				}

				return _befAdventurerModel;
			}
		}

		#endregion

		#region Possession

		/// <summary>
		/// Same before/current pairing as the adventurer fields, filled by _SetPossessionData and
		/// read by the change methods below.
		/// </summary>
		private PossessionModel _befPossessionModel = null;
		private PossessionModel _curPossessionModel = null;

		public PossessionModel PossessionModel
		{
			get { return _curPossessionModel; }
		}
		#endregion

		#region Character
		/// <summary>
		/// Keyed by character ID and replaced wholesale by _SetCharInvenData; membership here is
		/// what counts as an owned character.
		/// </summary>
		private Dictionary<string, OutGameCharModel> _outGameCharModels = new Dictionary<string, OutGameCharModel>();
		
		/// <summary>
		/// Lookup order is the configured dummy leader ID, then the fixed default ID, then the
		/// first listed model; with no characters at all, the final index access throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public OutGameCharModel LeaderCharModel
		{
			get
			{
				var dummyCharID = UserConfig.GetString(UserSetting.DUMMY_LEADER_ID);

				if(_outGameCharModels.ContainsKey(dummyCharID))
					return _outGameCharModels[dummyCharID];

				const string defaultLeaderId = "hero_001_kael";

				if(_outGameCharModels.ContainsKey(defaultLeaderId))
				{
					return _outGameCharModels[defaultLeaderId];
				}

				return OutGameCharModels[0];
			}
		}
		/// <summary>
		/// Builds a new list on every call, in the dictionary's enumeration order, which is not
		/// sorted by key.
		/// </summary>
		public List<OutGameCharModel> OutGameCharModels
		{
			get
			{
				return _outGameCharModels.Values.ToList();
			}
		}
		#endregion
		#region Ingredient
		/// <summary>
		/// Ingredient, memory and etc item dictionaries are cleared and refilled together whenever
		/// "inventory" changes, split by each item's received type.
		/// </summary>
		private Dictionary<string, IngredientItemModel> _ingredientItemModels = new Dictionary<string, IngredientItemModel>();
		public List<IngredientItemModel> IngredientItemModels
		{
			get
			{
				return _ingredientItemModels.Values.ToList();
			}
		}
		#endregion
		#region Memory
		private Dictionary<string, MemoryItemModel> _memoryItemModels = new Dictionary<string, MemoryItemModel>();
		public List<MemoryItemModel> MemoryItemModels
		{
			get
			{
				return _memoryItemModels.Values.ToList();
			}
		}
		#endregion
		#region Etc
		private Dictionary<string, EtcItemModel> _etcItemModels = new Dictionary<string, EtcItemModel>();
		public List<EtcItemModel> EtcItemModels
		{
			get
			{
				return _etcItemModels.Values.ToList();
			}
		}
		#endregion
		#region Shop

		/// <summary>
		/// Replaced by _SetStoreData, which drops entries whose model is null, so any stored value
		/// is non-null.
		/// </summary>
		private Dictionary<StoreType, StoreModel> _storeIDModelDict = new Dictionary<Content.Types.StoreType, StoreModel>();

		#endregion

		#region RewardItem

		/// <summary>
		/// Replaced by _SetRewardData; a null rewards value leaves the previous contents in place.
		/// </summary>
		private Dictionary<string, ItemModel> _rewardItemIDModelDict = new Dictionary<string, ItemModel>();
		public List<ItemModel> RewardItemModels
		{
			get { return _rewardItemIDModelDict.Values.ToList(); }
		}

		/// <summary>
		/// Parsed from the string form of the session value; stays 0 when that text is not an
		/// integer.
		/// </summary>
		private int _luckyBonusMoney;

		public int LuckyBonusMoney
		{
			get { return _luckyBonusMoney; }
		}

		// 팝업에서 보상 표시를 재활용하기 위해 임시 보상을 셋팅하기 위해서 만들어진 함수.
		public void SetTempRewardData(object rewardObject)
		{
			// Writes the same dictionary the "rewards" handler writes, so these temporary rewards
			// stay visible until the next rewards change or the next call; null leaves the current
			// rewards untouched.
			_SetRewardData(rewardObject);
		}

		/// <summary>
		/// Filled by OnChangeEncounterReward and emptied on the first read of either encounter
		/// reward property.
		/// </summary>
		private Dictionary<string, ItemModel> _positeveItemIDModelDict = new Dictionary<string, ItemModel>();

		/// <summary>
		/// Copies the positive rewards, then clears both reward dictionaries, so reading this first
		/// makes NegativeItemModels return an empty list until the next encounter reward update.
		/// </summary>
		public List<ItemModel> PositiveItemModels
		{
			get
			{
				List<ItemModel> positiveItems = new List<ItemModel>();

				foreach (var itemModel in _positeveItemIDModelDict.Values.ToList())
				{
					positiveItems.Add(itemModel);
				}

				// Both sides are cleared so one encounter's results are not shown again together
				// with a later encounter.
				_positeveItemIDModelDict.Clear();
				_negativeItemIDModelDict.Clear();

				return positiveItems;
			}
		}

		private Dictionary<string, ItemModel> _negativeItemIDModelDict = new Dictionary<string, ItemModel>();

		/// <summary>
		/// Mirror of PositiveItemModels: reading this first empties the positive list as well.
		/// </summary>
		public List<ItemModel> NegativeItemModels
		{
			get
			{
				List<ItemModel> negativeItems = new List<ItemModel>();

				foreach (var itemModel in _negativeItemIDModelDict.Values.ToList())
				{
					negativeItems.Add(itemModel);
				}

				_negativeItemIDModelDict.Clear();
				_positeveItemIDModelDict.Clear();

				return negativeItems;
			}
		}

		#endregion

		#region Campaign

		private CampaignModel _normalCampaignModel = null;

		public CampaignModel NormalCampaignModel
		{
			get { return _normalCampaignModel; }
		}

		/// <summary>
		/// Reads the current adventurer model, which is null before the first adventurer update, so
		/// reading this then throws NullReferenceException.
		/// </summary>
		public bool HardModeUnlocked
		{
			get { return AdventurerModel.HardModeUnlocked; }
		}

		private CampaignModel _hardCampaignModel = null;

		public CampaignModel HardCampaignModel
		{
			get { return _hardCampaignModel; }
		}

		#endregion
		#region Search
		private Dictionary<string, SearchModel> _searchIDModelDict = new Dictionary<string, SearchModel>();
		/// <summary>
		/// Returns the live dictionary; a "search" change swaps in a new instance rather than
		/// editing this one, so a held reference goes stale.
		/// </summary>
		public Dictionary<string, SearchModel> SearchIDModelDict
		{
			get { return _searchIDModelDict; }
		}
		#endregion

		#region Quest

		private Dictionary<string, QuestModel> _questIDModelDict = new Dictionary<string, QuestModel>();
		/// <summary>
		/// Same as SearchIDModelDict: the "quests" handler replaces the instance instead of
		/// updating it.
		/// </summary>
		public Dictionary<string, QuestModel> QuestIDModelDict
		{
			get { return _questIDModelDict; }
		}

		#endregion

		#region Protect Assault

		/// <summary>
		/// Separate dictionaries for RUINS and COLONY assaults, each keyed by AssaultType and each
		/// replaced on its own session key.
		/// </summary>
		private Dictionary<AssaultType, AssaultModel> _ruinsAssaultModels = new Dictionary<AssaultType, AssaultModel>();
		private Dictionary<AssaultType, AssaultModel> _colonyAssaultModels = new Dictionary<AssaultType, AssaultModel>();

		#endregion

		#region parallel Expedition

		private ParallelExpeditionModel _parallelExpeditionModel = null;

		public ParallelExpeditionModel ParallelExpeditionModel
		{
			get { return _parallelExpeditionModel; }
		}

		#endregion

		/// <summary>
		/// Any battle type other than RUINS, NORMAL and HARD included, gets the colony dictionary.
		/// </summary>
		public void GetAssaultDict(BattleType battleType, out Dictionary<AssaultType, AssaultModel> outExpeditionDict)
		{
			if(battleType == BattleType.RUINS)
			{
				outExpeditionDict = _ruinsAssaultModels;
			}
			else
			{
				outExpeditionDict = _colonyAssaultModels;
			}
		}

		/// <summary>
		/// Dictionary indexing throws KeyNotFoundException when that assault type is absent for the
		/// chosen battle type.
		/// </summary>
		public void GetAssaultModel(BattleType battleType, AssaultType assaultType, out AssaultModel outAssaultModel)
		{
			if (battleType == BattleType.RUINS)
			{
				outAssaultModel = _ruinsAssaultModels[assaultType];
			}
			else
			{
				outAssaultModel = _colonyAssaultModels[assaultType];
			}
		}

		// 넘어치기 때문에 배틀타입을 모를 때 사용.
		public void GetAssaultModel(AssaultType assaultType, out AssaultModel outAssaultModel)
		{
			// Ruins are checked first, so a type present in both dictionaries resolves to the
			// ruins model; a type absent from both throws at the colony lookup.
			if (_ruinsAssaultModels.ContainsKey(assaultType))
			{
				outAssaultModel = _ruinsAssaultModels[assaultType];
			}
			else
			{
				outAssaultModel = _colonyAssaultModels[assaultType];
			}
		}
		

		/// <summary>
		/// Lists characters from the character table that the user does not own, keeping only those
		/// the table can build a model for, that prepare, and that have a MemoryID.
		/// </summary>
		private List<OutGameCharModel> _MakeUnCollectedCharModels()
		{
			List<OutGameCharModel> unCollectedOutGameCharModels = new List<OutGameCharModel>();

			CharacterTable charTable = BehaviourSingleton<TableManager>.Instance.CharacterTable;
			List<string> allCharIDs = charTable.GetAllCharIds();

			// Matches owned models by CharID rather than by dictionary key; _SetCharInvenData sets
			// CharID from the key, so the two agree.
			allCharIDs.RemoveAll(id =>
			{
				OutGameCharModel findedModel = OutGameCharModels.Find(model => model.CharID == id);

				return findedModel != null;
			});

			foreach (var charID in allCharIDs)
			{
				OutGameCharModel findedModel = null;

				if (!charTable.TryGetUnColleagueCharModel(charID, out findedModel))
					continue;

				if (!findedModel.TryPrepare())
					continue;

				// Characters with no MemoryID never enter the list, so they can never raise the
				// join indicator.
				if (string.IsNullOrEmpty(findedModel.MemoryID))
					continue;

				unCollectedOutGameCharModels.Add(findedModel);
			}

			return unCollectedOutGameCharModels;
		}

		// 아이콘 옆 빨간점 끄고 켤 때 사용.
		public bool CheckCharIndicator()
		{
			// 보유 중인 캐릭터 중 하나라도 가능하다면
			foreach (var keyValue in _outGameCharModels)
			{
				// Owned characters are checked first and return at the first hit, so the table
				// scan below runs only when none of them needs the indicator.
				if (keyValue.Value.CheckOnIndicator())
				{
					return true;
				}
			}

			// Uncollected characters count only if they are joinable now.
			List<OutGameCharModel> unCollectedOutGameCharModels = _MakeUnCollectedCharModels();

			foreach (var model in unCollectedOutGameCharModels)
			{
				if(model.CheckDoJoinable())
				{
					return true;
				}
			}

			return false;
		}

		// UI클래스에서 리스트 옆 빨간점 끄고 켤 때 사용.
		public bool CheckJoinAbleCharacter()
		{
			// Same filtering as _MakeUnCollectedCharModels, but unlike CheckCharIndicator owned
			// characters are not consulted here.
			List<OutGameCharModel> unCollectedOutGameCharModels = new List<OutGameCharModel>();

			CharacterTable charTable = BehaviourSingleton<TableManager>.Instance.CharacterTable;
			List<string> allCharIDs = charTable.GetAllCharIds();

			allCharIDs.RemoveAll(id =>
			{
				OutGameCharModel findedModel = OutGameCharModels.Find(model => model.CharID == id);

				return findedModel != null;
			});

			foreach (var charID in allCharIDs)
			{
				OutGameCharModel findedModel = null;

				if (!charTable.TryGetUnColleagueCharModel(charID, out findedModel))
					continue;

				if (!findedModel.TryPrepare())
					continue;

				if (string.IsNullOrEmpty(findedModel.MemoryID))
					continue;

				unCollectedOutGameCharModels.Add(findedModel);
			}

			// 징표화 가능한 캐릭터가 하나도 없다면 끈다.
			List<OutGameCharModel> completedQuestModels = unCollectedOutGameCharModels.FindAll(model => model.CheckDoJoinable());

			// True when at least one uncollected character passes CheckDoJoinable.
			if (completedQuestModels.Count != 0)
			{
				return true;
			}

			return false;
		}

		// 아이콘 옆 빨간점 끄고 켤 때 사용.
		public bool CheckCompletedQuest()
		{
			// True when at least one quest in the current quest dictionary has IsCompleted set; an
			// empty dictionary gives false.
			List<QuestModel> questModels = _questIDModelDict.Values.ToList();

			// 퀘스트 모델 중 완료된 것이 하나라도 있다면 점을 찍는다.
			List<QuestModel> completedQuestModels = questModels.FindAll(quest => quest.IsCompleted == true);

			if (completedQuestModels.Count != 0)
			{
				return true;
			}

			return false;
		}

		#region Store
		/// <summary>
		/// A true result always carries a non-null model, because _SetStoreData removes null
		/// entries.
		/// </summary>
		public bool TryGetStoreModel(StoreType storeType, out StoreModel outStoreModel)
		{
			if (_storeIDModelDict.ContainsKey(storeType) == false)
			{
				outStoreModel = null;
				return false;
			}

			outStoreModel = _storeIDModelDict[storeType];
			return true;
		}
		#endregion
		/// <summary>
		/// Only NORMAL and HARD have campaign models; any other type, or either type before its
		/// session key has arrived, gives null.
		/// </summary>
		public CampaignModel GetCampaignModel(BattleType type)
		{
			if (type == BattleType.NORMAL)
			{
				return _normalCampaignModel;
			}
			else if (type == BattleType.HARD)
			{
				return _hardCampaignModel;
			}

			return null;
		}

		#region Increment
		/// <summary>
		/// Same level: plain difference. After a level-up: experience left to the old level's
		/// MaxExp plus experience in the new level, e.g. level 3 at 80/100 to level 4 at 30 gives
		/// 20 + 30 = 50. Without both snapshots the result is 0.
		/// </summary>
		public int GetAdventurerExpIncrement()
		{
			if (_befAdventurerModel == null)
			{
				return 0;
			}

			if (_curAdventurerModel == null)
			{
				return 0;
			}

			if (_befAdventurerModel.Level == _curAdventurerModel.Level)
			{
				return _curAdventurerModel.Exp - _befAdventurerModel.Exp;
			}
			else
			{
				return _curAdventurerModel.Exp + (_befAdventurerModel.MaxExp - _befAdventurerModel.Exp);
			}
		}

		/// <summary>
		/// False until two adventurer updates have been seen, since the earlier snapshot is null
		/// before then.
		/// </summary>
		public bool IsAdventurerLevelChanged
		{
			get
			{
				if (_befAdventurerModel == null)
				{
					return false;
				}

				if (_curAdventurerModel == null)
				{
					return false;
				}

				return _befAdventurerModel.Level != _curAdventurerModel.Level;
			}
		}

		/// <summary>
		/// Only a rise in level counts; the list comes from the current adventurer model and must
		/// be non-empty for a true result, otherwise unlockedList stays null.
		/// </summary>
		public bool TryGetUnlockedContents(out string[] unlockedList)
		{
			unlockedList = null;

			if (_befAdventurerModel == null)
			{
				return false;
			}

			if (_befAdventurerModel.Level < _curAdventurerModel.Level)
			{
				var unlockDatas = _curAdventurerModel.UnlockContents;

				if (unlockDatas != null && unlockDatas.Length > 0)
				{
					unlockedList = unlockDatas;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Signed difference of the two snapshots, e.g. 500 before and 350 now gives -150; 0 when
		/// either snapshot is missing.
		/// </summary>
		public int GetMoneyChange()
		{
			if (_befPossessionModel == null)
			{
				return 0;
			}

			if (_curPossessionModel == null)
			{
				return 0;
			}

			return _curPossessionModel.Money - _befPossessionModel.Money;
		}

		/// <summary>
		/// Same signed difference as GetMoneyChange, taken over Cash.
		/// </summary>
		public int GetCashChange()
		{
			if (_befPossessionModel == null)
			{
				return 0;
			}

			if (_curPossessionModel == null)
			{
				return 0;
			}

			return _curPossessionModel.Cash - _befPossessionModel.Cash;
		}

		/// <summary>
		/// Same signed difference as GetMoneyChange, taken over Ap.
		/// </summary>
		public int GetApChange()
		{
			if (_befPossessionModel == null)
			{
				return 0;
			}

			if (_curPossessionModel == null)
			{
				return 0;
			}

			return _curPossessionModel.Ap - _befPossessionModel.Ap;
		}
		#endregion

		#region setup Methods
		private void _SetAdventurerData(object adventurerData)
		{
			// The current model moves into the snapshot before the new one is read, so the pair
			// always holds the last two updates.
			_befAdventurerModel = _curAdventurerModel;
			_curAdventurerModel = ObjectMapperHelper.Unmarshall<AdventurerModel>(adventurerData);
			_curAdventurerModel.DummyRefreshLeaderIDAndNickName();
		}

		private void _SetPossessionData(object possessionData)
		{
			_befPossessionModel = _curPossessionModel;
			_curPossessionModel = ObjectMapperHelper.Unmarshall<PossessionModel>(possessionData);
			// The new possession model receives the previous one, which is null on the first
			// update.
			_curPossessionModel.CachingPrevPossession(_befPossessionModel);
		}

		private void _SetCharInvenData(object charInvenData)
		{
			// Replaces the whole dictionary, so characters missing from the update are no longer
			// owned.
			_outGameCharModels = ObjectMapperHelper.Unmarshall<Dictionary<string, OutGameCharModel>>(charInvenData);

			foreach (var keyValue in _outGameCharModels)
			{
				var outGameCharModel = keyValue.Value;
				// Sets each model's CharID from its key, which the CharID matching in
				// _MakeUnCollectedCharModels relies on.
				outGameCharModel.BindCharID(keyValue.Key);

				if (!outGameCharModel.TryPrepare())
				{
					continue;
				}
			}
			
			// Party slots whose character is no longer owned are removed; before TryPrepare there
			// are no parties to prune.
			foreach (var partyModel in _partyTypeModelDict.Values)
				partyModel.PartyMemberCharIDs.RemoveAll(id => _outGameCharModels.ContainsKey(id) == false);
		}

		#endregion

		#region UserData Onchange Event Hander
		/// <summary>
		/// All handlers take the previous and changed dictionaries but read only the changed one.
		/// </summary>
		private void _OnChangeAdventurerData(Dictionary<string, object> previous, Dictionary<string, object> changed)
		{
			if (changed.ContainsKey("adventurer"))
			{
				_SetAdventurerData(changed["adventurer"]);
			}
		}

		private void _OnChangeInvenData(Dictionary<string, object> previous, Dictionary<string, object> changed)
		{
			// Trace: only "characters" gives Character, only "inventory" gives Item, both give
			// Both, and neither leaves Both while the event is still raised.
			InvenType invenType = InvenType.Both;

			if (changed.ContainsKey("characters"))
			{
				_SetCharInvenData(changed["characters"]);
				invenType = InvenType.Character;
			}

			if (changed.ContainsKey("inventory"))
			{
				if(invenType == InvenType.Both)
					invenType = InvenType.Item;
				else
					invenType = InvenType.Both;

				// Read first as plain ItemModels, then each entry is marshalled again and read as
				// the subtype its ReceivedItemType selects.
				Dictionary<string, ItemModel> itemModelsByID = ObjectMapperHelper.Unmarshall<Dictionary<string, ItemModel>>(changed["inventory"]);

				// All three are cleared before refilling so items missing from the update
				// disappear from lookups.
				_ingredientItemModels.Clear();
				_memoryItemModels.Clear();
				_etcItemModels.Clear();

				foreach (var keyValue in itemModelsByID)
				{
					// Items with a count of zero or less are left out, so TryGetItemModel and
					// HasItemModel treat them as not owned.
					if (keyValue.Value.Count <= 0)
						continue;

					var marshalledData = ObjectMapperHelper.Marshall(keyValue.Value);

					// Only MEMORY, INGREDIENT, GUIDE and SOUVENIR items are stored; any other
					// received type is dropped.
					switch (keyValue.Value.ReceivedItemType)
					{
						case ItemType.MEMORY:
							var memoryModel = ObjectMapperHelper.Unmarshall<MemoryItemModel>(marshalledData);
							memoryModel.BindProtoByID(keyValue.Key);
							_memoryItemModels.Add(keyValue.Key, memoryModel);
							break;
						case ItemType.INGREDIENT:
							var ingredientItemModel = ObjectMapperHelper.Unmarshall<IngredientItemModel>(marshalledData);
							ingredientItemModel.BindProtoByID(keyValue.Key);
							_ingredientItemModels.Add(keyValue.Key, ingredientItemModel);
							break;
						case ItemType.GUIDE:
						case ItemType.SOUVENIR:
							var etcItemModel = ObjectMapperHelper.Unmarshall<EtcItemModel>(marshalledData);
							etcItemModel.BindProtoByID(keyValue.Key);
							_etcItemModels.Add(keyValue.Key, etcItemModel);
							break;
					}
				}
			}
			// Raised on every inventory-related change with the kind worked out above.
			WindowEventManager.RaiseEvent(new UserInventoryWindowEvent(invenType));
		}

		private void _OnChangePossetion(Dictionary<string, object> previous, Dictionary<string, object> changed)
		{
			if (changed.ContainsKey("possession")) 
			{
				_SetPossessionData(changed["possession"]);
			}
		}

		private void _OnChangeCampaignData(Dictionary<string, object> previous, Dictionary<string, object> changed)
		{
			// Each campaign is replaced only when its own key is present, so one can change
			// without the other.
			if (changed.ContainsKey("normal_campaign"))
			{
				_normalCampaignModel = ObjectMapperHelper.Unmarshall<CampaignModel>(changed["normal_campaign"]);
			}

			if (changed.ContainsKey("hard_campaign"))
			{
				_hardCampaignModel = ObjectMapperHelper.Unmarshall<CampaignModel>(changed["hard_campaign"]);
			}
		}

		private void _OnChangeStoreData(Dictionary<string, object> previous, Dictionary<string, object> changed)
		{
			if (!changed.ContainsKey("store"))
				return;

			_SetStoreData(changed["store"]);
		}

		private void _SetStoreData(object storeData)
		{
			// Replaces the whole store dictionary on every store change.
			_storeIDModelDict = ObjectMapperHelper.Unmarshall<Dictionary<StoreType, StoreModel>>(storeData);

			// The null entries are copied out first, because removing from a dictionary while
			// enumerating it throws InvalidOperationException.
			var removeTargets = _storeIDModelDict.Where(p => p.Value == null).ToArray();

			foreach (var target in removeTargets)
				_storeIDModelDict.Remove(target.Key);

			// A failed store TryPrepare is ignored here, whereas TryPrepare below returns false on
			// the same failure.
			foreach (var keyValue in _storeIDModelDict)
				if (keyValue.Value.TryPrepare(keyValue.Key) == false)
					continue;
		}

		private void _OnChangeRewardItems(Dictionary<string, object> previous, Dictionary<string, object> changed)
		{
			if (!changed.ContainsKey("rewards"))
				return;

			_SetRewardData(changed["rewards"]);
		}

		private void _OnChangeLuckyBonusMoney(Dictionary<string, object> previous, Dictionary<string, object> changed)
		{
			if (!changed.ContainsKey("lucky_bonus_money"))
				return;
			
			// Reset before parsing so a missing or bad value reads as 0, e.g. "250" gives 250 and
			// "abc" gives 0.
			_luckyBonusMoney = 0;

			var luckyBonusMoney = changed["lucky_bonus_money"];
			
			int.TryParse(luckyBonusMoney.ToString(), out _luckyBonusMoney);
		}

		private void _OnChangeSearch(Dictionary<string, object> previous, Dictionary<string, object> changed)
		{
			// 항상 바뀌므로 검색이 있다면 다시 구해낸다.
			if (changed.ContainsKey("search"))
			{
				// Replaced wholesale each time the key is present.
				_searchIDModelDict = ObjectMapperHelper.Unmarshall<Dictionary<string, SearchModel>>(changed["search"]);
			}
		}

		private void OnChangeEncounterReward(Dictionary<string, object> previous, Dictionary<string, object> changed)
		{
			// Positive and negative reward sets are replaced independently, each item bound to its
			// key.
			if (changed.ContainsKey("encounter_positive_rewards"))
			{
				_positeveItemIDModelDict = ObjectMapperHelper.Unmarshall<Dictionary<string, ItemModel>>(changed["encounter_positive_rewards"]);

				foreach (var keyValue in _positeveItemIDModelDict)
				{
					keyValue.Value.BindProtoByID(keyValue.Key);
				}
			}

			if (changed.ContainsKey("encounter_negative_rewards"))
			{
				_negativeItemIDModelDict = ObjectMapperHelper.Unmarshall<Dictionary<string, ItemModel>>(changed["encounter_negative_rewards"]);

				foreach (var keyValue in _negativeItemIDModelDict)
				{
					keyValue.Value.BindProtoByID(keyValue.Key);
				}
			}
		}

		private void _SetRewardData(object rewardsData)
		{
			// A null value returns early, keeping the previous rewards.
			if (rewardsData == null)
			{
				return;
			}

			_rewardItemIDModelDict = ObjectMapperHelper.Unmarshall<Dictionary<string, ItemModel>>(rewardsData);

			foreach (var keyValue in _rewardItemIDModelDict)
			{
				keyValue.Value.BindProtoByID(keyValue.Key);
			}
		}

		private void _OnChangeQuest(Dictionary<string, object> previous, Dictionary<string, object> changed)
		{
			if (changed.ContainsKey("quests"))
			{
				// Each quest is bound to its key and prepared; a failed prepare is not acted on.
				_questIDModelDict = ObjectMapperHelper.Unmarshall<Dictionary<string, QuestModel>>(changed["quests"]);

				foreach (var keyValue in _questIDModelDict)
				{
					keyValue.Value.BindQuestProto(keyValue.Key);
					keyValue.Value.TryPrepare();
				}
			}

		}

		private void _OnChangeAssaults(Dictionary<string, object> previous, Dictionary<string, object> changed)
		{
			if (changed.ContainsKey("ruins_assaults"))
			{
				// Each assault model is prepared with its battle type and its key; the two
				// dictionaries update independently.
				_ruinsAssaultModels = ObjectMapperHelper.Unmarshall<Dictionary<AssaultType, AssaultModel>>(changed["ruins_assaults"]);

				foreach (var keyValue in _ruinsAssaultModels)
				{
					keyValue.Value.TryPrepare(BattleType.RUINS, keyValue.Key);
				}
			}

			if (changed.ContainsKey("colony_assaults"))
			{
				_colonyAssaultModels = ObjectMapperHelper.Unmarshall<Dictionary<AssaultType, AssaultModel>>(changed["colony_assaults"]);

				foreach (var keyValue in _colonyAssaultModels)
				{
					keyValue.Value.TryPrepare(BattleType.COLONY, keyValue.Key);
				}
			}
		}

		private void _OnChangeParallelExpedition(Dictionary<string, object> previous, Dictionary<string, object> changed)
		{
			if (!changed.ContainsKey("parallel_expedition"))
				return;

			// Replaced and prepared before the party is pruned, so pruning uses the new character
			// state.
			_parallelExpeditionModel = ObjectMapperHelper.Unmarshall<ParallelExpeditionModel>(changed["parallel_expedition"]);
			_parallelExpeditionModel.TryPrepare();

			PartyModel partyModel;

			// Without a Parallel_Expedition party, which exists only after TryPrepare, no members
			// are released.
			if (TryGetPartyModelAt(PartyType.Parallel_Expedition, out partyModel) == false)
				return;

			// 파티원을 제거한다.
			var charModels = _parallelExpeditionModel.ParallelExpeditionCharDict;

			foreach (var keyValue in charModels)
			{
				var charId = keyValue.Key;
				// Only RemainHp strictly above 0 counts as alive, so a character at exactly 0 is
				// released from the party.
				var isLive = keyValue.Value.RemainHp > 0f;

				if (!isLive)
					partyModel.TryReleseMember(charId);
			}
		}
		#endregion

		public bool TryPrepare()
		{
			// Each handler is paired with the session keys it reads from its changed dictionary.
			ApiManager.RegisterToSession(_OnChangeInvenData, new[] { "characters", "inventory" });
			ApiManager.RegisterToSession(_OnChangeAdventurerData, new[] { "adventurer" });
			ApiManager.RegisterToSession(_OnChangePossetion, new[] { "possession" });
			ApiManager.RegisterToSession(_OnChangeCampaignData, new[] { "normal_campaign", "hard_campaign" });
			ApiManager.RegisterToSession(_OnChangeStoreData, new[] { "store" });
			ApiManager.RegisterToSession(_OnChangeRewardItems, new[] { "rewards" });
			ApiManager.RegisterToSession(_OnChangeLuckyBonusMoney, new[] { "lucky_bonus_money" });
			ApiManager.RegisterToSession(OnChangeEncounterReward, new[] { "encounter_negative_rewards", "encounter_positive_rewards" });
			ApiManager.RegisterToSession(_OnChangeSearch, new[] { "search" });
			ApiManager.RegisterToSession(_OnChangeQuest, new[] { "quests" });
			ApiManager.RegisterToSession(_OnChangeAssaults, new[] { "ruins_assaults", "colony_assaults" });
			ApiManager.RegisterToSession(_OnChangeParallelExpedition, new[] { "parallel_expedition" });

			// These loops work on whatever the dictionaries hold at this point and return false on
			// the first model that fails to bind or prepare.
			foreach (var keyValue in _outGameCharModels)
			{
				var outGameCharModel = keyValue.Value;
				outGameCharModel.BindCharID(keyValue.Key);

				if (!outGameCharModel.TryPrepare())
				{
					return false;
				}
			}

			foreach (var keyValue in _ingredientItemModels)
			{
				var ingredientItemModel = keyValue.Value;

				if (!ingredientItemModel.TryBindProtoByID(keyValue.Key))
				{
					return false;
				}
			}

			foreach (var keyValue in _memoryItemModels)
			{
				var memoryItemModel = keyValue.Value;

				if (!memoryItemModel.TryBindProtoByID(keyValue.Key))
				{
					return false;
				}
			}

			foreach (var keyValue in _etcItemModels)
			{
				var equipItemModel = keyValue.Value;

				if (!equipItemModel.TryBindProtoByID(keyValue.Key))
				{
					return false;
				}
			}

			// Store failures also stop preparation here; an early false return leaves every party
			// model uncreated, because parties are built last.
			foreach (var keyValue in _storeIDModelDict)
				if (keyValue.Value.TryPrepare(keyValue.Key) == false)
					return false;

			// Creates one party per PartyType, loading the saved member IDs stored under the enum
			// value's name; running this a second time makes Dictionary.Add throw because the keys
			// already exist.
			foreach (var value in System.Enum.GetValues(typeof(PartyType))
				.Cast<PartyType>())
			{
				var model = new PartyModel();
				var charIDs = PlayPrefsHelper.GetStringList(value.ToString());

				model.PartyMemberCharIDs.Clear();
				model.PartyMemberCharIDs.AddRange(charIDs);

				_partyTypeModelDict.Add(value, model);
			}

			return true;
		}

		/// <summary>
		/// Finds only owned characters, those present in the current character inventory.
		/// </summary>
		public bool TryGetCharModel(string charID, out OutGameCharModel outCharModel)
		{
			return _outGameCharModels.TryGetValue(charID, out outCharModel);
		}

		public bool TryGetPartyModelAt(PartyType partyType, out PartyModel outPartyModel)
		{
			return _partyTypeModelDict.TryGetValue(partyType, out outPartyModel);
		}

		/// <summary>
		/// Chooses the party through FindPartyType, so a missing party or one not yet created gives
		/// false.
		/// </summary>
		public bool TryGetBattlePartyModel(BattleProto battleProto, out PartyModel outPartyModel)
		{
			return _partyTypeModelDict.TryGetValue(FindPartyType(battleProto), out outPartyModel);
		}

		/// <summary>
		/// NORMAL and HARD share the campaign party; COLONY picks by assault type, with anything
		/// but FEMALE or MELEE using the range party; unknown types fall back to Campaign.
		/// </summary>
		public PartyType FindPartyType(BattleProto battleProto)
		{
			switch (battleProto.BattleType)
			{
				case BattleType.NORMAL:
				case BattleType.HARD:
					return PartyType.Campaign;

				case BattleType.RUINS:
					return PartyType.Ruins;

				case BattleType.COLONY:
					if (battleProto.AssaultType == AssaultType.FEMALE)
						return PartyType.Transcend_Female;

					if (battleProto.AssaultType == AssaultType.MELEE)
						return PartyType.Transcend_Melee;

					return PartyType.Transcend_Range;

				case BattleType.PARALLEL_EXPEDITION:
					return PartyType.Parallel_Expedition;

				default:
					return PartyType.Campaign;
			}
		}

		/// <summary>
		/// True only when the item exists with a count above zero, not merely when a model exists.
		/// </summary>
		public bool HasItemModel(string itemId)
		{
			int count = 0;

			return TryGetItemCount(itemId, out count);
		}

		public bool TryGetItemCount(string itemID, out int count)
		{
			ItemModel itemModel = null;

			count = 0;

			// The count is reported even when it is not positive, while the result stays false.
			if (TryGetItemModel(itemID, out itemModel))
			{
				count = itemModel.Count;

				return count > 0;
			}

			return false;
		}

		public bool TryGetItemModel(string itemID, out ItemModel itemModel)
		{
			itemModel = null;

			// Searched in ingredient, etc, then memory order, and the first match wins.
			if (_ingredientItemModels.ContainsKey(itemID))
			{
				itemModel = _ingredientItemModels[itemID];
				return true;
			}

			if (_etcItemModels.ContainsKey(itemID))
			{
				itemModel = _etcItemModels[itemID];
				return true;
			}

			if (_memoryItemModels.ContainsKey(itemID))
			{
				itemModel = _memoryItemModels[itemID];
				return true;
			}

			return false;
		}

		public bool TryFindSouvenirItem(out EtcItemModel[] outItemModels)
		{
			// Filters on ItemType, not on the ReceivedItemType used for sorting items into
			// dictionaries; no matches gives a null array and false.
			var outItemModelList = EtcItemModels.FindAll(m => m.ItemType == ItemType.SOUVENIR);

			if (outItemModelList.Count == 0)
			{
				outItemModels = null;

				return false;
			}

			outItemModels = outItemModelList.ToArray();

			return true;
		}
		/// <summary>
		/// Same ownership test as TryGetCharModel, without returning the model.
		/// </summary>
		public bool IsOwnedCharacter(string charID)
		{
			return _outGameCharModels.ContainsKey(charID);
		}
	}
}
