// Stand-in for the tactics game's server (see GameServer.cs), part: the battles. campaign.start,
// assault.start and parallel_expedition.start check and take the battle's AP and answer the battle's
// instance id and its stage_model, built from the battle table's entry (its enemies in waves, the boss
// in the last) and the player's party; the matching .end gives the clear rank, the party's exp and the
// battle's rewards and moves the progress on; parallel_expedition.load, .reset and .receive_money keep
// the expeditions' state. Each answer holds the session keys the method changed.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace ProjectD.GameServer
{
	public partial class GameServer
	{
		/// <summary>Resets of the parallel expeditions a player has a day.</summary>
		public const int ParallelExpeditionResets = 3;

		#region Battles
		/// <summary>The battle table's entry of that id in any of its lists, or null.</summary>
		private JsonObject BattleEntry(string battleId)
		{
			foreach (string list in new[] { "normal_battles", "hard_battles", "assault_battles", "parallel_expedition_battles" })
			{
				JsonObject entry = TableEntry("battle_table.json", list, "battle_id", battleId);
				if (entry != null)
					return entry;
			}
			return null;
		}

		/// <summary>
		/// Takes the battle's AP and keeps the started battle on the player: {id, battle_id, party}. The
		/// answer: the possession, the id under idKey and the stage_model.
		/// </summary>
		private JsonObject StartBattle(RpcCall call, JsonObject battle, string idKey)
		{
			if (battle == null)
				throw new RpcError(ErrorInvalidParams, "no such battle");
			var party = new List<string>();
			foreach (JsonNode id in (call.Params["party"] as JsonArray) ?? new JsonArray())
			{
				string charId = (string)id;
				if (call.Player["characters"]?[charId] == null)
					throw new RpcError(ErrorInvalidParams, "no character " + charId);
				party.Add(charId);
			}
			if (party.Count == 0 || party.Count > 4)
				throw new RpcError(ErrorInvalidParams, "a party has one to four characters");
			SpendAp(call.Player, (long)Number(battle, "entrance_ap", 0));

			string instanceId = Guid.NewGuid().ToString("N");
			var partyIds = new JsonArray();
			foreach (string charId in party)
				partyIds.Add(charId);
			call.Player["_battle"] = new JsonObject { ["id"] = instanceId, ["battle_id"] = (string)battle["battle_id"], ["party"] = partyIds };

			JsonObject data = call.Session("possession");
			data[idKey] = instanceId;
			data["stage_model"] = StageModel(call.Player, battle, party);
			return data;
		}

		/// <summary>
		/// {waves_list, party_characters, enemies}: the party in slots "0".."3" with their stats, the
		/// battle's enemies by slot with their table stats raised by level, the ones that are not the boss
		/// in a first wave and the boss in a wave of its own behind it.
		/// </summary>
		private JsonObject StageModel(JsonObject player, JsonObject battle, List<string> party)
		{
			var partyModels = new JsonObject();
			for (int i = 0; i < party.Count; i++)
			{
				JsonObject character = (JsonObject)player["characters"][party[i]];
				JsonObject model = CharacterModel(party[i], (long)Number(character, "lv", 1), (long)Number(character, "star", 1), character["stat"]);
				model["rank"] = (long)Number(character, "rank", 1);
				model["action_skills"] = ActionSkills(party[i], character["action_skills"] as JsonObject);
				JsonNode remainHp = player["parallel_expedition"]?["characters"]?[party[i]]?["remain_hp"];
				if (remainHp != null && battle["parallel_expedition_index"] != null)
					model["hp"] = remainHp.GetValue<double>();
				partyModels[i.ToString()] = model;
			}

			var enemies = new JsonObject();
			var firstWave = new JsonArray();
			var bossWave = new JsonArray();
			int column = 0;
			foreach (JsonNode enemy in (battle["enemies"] as JsonArray) ?? new JsonArray())
			{
				string slot = (string)enemy["enemy_slot"];
				string charId = (string)enemy["char_id"];
				bool boss = enemy["boss"] != null && (bool)enemy["boss"];
				long lv = Math.Max(1, (long)Number(enemy, "level", 1));
				JsonObject model = CharacterModel(charId, lv, Math.Max(1, (long)Number(enemy, "star", 1)), CharacterProto(charId));
				model["boss"] = boss;
				enemies[slot] = model;
				var assign = new JsonObject
				{
					["enemy_slot"] = slot,
					["coord"] = new JsonObject { ["x"] = boss ? 10 : 6 + column / 3, ["y"] = boss ? 1 : column % 3 },
				};
				if (boss)
					bossWave.Add(assign);
				else
				{
					firstWave.Add(assign);
					column++;
				}
			}
			var waves = new JsonArray();
			if (firstWave.Count > 0)
				waves.Add(new JsonObject { ["wave_name"] = "wave_1", ["trigger_pos"] = 4, ["enemy_assign_list"] = firstWave });
			if (bossWave.Count > 0)
				waves.Add(new JsonObject { ["wave_name"] = "wave_boss", ["trigger_pos"] = 8, ["enemy_assign_list"] = bossWave });
			return new JsonObject { ["waves_list"] = waves, ["party_characters"] = partyModels, ["enemies"] = enemies };
		}

		/// <summary>
		/// The character's action skills for the battle, one its table proto names: the stat the action
		/// skill table gives it, enabled unless the player's character has it locked.
		/// </summary>
		private JsonObject ActionSkills(string charId, JsonObject owned)
		{
			var skills = new JsonObject();
			foreach (JsonNode id in (CharacterProto(charId)?["action_skill_ids"] as JsonArray) ?? new JsonArray())
			{
				string skillId = (string)id;
				JsonNode enabled = owned?[skillId]?["enabled"];
				skills[skillId] = new JsonObject
				{
					["stat"] = Table("action_skill_table.json")?[skillId]?["stat"]?.DeepClone() ?? new JsonObject(),
					["enabled"] = enabled == null || (bool)enabled,
				};
			}
			return skills;
		}

		/// <summary>A character model of the stage: id, lv, star and the stats (a player's stat, or a table proto's raised 10% a level).</summary>
		private static JsonObject CharacterModel(string charId, long lv, long star, JsonNode stats)
		{
			bool fromProto = stats != null && stats["health_point"] != null;
			double scale = fromProto ? 1 + 0.1 * (lv - 1) : 1;
			return new JsonObject
			{
				["id"] = charId,
				["lv"] = lv,
				["star"] = star,
				["hp"] = Math.Round(Number(stats, fromProto ? "health_point" : "hp", 100) * scale),
				["attack"] = Math.Round(Number(stats, fromProto ? "attack_point" : "attack", 10) * scale),
				["defence"] = Math.Round(Number(stats, fromProto ? "defence_point" : "defence", 5) * scale),
			};
		}

		/// <summary>The started battle the instance id names; ErrorInvalidParams for any other id.</summary>
		private static JsonObject StartedBattle(RpcCall call, string idKey)
		{
			JsonObject battle = call.Player["_battle"] as JsonObject;
			if (battle == null || (string)battle["id"] != call.Str(idKey))
				throw new RpcError(ErrorInvalidParams, "no battle " + call.Str(idKey) + " started");
			call.Player.Remove("_battle");
			return battle;
		}

		/// <summary>
		/// A battle's end: on a clear, the rank (1, a star more for the whole party alive, one more for
		/// a rapid clear), the battle's money and items (the "rewards" key), its exp to the adventurer and
		/// to each character of the party (hard mode opens at the adventurer's hard_open_lv). The answer's
		/// data: clear_rank, char_exp and the session keys.
		/// </summary>
		private JsonObject EndBattle(RpcCall call, JsonObject started, JsonObject battle, bool rapid, params string[] keys)
		{
			bool isClear = call.Params["is_clear"] != null && (bool)call.Params["is_clear"];
			var sessionKeys = new List<string>(keys) { "adventurer", "possession", "characters", "inventory", "quests" };
			JsonObject data;
			if (!isClear)
			{
				data = call.Session(sessionKeys.ToArray());
				data["rewards"] = new JsonObject();
				return data;
			}

			var party = (JsonArray)started["party"];
			int alive = ((call.Params["party"] as JsonArray) ?? new JsonArray()).Count;
			long rank = 1 + (alive >= party.Count ? 1 : 0) + (rapid ? 1 : 0);

			JsonObject reward = battle["reward_info"] as JsonObject ?? new JsonObject();
			long exp = (long)Number(reward, "reward_adventurer_exp", 0);
			AddPossession(call.Player, "money", (long)Number(reward, "reward_money", 0));
			var rewards = new JsonObject();
			foreach (JsonNode item in (reward["rewards"] as JsonArray) ?? new JsonArray())
			{
				string itemId = (string)item;
				AddItem(call.Player, itemId, 1);
				rewards[itemId] = new JsonObject { ["count"] = 1, ["type"] = (string)ItemProto(itemId)["type"] };
			}

			JsonObject adventurer = (JsonObject)call.Player["adventurer"];
			long lvBefore = (long)Number(adventurer, "lv", 1);
			GainExp(adventurer, exp, (long)Number(adventurer, "max_lv", 30), lv => AdventurerMaxExp(lv));
			// The contents the new levels unlock (embargo table), which the level-up popup lists.
			var unlocked = new JsonArray();
			foreach (var content in (Table("embargo_table.json")?["embargo_table"] as JsonObject) ?? new JsonObject())
			{
				double unlockLv = Number(content.Value, "unlock_lv", 0);
				if (unlockLv > lvBefore && unlockLv <= Number(adventurer, "lv", 1))
					unlocked.Add(content.Key);
			}
			adventurer["unlock_contents"] = unlocked;
			adventurer["hard_open"] = Number(adventurer, "lv", 1) >= Number(adventurer, "hard_open_lv", 11);
			Progress(call.Player, "continue_adventurer_level", progress => (long)Number(adventurer, "lv", 1));
			foreach (JsonNode charId in party)
			{
				JsonObject character = (JsonObject)call.Player["characters"][(string)charId];
				GainExp(character, exp, (long)Number(adventurer, "hero_max_lv", 30), lv => ExpForNextLevel(lv));
				RefreshSkills(character);
			}

			data = call.Session(sessionKeys.ToArray());
			data["rewards"] = rewards;
			data["clear_rank"] = rank;
			data["char_exp"] = exp;
			return data;
		}

		/// <summary>Adds exp to an adventurer or character ({lv, exp, max_exp}), a level up each time it reaches max_exp.</summary>
		private static void GainExp(JsonObject who, double exp, long maxLv, Func<long, double> expForNext)
		{
			double total = Number(who, "exp", 0) + exp;
			long lv = (long)Number(who, "lv", 1);
			double maxExp = expForNext(lv);
			while (maxExp > 0 && total >= maxExp && lv < maxLv)
			{
				total -= maxExp;
				lv++;
				maxExp = expForNext(lv);
			}
			who["lv"] = lv;
			who["exp"] = total;
			who["max_exp"] = maxExp;
		}
		#endregion

		#region Campaign
		[Rpc("campaign.start")]
		private JsonNode CampaignStart(RpcCall call)
		{
			string type = call.Str("campaign_type") == "hard" ? "hard" : "normal";
			long map = call.Long("world_map_idx"), spot = call.Long("spot_idx");
			JsonObject battle = TableEntry("battle_table.json", type + "_battles", e => Number(e, "world_map_idx", 0) == map && Number(e, "spot_idx", 0) == spot);
			if (battle != null && !IsSpotOpen((JsonObject)call.Player[type + "_campaign"], map, spot))
				throw new RpcError(ErrorInvalidParams, "the spot is locked");
			JsonNode clear = call.Player[type + "_campaign"]?["campaigns"]?[map.ToString()]?[spot.ToString()];
			if (type == "hard" && clear != null && Number(clear, "clear_count", 0) >= Number(clear, "max_clear_count", 3))
				throw new RpcError(ErrorInvalidParams, "no clears left on the spot today");
			return StartBattle(call, battle, "campaign_id");
		}

		/// <summary>A spot is open once listed (cleared, or the progress spot), or when it is the progress spot.</summary>
		private static bool IsSpotOpen(JsonObject campaign, long map, long spot)
		{
			JsonNode progress = campaign["progress"];
			return campaign["campaigns"]?[map.ToString()]?[spot.ToString()] != null
				|| (Number(progress, "world_map_idx", 0) == map && Number(progress, "spot_idx", 0) == spot);
		}

		/// <summary>On a clear, the spot's clear info (best rank, clears) and the progress to the next spot of the world map table.</summary>
		[Rpc("campaign.end")]
		private JsonNode CampaignEnd(RpcCall call)
		{
			string type = call.Str("campaign_type") == "hard" ? "hard" : "normal";
			JsonObject started = StartedBattle(call, "campaign_id");
			JsonObject battle = BattleEntry((string)started["battle_id"]);
			bool rapid = call.Params["satisfy_time_condition"] != null && (bool)call.Params["satisfy_time_condition"];
			JsonObject data = EndBattle(call, started, battle, rapid, type + "_campaign");
			if (data["clear_rank"] == null)
				return data;
			Progress(call.Player, "daily_campaign_clear", progress => progress + 1);
			data["quests"] = call.Player["quests"].DeepClone();

			JsonObject campaign = (JsonObject)call.Player[type + "_campaign"];
			string map = Number(battle, "world_map_idx", 0).ToString(), spot = Number(battle, "spot_idx", 0).ToString();
			JsonObject maps = (JsonObject)campaign["campaigns"];
			JsonObject spots = maps[map] as JsonObject ?? (JsonObject)(maps[map] = new JsonObject());
			JsonObject clear = spots[spot] as JsonObject ?? (JsonObject)(spots[spot] = NewSpot());
			clear["rank"] = Math.Max(Number(clear, "rank", 0), (long)data["clear_rank"]);
			clear["clear_count"] = (long)Number(clear, "clear_count", 0) + 1;
			NextProgress(campaign, (long)Number(battle, "world_map_idx", 0), (long)Number(battle, "spot_idx", 0));
			data[type + "_campaign"] = campaign.DeepClone();
			return data;
		}

		/// <summary>Moves the progress past the cleared spot when it was the progress spot: the next spot, or the next map's first (if the table has that map).</summary>
		private void NextProgress(JsonObject campaign, long map, long spot)
		{
			JsonObject progress = (JsonObject)campaign["progress"];
			if (Number(progress, "world_map_idx", 0) != map || Number(progress, "spot_idx", 0) != spot)
				return;
			JsonObject worldMap = TableEntry("world_map_table.json", "world_maps", e => Number(e, "world_map_idx", -1) == map);
			int spots = (worldMap?["spots"] as JsonArray)?.Count ?? 0;
			if (spot + 1 < spots)
				progress["spot_idx"] = spot + 1;
			else if (TableEntry("world_map_table.json", "world_maps", e => Number(e, "world_map_idx", -1) == map + 1) != null)
			{
				progress["world_map_idx"] = map + 1;
				progress["spot_idx"] = 0;
			}
			JsonObject maps = (JsonObject)campaign["campaigns"];
			string nextMap = Number(progress, "world_map_idx", 0).ToString(), nextSpot = Number(progress, "spot_idx", 0).ToString();
			JsonObject next = maps[nextMap] as JsonObject ?? (JsonObject)(maps[nextMap] = new JsonObject());
			if (next[nextSpot] == null)
				next[nextSpot] = NewSpot();
		}

		/// <summary>A spot's clear info before its first clear.</summary>
		private static JsonObject NewSpot()
		{
			return new JsonObject { ["rank"] = 0, ["clear_count"] = 0, ["max_clear_count"] = 3 };
		}
		#endregion

		#region Assault
		/// <summary>The assault phase {phase_id}, while its assault has clears left today: the assault table's phase whose assault_id it is, its battle and the ruins or colony key.</summary>
		[Rpc("assault.start")]
		private JsonNode AssaultStart(RpcCall call)
		{
			JsonObject phase = AssaultPhase(call.Str("phase_id"));
			JsonNode assault = PlayerAssaultPhase(call.Player, call.Str("phase_id"))?.Parent?.Parent;
			if (assault != null && Number(assault, "clear_count", 0) >= Number(assault, "max_clear_count", 3))
				throw new RpcError(ErrorInvalidParams, "no clears left on the assault today");
			return StartBattle(call, phase == null ? null : BattleEntry((string)phase["battle_id"]), "assault_id");
		}

		/// <summary>On a clear, one of the assault's clears of the day used and the phase's best rank.</summary>
		[Rpc("assault.end")]
		private JsonNode AssaultEnd(RpcCall call)
		{
			JsonObject started = StartedBattle(call, "assault_id");
			JsonObject data = EndBattle(call, started, BattleEntry((string)started["battle_id"]), false, "ruins_assaults", "colony_assaults");
			if (data["clear_rank"] == null)
				return data;
			JsonNode phase = PlayerAssaultPhase(call.Player, call.Str("phase_id"));
			if (phase != null)
			{
				JsonNode assault = phase.Parent.Parent;
				phase["rank"] = Math.Max(Number(phase, "rank", 0), (long)data["clear_rank"]);
				assault["clear_count"] = (long)Number(assault, "clear_count", 0) + 1;
			}
			foreach (string key in new[] { "ruins_assaults", "colony_assaults" })
				data[key] = call.Player[key]?.DeepClone();
			return data;
		}

		/// <summary>
		/// A new player's assaults of an assault table list (ruins_assault or colony_assault), by type:
		/// open every day of the table, three clears a day, each phase playable from its account level.
		/// </summary>
		private JsonObject NewAssaults(string list, string kind)
		{
			var assaults = new JsonObject();
			foreach (JsonNode assault in (Table("assault_table.json")?[list] as JsonArray) ?? new JsonArray())
			{
				var phases = new JsonArray();
				foreach (JsonNode phase in (assault["phases"] as JsonArray) ?? new JsonArray())
					phases.Add(new JsonObject { ["id"] = (string)phase["assault_id"], ["is_can_play"] = Number(phase, "account_level", 1) <= 1, ["difficult"] = (long)Number(phase, "phase", 1), ["rank"] = 0 });
				assaults[(string)assault["assault_type"]] = new JsonObject
				{
					["is_open_today"] = true, ["clear_count"] = 0, ["max_clear_count"] = 3, ["kind"] = kind, ["type"] = (string)assault["assault_type"], ["assaults"] = phases,
				};
			}
			return assaults;
		}

		/// <summary>The player's phase of that id in ruins_assaults or colony_assaults (its assault is the parent of its list), or null.</summary>
		private static JsonNode PlayerAssaultPhase(JsonObject player, string phaseId)
		{
			foreach (string key in new[] { "ruins_assaults", "colony_assaults" })
			{
				foreach (var assault in (player[key] as JsonObject) ?? new JsonObject())
				{
					foreach (JsonNode phase in (JsonArray)assault.Value["assaults"])
					{
						if ((string)phase["id"] == phaseId)
							return phase;
					}
				}
			}
			return null;
		}

		/// <summary>The phase of the assault table (ruins_assault and colony_assault lists) whose assault_id is id, or null.</summary>
		private JsonObject AssaultPhase(string id)
		{
			foreach (string list in new[] { "ruins_assault", "colony_assault" })
			{
				foreach (JsonNode assault in (Table("assault_table.json")?[list] as JsonArray) ?? new JsonArray())
				{
					foreach (JsonNode phase in (assault?["phases"] as JsonArray) ?? new JsonArray())
					{
						if (phase != null && (string)phase["assault_id"] == id)
							return (JsonObject)phase;
					}
				}
			}
			return null;
		}
		#endregion

		#region Parallel expedition
		/// <summary>The player's expeditions, made on the first call: one a parallel_expedition_battles entry, its enemies at full HP.</summary>
		private JsonObject ParallelExpedition(JsonObject player)
		{
			if (player["parallel_expedition"] is JsonObject made)
				return made;
			var expeditions = new JsonObject();
			foreach (JsonNode battle in (Table("battle_table.json")?["parallel_expedition_battles"] as JsonArray) ?? new JsonArray())
			{
				var enemies = new JsonObject();
				foreach (JsonNode enemy in (battle["enemies"] as JsonArray) ?? new JsonArray())
				{
					string slot = (string)enemy["enemy_slot"];
					double hp = Number(CharacterProto((string)enemy["char_id"]), "health_point", 100);
					enemies[slot] = new JsonObject
					{
						["id"] = (string)enemy["char_id"], ["slot"] = slot, ["star"] = 1, ["rank"] = 1,
						["lv"] = Math.Max(1, (long)Number(enemy, "level", 1)), ["remain_hp"] = hp, ["max_hp"] = hp,
					};
				}
				var rewards = new JsonObject();
				foreach (JsonNode item in (battle["reward_info"]?["rewards"] as JsonArray) ?? new JsonArray())
					rewards[(string)item] = new JsonObject { ["type"] = (string)ItemProto((string)item)["type"], ["count"] = 1 };
				expeditions[Number(battle, "parallel_expedition_index", 0).ToString()] = new JsonObject
				{
					["is_cleared"] = false,
					["is_received_money"] = false,
					["reward_money"] = (long)Number(battle["reward_info"], "reward_money", 0),
					["rewards"] = rewards,
					["enemies"] = enemies,
				};
			}
			var expedition = new JsonObject { ["remain_reset_count"] = ParallelExpeditionResets, ["characters"] = new JsonObject(), ["parallel_expeditions"] = expeditions };
			player["parallel_expedition"] = expedition;
			return expedition;
		}

		[Rpc("parallel_expedition.load")]
		private JsonNode ParallelExpeditionLoad(RpcCall call)
		{
			ParallelExpedition(call.Player);
			return call.Session("parallel_expedition");
		}

		/// <summary>Starts the expeditions over (enemies and the party's HP back to full) while resets are left.</summary>
		[Rpc("parallel_expedition.reset")]
		private JsonNode ParallelExpeditionReset(RpcCall call)
		{
			long left = (long)Number(ParallelExpedition(call.Player), "remain_reset_count", 0);
			if (left <= 0)
				throw new RpcError(ErrorInvalidParams, "no resets left");
			call.Player.Remove("parallel_expedition");
			ParallelExpedition(call.Player)["remain_reset_count"] = left - 1;
			return call.Session("parallel_expedition");
		}

		/// <summary>A cleared expedition's money and items, once.</summary>
		[Rpc("parallel_expedition.receive_money")]
		private JsonNode ParallelExpeditionReceiveMoney(RpcCall call)
		{
			JsonObject info = ParallelExpedition(call.Player)["parallel_expeditions"]?[call.Long("parallel_expedition_idx", -1).ToString()] as JsonObject;
			if (info == null || !(bool)info["is_cleared"] || (bool)info["is_received_money"])
				throw new RpcError(ErrorInvalidParams, "nothing to receive");
			info["is_received_money"] = true;
			AddPossession(call.Player, "money", (long)Number(info, "reward_money", 0));
			foreach (var pair in (JsonObject)info["rewards"])
				AddItem(call.Player, pair.Key, (long)Number(pair.Value, "count", 1));
			return call.Session("parallel_expedition", "possession", "inventory");
		}

		[Rpc("parallel_expedition.start")]
		private JsonNode ParallelExpeditionStart(RpcCall call)
		{
			long index = call.Long("parallel_expedition_idx", -1);
			JsonObject info = ParallelExpedition(call.Player)["parallel_expeditions"]?[index.ToString()] as JsonObject;
			if (info == null || (bool)info["is_cleared"])
				throw new RpcError(ErrorInvalidParams, "no open expedition " + index);
			foreach (JsonNode id in (call.Params["party"] as JsonArray) ?? new JsonArray())
			{
				if (Number(call.Player["parallel_expedition"]["characters"][(string)id], "remain_hp", 1) <= 0)
					throw new RpcError(ErrorInvalidParams, (string)id + " is out of this expedition");
			}
			JsonObject battle = TableEntry("battle_table.json", "parallel_expedition_battles", e => Number(e, "parallel_expedition_index", -1) == index);
			JsonObject data = StartBattle(call, battle, "parallel_expedition_id");
			data["parallel_expedition"] = call.Player["parallel_expedition"].DeepClone();
			return data;
		}

		/// <summary>Keeps the party's and the enemies' HP left; a clear marks the expedition cleared (its money waits for receive_money).</summary>
		[Rpc("parallel_expedition.end")]
		private JsonNode ParallelExpeditionEnd(RpcCall call)
		{
			JsonObject started = StartedBattle(call, "parallel_expedition_id");
			JsonObject battle = BattleEntry((string)started["battle_id"]);
			JsonObject expedition = ParallelExpedition(call.Player);
			JsonObject info = (JsonObject)expedition["parallel_expeditions"][Number(battle, "parallel_expedition_index", 0).ToString()];
			bool isClear = call.Params["is_clear"] != null && (bool)call.Params["is_clear"];
			JsonObject characters = (JsonObject)expedition["characters"];
			foreach (var pair in (call.Params["party"] as JsonObject) ?? new JsonObject())
				characters[pair.Key] = new JsonObject { ["remain_hp"] = Number(pair.Value, "remain_hp", 0), ["charged_sp"] = new JsonArray() };
			foreach (var pair in (call.Params["enemies"] as JsonObject) ?? new JsonObject())
			{
				if (info["enemies"][pair.Key] is JsonObject enemy)
					enemy["remain_hp"] = isClear ? 0 : Number(pair.Value, "remain_hp", 0);
			}
			if (isClear)
				info["is_cleared"] = true;
			return call.Session("parallel_expedition");
		}
		#endregion
	}
}
