// Stand-in for the tactics game's server (see GameServer.cs), part: the lobby contents' methods:
// characters (character.join, .skillup, .gear_upgrade, .training, .rankup, .starup), items
// (item.sell), the store (store.buy, store.renew), the search (search.buy) and the money exchange
// (possession.exchange_money, .rapid_exchange_money). Prices, requirements and rewards come from the
// tactics tables the client reads too; each answer holds the session keys the method changed.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace ProjectD.GameServer
{
	public partial class GameServer
	{
		/// <summary>Too little money or cash: the client's codes for them (ApiErrorType.STATUS_NOT_ENOUGH_MONEY, _CASH).</summary>
		public const int ErrorNotEnoughMoney = -32083;
		public const int ErrorNotEnoughCash = -32079;

		#region Tables
		/// <summary>The first entry of a table's list that matches (e.g. the spot of a world map), or null.</summary>
		private JsonObject TableEntry(string file, string listKey, Func<JsonNode, bool> match)
		{
			foreach (JsonNode entry in (Table(file)?[listKey] as JsonArray) ?? new JsonArray())
			{
				if (entry != null && match(entry))
					return (JsonObject)entry;
			}
			return null;
		}

		/// <summary>The entry of a table's list whose idKey is id, or null.</summary>
		private JsonObject TableEntry(string file, string listKey, string idKey, string id)
		{
			return TableEntry(file, listKey, entry => (string)entry[idKey] == id);
		}

		private JsonObject ItemProto(string itemId)
		{
			return TableEntry("item_table.json", "items", "item_id", itemId) ?? throw new RpcError(ErrorInvalidParams, "no item " + itemId);
		}

		private JsonObject GearProto(string gearId)
		{
			return TableEntry("gear_table.json", "gear_table", "gear_id", gearId);
		}

		/// <summary>The gear of the same category one rank up, as the client's gear table finds it, or null.</summary>
		private JsonObject NextGearProto(JsonObject gear)
		{
			return TableEntry("gear_table.json", "gear_table", each => (string)each["gear_category"] == (string)gear["gear_category"] && Number(each, "rank", 0) == Number(gear, "rank", 0) + 1);
		}

		/// <summary>Entry i of a table's list (e.g. the memory requirements by star), or null.</summary>
		private JsonNode ListEntry(string file, string listKey, long index)
		{
			JsonArray list = Table(file)?[listKey] as JsonArray;
			return list == null || index < 0 || index >= list.Count ? null : list[(int)index];
		}
		#endregion

		#region Player state
		/// <summary>Pays money or cash; ErrorNotEnoughMoney or ErrorNotEnoughCash when there is too little.</summary>
		private static void Pay(JsonObject player, string priceType, long price)
		{
			string key = priceType == "cash" ? "cash" : "money";
			if (Number(player["possession"], key, 0) < price)
				throw new RpcError(key == "cash" ? ErrorNotEnoughCash : ErrorNotEnoughMoney, "not enough " + key);
			AddPossession(player, key, -price);
		}

		/// <summary>Adds (or with a negative count takes) items; an item whose count reaches 0 leaves the inventory.</summary>
		private void AddItem(JsonObject player, string itemId, long count)
		{
			JsonObject inventory = (JsonObject)player["inventory"];
			long have = (long)Number(inventory[itemId], "count", 0) + count;
			if (have < 0)
				throw new RpcError(ErrorInvalidParams, "not enough " + itemId);
			if (have == 0)
				inventory.Remove(itemId);
			else
				inventory[itemId] = new JsonObject { ["count"] = have, ["type"] = (string)ItemProto(itemId)["type"] };
		}

		private static JsonObject OwnedCharacter(RpcCall call)
		{
			string charId = call.Str("character_id") ?? "";
			return call.Player["characters"]?[charId] as JsonObject ?? throw new RpcError(ErrorInvalidParams, "no character " + charId);
		}

		/// <summary>Raises each stat by the ratio and recomputes the battle point as a new character's is.</summary>
		private static void RaiseStats(JsonObject character, double ratio)
		{
			JsonObject stat = (JsonObject)character["stat"];
			foreach (string key in new[] { "hp", "attack", "defence" })
				stat[key] = Math.Round(Number(stat, key, 0) * ratio);
			character["battle_point"] = (long)(Number(stat, "hp", 0) + Number(stat, "attack", 0) * 5 + Number(stat, "defence", 0) * 5);
		}

		/// <summary>The exp a character of that level needs for the next, -1 past exp_table's end.</summary>
		private double ExpForNextLevel(long lv)
		{
			JsonNode exp = ListEntry("exp_table.json", "exp", lv);
			return exp == null ? -1 : exp.GetValue<double>();
		}

		/// <summary>The memory count the next star needs, -1 at the top star.</summary>
		private long MaxMemory(long star)
		{
			return (long)Number(ListEntry("memory_require_table.json", "starup_requires", star - 1), "memory", -1);
		}

		/// <summary>A gear slot holding gear: its stats by rank, and the next gear's.</summary>
		private JsonObject GearSlot(JsonObject gear)
		{
			Func<JsonObject, JsonObject> stat = g => new JsonObject { ["hp"] = 20 * Number(g, "rank", 0), ["attack"] = 5 * Number(g, "rank", 0) };
			JsonObject next = NextGearProto(gear);
			var slot = new JsonObject { ["gear_id"] = (string)gear["gear_id"], ["stat"] = stat(gear) };
			if (next != null)
			{
				slot["next_gear_id"] = (string)next["gear_id"];
				slot["next_stat"] = stat(next);
			}
			return slot;
		}

		/// <summary>A new character's gear slots: the rank-1 gear of each category of gear_table.</summary>
		private JsonObject NewGears()
		{
			var gears = new JsonObject();
			foreach (JsonNode gear in (Table("gear_table.json")?["gear_table"] as JsonArray) ?? new JsonArray())
			{
				if (Number(gear, "rank", 0) == 1)
					gears[gears.Count.ToString()] = GearSlot((JsonObject)gear);
			}
			return gears;
		}

		/// <summary>
		/// A character's action skills, slots from 1: those character_table names (its action_skill_ids),
		/// then the lobby-only ones of action_skill_table.json named after it ("CHARID_..."); each at
		/// level 1, with its entry's action type and stat.
		/// </summary>
		private void NewSkills(JsonObject character, string charId)
		{
			JsonObject table = (Table("action_skill_table.json") as JsonObject) ?? new JsonObject();
			var ids = new List<string>();
			foreach (JsonNode id in (CharacterProto(charId)?["action_skill_ids"] as JsonArray) ?? new JsonArray())
				ids.Add((string)id);
			foreach (var pair in table)
			{
				if (pair.Key.StartsWith(charId + "_", StringComparison.Ordinal))
					ids.Add(pair.Key);
			}
			var skills = new JsonObject();
			foreach (string id in ids)
			{
				skills[id] = new JsonObject
				{
					["price"] = 100,
					["enabled"] = false,
					["lv"] = 1,
					["max_lv"] = 1,
					["limit_lv"] = 1,
					["slot_num"] = skills.Count + 1,
					["type"] = (string)table[id]?["action_type_id"],
					["stat"] = table[id]?["stat"]?.DeepClone() ?? new JsonObject(),
				};
			}
			character["action_skills"] = skills;
			RefreshSkills(character);
		}

		/// <summary>Sets the skills' unlock and level caps for the character's rank and level.</summary>
		private void RefreshSkills(JsonObject character)
		{
			foreach (var pair in (JsonObject)character["action_skills"])
			{
				JsonObject skill = (JsonObject)pair.Value;
				string slot = ((long)Number(skill, "slot_num", 0)).ToString();
				JsonArray caps = Table("action_skill_levelup.json")?["action_skill_levelup_table"]?[slot] as JsonArray;
				long unlockRank = (long)Number(Table("action_skill_unlock.json")?["action_skill_unlock_table"], slot, 1);
				skill["enabled"] = Number(character, "rank", 1) >= unlockRank;
				if (caps != null && caps.Count > 0)
				{
					long lv = (long)Number(character, "lv", 1);
					skill["max_lv"] = (long)caps[caps.Count - 1];
					skill["limit_lv"] = (long)caps[(int)Math.Min(lv, caps.Count) - 1];
				}
			}
		}
		#endregion

		#region Characters
		/// <summary>Recruits a character for the memories its base star needs.</summary>
		[Rpc("character.join")]
		private JsonNode CharacterJoin(RpcCall call)
		{
			string charId = call.Str("character_id") ?? "";
			JsonObject proto = CharacterProto(charId);
			JsonObject characters = (JsonObject)call.Player["characters"];
			if (proto == null || characters[charId] != null)
				throw new RpcError(ErrorInvalidParams, "cannot join " + charId);
			long require = (long)Number(ListEntry("memory_require_table.json", "join_requires", (long)Number(proto, "base_star", 1) - 1), "memory", 0);
			AddItem(call.Player, (string)proto["memory_id"], -require);
			characters[charId] = NewCharacter(charId);
			return call.Session("characters", "inventory");
		}

		/// <summary>Raises a skill by count levels up to its cap, for its price in money and one SP a level (none when SP is unlimited).</summary>
		[Rpc("character.skillup")]
		private JsonNode CharacterSkillUp(RpcCall call)
		{
			JsonObject character = OwnedCharacter(call);
			JsonObject skill = character["action_skills"]?[call.Str("skill_id") ?? ""] as JsonObject;
			long count = call.Long("count", 1), lv = (long)Number(skill, "lv", 0);
			if (skill == null || count < 1 || !(bool)skill["enabled"] || lv + count > Number(skill, "limit_lv", 0))
				throw new RpcError(ErrorInvalidParams, "the skill can't level up");
			Pay(call.Player, "money", (long)Number(skill, "price", 0) * count);
			if (Number(call.Player["possession"], "max_sp", -1) != -1)
				AddPossession(call.Player, "sp", -count);
			skill["lv"] = lv + count;
			skill["price"] = 100 * (lv + count);
			RaiseStats(character, 1.02);
			return call.Session("characters", "possession");
		}

		/// <summary>Replaces a slot's gear by the next rank's, for its price and ingredients, from the next gear's level limit on.</summary>
		[Rpc("character.gear_upgrade")]
		private JsonNode CharacterGearUpgrade(RpcCall call)
		{
			JsonObject character = OwnedCharacter(call);
			JsonObject slot = character["gears"]?[call.Long("slot_num", -1).ToString()] as JsonObject;
			JsonObject gear = slot == null ? null : GearProto((string)slot["gear_id"]);
			JsonObject next = gear == null ? null : NextGearProto(gear);
			if (next == null || Number(character, "lv", 1) < Number(next, "level_limit", 0))
				throw new RpcError(ErrorInvalidParams, "the gear can't be upgraded");
			Pay(call.Player, "money", (long)Number(gear, "price", 0));
			foreach (JsonNode ingredient in (gear["ingredients"] as JsonArray) ?? new JsonArray())
				AddItem(call.Player, (string)ingredient["item_id"], -(long)Number(ingredient, "count", 0));
			character["gears"][call.Long("slot_num").ToString()] = GearSlot(next);
			RaiseStats(character, 1.05);
			return call.Session("characters", "inventory", "possession");
		}

		/// <summary>Gives each named character the exp of count guidebooks and levels it up by exp_table.</summary>
		[Rpc("character.training")]
		private JsonNode CharacterTraining(RpcCall call)
		{
			string itemId = call.Str("item_id") ?? "";
			double exp = Number(ItemProto(itemId), "exp", 0);
			long maxLv = (long)Number(call.Player["adventurer"], "hero_max_lv", 30);
			foreach (var pair in (call.Params["characters"] as JsonObject) ?? new JsonObject())
			{
				JsonObject character = call.Player["characters"]?[pair.Key] as JsonObject ?? throw new RpcError(ErrorInvalidParams, "no character " + pair.Key);
				long count = (long)Number(pair.Value, "count", 0);
				AddItem(call.Player, itemId, -count);
				GainExp(character, exp * count, maxLv, ExpForNextLevel);
				RefreshSkills(character);
			}
			return call.Session("characters", "inventory");
		}

		/// <summary>Raises the rank for character_rankup_table's price of the current rank; skills unlock by rank.</summary>
		[Rpc("character.rankup")]
		private JsonNode CharacterRankUp(RpcCall call)
		{
			JsonObject character = OwnedCharacter(call);
			long rank = (long)Number(character, "rank", 1);
			JsonNode info = ListEntry("character_rankup_table.json", "char_rankup_infos", rank);
			if (info == null || rank >= 9)
				throw new RpcError(ErrorInvalidParams, "the rank can't rise");
			Pay(call.Player, "money", (long)Number(info, "price", 0));
			character["rank"] = rank + 1;
			RaiseStats(character, 1.1);
			RefreshSkills(character);
			return call.Session("characters", "possession");
		}

		/// <summary>Raises the star for the memories and money memory_require_table's star-up entry asks.</summary>
		[Rpc("character.starup")]
		private JsonNode CharacterStarUp(RpcCall call)
		{
			JsonObject character = OwnedCharacter(call);
			long star = (long)Number(character, "star", 1);
			JsonNode require = ListEntry("memory_require_table.json", "starup_requires", star - 1);
			if (require == null || MaxMemory(star) == -1)
				throw new RpcError(ErrorInvalidParams, "the star can't rise");
			string memoryId = (string)CharacterProto(call.Str("character_id"))["memory_id"];
			long memory = (long)Number(require, "memory", 0);
			if (Number(call.Player["inventory"][memoryId], "count", 0) < memory)
				throw new RpcError(ErrorInvalidParams, "not enough " + memoryId);
			Pay(call.Player, "money", (long)Number(require, "price", 0));
			AddItem(call.Player, memoryId, -memory);
			character["star"] = star + 1;
			character["max_memory"] = MaxMemory(star + 1);
			RaiseStats(character, 1.2);
			return call.Session("characters", "inventory", "possession");
		}
		#endregion

		#region Items and store
		/// <summary>Sells item_count of an item (1 up to the count held) for its price each.</summary>
		[Rpc("item.sell")]
		private JsonNode ItemSell(RpcCall call)
		{
			string itemId = call.Str("item_id") ?? "";
			long count = call.Long("item_count");
			if (count < 1)
				throw new RpcError(ErrorInvalidParams, "item_count must be at least 1");
			AddItem(call.Player, itemId, -count);
			AddPossession(call.Player, "money", (long)Number(ItemProto(itemId), "price", 0) * count);
			return call.Session("inventory", "possession");
		}

		/// <summary>Buys an enabled product of either store; it is sold out until the store is renewed.</summary>
		[Rpc("store.buy")]
		private JsonNode StoreBuy(RpcCall call)
		{
			string productId = call.Str("product_id") ?? "";
			JsonObject product = null;
			foreach (var store in (JsonObject)call.Player["store"])
				product = product ?? store.Value?["products"]?[productId] as JsonObject;
			if (product == null || !(bool)product["enabled"])
				throw new RpcError(ErrorInvalidParams, "product " + productId + " is not on sale");
			Pay(call.Player, (string)product["price_type"], (long)Number(product, "price", 0));
			AddItem(call.Player, (string)product["item_id"], (long)Number(product, "amount", 1));
			product["enabled"] = false;
			return call.Session("store", "inventory", "possession");
		}

		/// <summary>Puts every product of the store type on sale again for the renew price.</summary>
		[Rpc("store.renew")]
		private JsonNode StoreRenew(RpcCall call)
		{
			JsonObject store = call.Player["store"]?[call.Str("store_type") ?? ""] as JsonObject ?? throw new RpcError(ErrorInvalidParams, "no store " + call.Str("store_type"));
			Pay(call.Player, (string)store["renew_price_type"], (long)Number(store, "renew_price", 0));
			store["products"] = NewStore()[call.Str("store_type")]["products"].DeepClone();
			return call.Session("store", "possession");
		}
		#endregion

		#region Search
		/// <summary>
		/// Draws the search's count of rewards (free when its free search has come back, else for its price):
		/// memories, ingredients and guidebooks of item_table, and for the premium searches also the
		/// characters of character_table not yet owned. A drawn character joins; one owned already
		/// gives its memories instead. The draws follow the player's search count, so they repeat.
		/// </summary>
		[Rpc("search.buy")]
		private JsonNode SearchBuy(RpcCall call)
		{
			string searchId = call.Str("search_id") ?? "";
			JsonObject search = call.Player["search"]?[searchId] as JsonObject ?? throw new RpcError(ErrorInvalidParams, "no search " + searchId);
			RefreshSearch(call.Player);
			if (search["free_cool_time"] != null && Number(search, "free_cool_time", 0) <= 0 && Number(search, "free_count", 0) > 0)
			{
				search["_free_at"] = Clock() + FreeSearchCoolTime;
				search["free_cool_time"] = FreeSearchCoolTime;
			}
			else
			{
				Pay(call.Player, (string)search["price_type"], (long)Number(search, "price", 0));
			}
			var pool = new List<JsonObject>();
			foreach (JsonNode item in (Table("item_table.json")?["items"] as JsonArray) ?? new JsonArray())
			{
				if ((string)item["type"] != "SOUVENIR")
					pool.Add(new JsonObject { ["item_id"] = (string)item["item_id"], ["amount"] = (string)item["type"] == "MEMORY" ? 5 : 1 });
			}
			if (searchId.Contains("premium"))
			{
				foreach (JsonNode proto in (Table("character_table.json")?["characters"] as JsonArray) ?? new JsonArray())
				{
					if (proto["memory_id"] != null)
						pool.Add(new JsonObject { ["char_id"] = (string)proto["char_id"] });
				}
			}
			long draws = (long)Number(call.Player, "_search_draws", 0);
			var random = new Random((int)draws);
			call.Player["_search_draws"] = draws + 1;
			var rewards = new JsonArray();
			for (long i = (long)Number(search, "count", 1); i > 0 && pool.Count > 0; i--)
			{
				JsonObject reward = (JsonObject)pool[random.Next(pool.Count)].DeepClone();
				string charId = (string)reward["char_id"];
				JsonObject characters = (JsonObject)call.Player["characters"];
				if (charId != null && characters[charId] == null)
					characters[charId] = NewCharacter(charId);
				else if (charId != null)
					reward = new JsonObject { ["char_id"] = charId, ["item_id"] = (string)CharacterProto(charId)["memory_id"], ["amount"] = 5 };
				if (reward["item_id"] != null)
					AddItem(call.Player, (string)reward["item_id"], (long)Number(reward, "amount", 1));
				rewards.Add(reward);
			}
			Progress(call.Player, "daily_search", progress => progress + 1);
			JsonObject data = call.Session("search", "characters", "inventory", "possession", "quests");
			data["search_rewards"] = new JsonObject { ["rewards"] = rewards };
			return data;
		}

		/// <summary>Seconds until a used free search comes back.</summary>
		public const int FreeSearchCoolTime = 600;

		/// <summary>Sets each used free search's free_cool_time to the seconds left until it comes back (0 once it has).</summary>
		private static void RefreshSearch(JsonObject player)
		{
			foreach (var pair in (JsonObject)player["search"])
			{
				if (pair.Value["_free_at"] != null)
					pair.Value["free_cool_time"] = Math.Max(0, (long)Number(pair.Value, "_free_at", 0) - Clock());
			}
		}
		#endregion

		#region Money exchange
		/// <summary>One exchange of the possession's exchange cash for its exchange money (SetExchangePrice sets them).</summary>
		private JsonObject ExchangeMoney(JsonObject player)
		{
			JsonObject possession = (JsonObject)player["possession"];
			long made = (long)Number(possession, "money_exchange_count", 0);
			if (made >= Number(possession, "max_money_exchange_count", 0))
				throw new RpcError(ErrorAlert, "no exchange left today");
			long cash = (long)Number(possession, "money_exchange_need_cash", 0), money = (long)Number(possession, "money_exchange_min_amount", 0);
			Pay(player, "cash", cash);
			AddPossession(player, "money", money);
			possession["money_exchange_count"] = made + 1;
			return new JsonObject { ["use_cash"] = cash, ["get_money"] = money, ["bonus"] = 1 };
		}

		/// <summary>The next exchange's cash and money, from its tier of money_exchange_table (the last tier past the end).</summary>
		private void SetExchangePrice(JsonObject player)
		{
			JsonObject possession = (JsonObject)player["possession"];
			JsonObject tiers = Table("money_exchange_table.json")?["money_exchange_table"] as JsonObject;
			if (tiers == null || tiers.Count == 0)
				return;
			string made = ((long)Number(possession, "money_exchange_count", 0)).ToString();
			JsonNode tier = tiers[made] ?? tiers[(tiers.Count - 1).ToString()];
			JsonObject coins = (JsonObject)tier["exchange_coins"];
			string vip = ((long)Number(player["adventurer"], "vip_lv", 0)).ToString();
			possession["money_exchange_need_cash"] = (long)Number(tier, "price_amount", 0);
			possession["money_exchange_min_amount"] = (long)Number(coins, coins[vip] != null ? vip : (coins.Count - 1).ToString(), 0);
		}

		[Rpc("possession.exchange_money")]
		private JsonNode PossessionExchangeMoney(RpcCall call)
		{
			SetExchangePrice(call.Player);
			call.Player["exchange_log"] = new JsonArray(ExchangeMoney(call.Player));
			SetExchangePrice(call.Player);
			return call.Session("possession", "exchange_log");
		}

		/// <summary>
		/// The tier's rapid count of exchanges at once (fewer when fewer are left), each at the price of
		/// the tier they start from, as the client's alert counts them; the log holds each.
		/// </summary>
		[Rpc("possession.rapid_exchange_money")]
		private JsonNode PossessionRapidExchangeMoney(RpcCall call)
		{
			SetExchangePrice(call.Player);
			JsonObject possession = (JsonObject)call.Player["possession"];
			JsonObject tiers = Table("money_exchange_table.json")?["money_exchange_table"] as JsonObject;
			string made = ((long)Number(possession, "money_exchange_count", 0)).ToString();
			JsonNode tier = tiers == null ? null : tiers[made] ?? tiers[(tiers.Count - 1).ToString()];
			long times = Math.Min((long)Number(tier, "rapid_count", 1), (long)(Number(possession, "max_money_exchange_count", 0) - Number(possession, "money_exchange_count", 0)));
			if (times < 1)
				throw new RpcError(ErrorAlert, "no exchange left today");
			if (Number(possession, "cash", 0) < times * Number(possession, "money_exchange_need_cash", 0))
				throw new RpcError(ErrorNotEnoughCash, "not enough cash");
			var log = new JsonArray();
			for (long i = 0; i < times; i++)
				log.Add(ExchangeMoney(call.Player));
			call.Player["exchange_log"] = log;
			SetExchangePrice(call.Player);
			return call.Session("possession", "exchange_log");
		}
		#endregion
	}
}
