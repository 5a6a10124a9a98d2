// Stand-in for the tactics game's server (see GameServer.cs), part: the login methods (server.gateway,
// user.signup, user.signin, server.proto, user.load), the API test's dummy.dummy, a new player's state
// and the table archive.
using System;
using System.IO;
using System.Text.Json.Nodes;
using ICSharpCode.SharpZipLib.Zip;

namespace ProjectD.GameServer
{
	public partial class GameServer
	{
		/// <summary>The leader a new player starts with.</summary>
		public const string DefaultLeaderId = "hero_001_kael";

		/// <summary>(crc32(archive) << 8) + (version.json "version" & 0xFF), as the client computes it.</summary>
		public long ProtoVer { get; private set; }

		[Rpc("server.gateway", NeedsAuth = false)]
		private JsonNode Gateway(RpcCall call)
		{
			return new JsonObject();
		}

		/// <summary>The API test's call: the session key "dummy" holds what was sent, "server" the server that answered.</summary>
		[Rpc("dummy.dummy", NeedsAuth = false)]
		private JsonNode Dummy(RpcCall call)
		{
			return new JsonObject { ["dummy"] = call.Params.DeepClone(), ["server"] = BaseUrl };
		}

		[Rpc("user.signup", NeedsAuth = false)]
		private JsonNode Signup(RpcCall call)
		{
			string signinToken = Guid.NewGuid().ToString("N");
			AddPlayer(signinToken, NewPlayer(call.Str("device_guid")));
			return new JsonObject { ["signin_token"] = signinToken };
		}

		[Rpc("user.signin", NeedsAuth = false)]
		private JsonNode Signin(RpcCall call)
		{
			string signinToken = call.Str("signin_token");
			if (PlayerBySigninToken(signinToken) == null)
				throw new RpcError(ErrorRestart, "unknown signin_token");
			if (call.Long("proto_ver", -1) != ProtoVer)
				throw new RpcError(ErrorProtoVersion, "proto_ver " + call.Str("proto_ver") + " is not " + ProtoVer);
			return new JsonObject { ["auth_token"] = NewAuthToken(signinToken) };
		}

		[Rpc("server.proto", NeedsAuth = false)]
		private JsonNode Proto(RpcCall call)
		{
			var proto = new JsonObject { ["download_url"] = BaseUrl + "res/proto", ["proto_ver"] = ProtoVer };
			return new JsonObject { ["proto"] = proto };
		}

		/// <summary>Every session key of the player (keys starting with '_' are the server's own).</summary>
		[Rpc("user.load")]
		private JsonNode UserLoad(RpcCall call)
		{
			RefreshPossession(call.Player);
			RefreshSearch(call.Player);
			var data = new JsonObject();
			foreach (var pair in call.Player)
			{
				if (!pair.Key.StartsWith("_", StringComparison.Ordinal))
					data[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
			}
			return data;
		}

		/// <summary>A new player: the default leader, level 1, full AP, the store, searches and quests of the tables.</summary>
		private JsonObject NewPlayer(string deviceGuid)
		{
			var player = new JsonObject
			{
				["_device_guid"] = deviceGuid,
				["adventurer"] = new JsonObject
				{
					["id"] = Guid.NewGuid().ToString("N").Substring(0, 8),
					["name"] = "",
					["leader_id"] = DefaultLeaderId,
					["lv"] = 1,
					["exp"] = 0,
					["max_exp"] = AdventurerMaxExp(1),
					["max_lv"] = 30,
					["hero_max_lv"] = 30,
					["vip_lv"] = 0,
					["vip_exp"] = 0,
					["hard_open"] = false,
					["hard_open_lv"] = 4,
					["unlock_contents"] = new JsonArray(),
				},
				["possession"] = NewPossession(),
				["characters"] = new JsonObject { [DefaultLeaderId] = NewCharacter(DefaultLeaderId) },
				["inventory"] = NewInventory(),
				["normal_campaign"] = NewCampaign(),
				["hard_campaign"] = NewCampaign(),
				["ruins_assaults"] = NewAssaults("ruins_assault", "RUINS"),
				["colony_assaults"] = NewAssaults("colony_assault", "COLONY"),
				["store"] = NewStore(),
				["search"] = NewSearch(),
				["quests"] = NewQuests(),
				["exchange_log"] = new JsonArray(),
			};
			return player;
		}

		/// <summary>A starter pack: some of each item of item_table (memories of the characters not owned yet).</summary>
		private JsonObject NewInventory()
		{
			var inventory = new JsonObject();
			JsonArray items = Table("item_table.json")?["items"] as JsonArray;
			if (items == null)
				return inventory;
			foreach (JsonNode item in items)
			{
				string type = (string)item["type"] ?? "MEMORY";
				if (type == "MEMORY" && (string)item["target_char"] == DefaultLeaderId)
					continue;
				inventory[(string)item["item_id"]] = new JsonObject { ["count"] = type == "MEMORY" ? 10 : 3, ["type"] = type };
			}
			return inventory;
		}

		/// <summary>The exp an adventurer of that level needs for the next one.</summary>
		public static long AdventurerMaxExp(long lv)
		{
			return 100 * lv;
		}

		/// <summary>A character at level 1, star and rank of the table, its stats from character_table.</summary>
		public JsonObject NewCharacter(string charId)
		{
			JsonObject proto = CharacterProto(charId);
			double hp = Number(proto, "health_point", 100), attack = Number(proto, "attack_point", 10), defence = Number(proto, "defence_point", 5);
			var character = new JsonObject
			{
				["lv"] = 1,
				["exp"] = 0,
				["max_exp"] = 100,
				["rank"] = 1,
				["star"] = (long)Number(proto, "base_star", 1),
				["max_memory"] = 10,
				["battle_point"] = (long)(hp + attack * 5 + defence * 5),
				["stat"] = new JsonObject
				{
					["hp"] = hp,
					["attack"] = attack,
					["defence"] = defence,
					["hp_regen"] = 0,
					["critical_prob"] = 0.05,
					["critical_scale_add"] = 0.5,
					["dodge_prob"] = 0.05,
					["mind_point"] = 0,
				},
				["gears"] = NewGears(),
			};
			NewSkills(character, charId);
			return character;
		}

		/// <summary>The character_table entry of that character, or null.</summary>
		public JsonObject CharacterProto(string charId)
		{
			return TableEntry("character_table.json", "characters", "char_id", charId);
		}

		/// <summary>A number field of a table entry, or the default.</summary>
		public static double Number(JsonNode node, string name, double fallback)
		{
			JsonNode value = node == null ? null : node[name];
			return value == null || value.GetValueKind() != System.Text.Json.JsonValueKind.Number ? fallback : double.Parse(value.ToJsonString(), System.Globalization.CultureInfo.InvariantCulture);
		}

		private static JsonObject NewCampaign()
		{
			return new JsonObject
			{
				["progress"] = new JsonObject { ["world_map_idx"] = 0, ["spot_idx"] = 0 },
				// The client shows a spot playable once it is listed: the progress spot is, uncleared.
				["campaigns"] = new JsonObject { ["0"] = new JsonObject { ["0"] = NewSpot() } },
			};
		}

		/// <summary>The normal store sells each item of item_table with a price for one of it; the hidden store is empty.</summary>
		private JsonObject NewStore()
		{
			var products = new JsonObject();
			JsonArray items = Table("item_table.json")?["items"] as JsonArray;
			if (items != null)
			{
				foreach (JsonNode item in items)
				{
					if (item == null || item["price"] == null)
						continue;
					string id = "product_" + (products.Count + 1);
					products[id] = new JsonObject
					{
						["id"] = id,
						["item_id"] = (string)item["item_id"],
						["amount"] = 1,
						["price_type"] = "money",
						["price"] = (long)Number(item, "price", 0) * 2,
						["enabled"] = true,
					};
				}
			}
			Func<JsonObject, JsonObject> store = p => new JsonObject
			{
				["products"] = p,
				["renew_price_type"] = "cash",
				["renew_price"] = 20,
				["disappear_timer"] = null,
				["renew_timer"] = null,
				["renew_times"] = new JsonArray("6", "12", "18"),
			};
			return new JsonObject { ["normal"] = store(products), ["hidden"] = store(new JsonObject()) };
		}

		/// <summary>The four searches: normal ones for money (the single one free every 10 minutes), premium ones for cash.</summary>
		private static JsonObject NewSearch()
		{
			Func<string, long, long, long, JsonObject> search = (priceType, count, price, freeCount) => new JsonObject
			{
				["price_type"] = priceType,
				["count"] = count,
				["price"] = price,
				["free_cool_time"] = freeCount > 0 ? (long?)0 : null,
				["free_count"] = freeCount,
			};
			return new JsonObject
			{
				["search_normal_single"] = search("money", 1, 500, 1),
				["search_normal_multi"] = search("money", 10, 4500, 0),
				["search_premium_single"] = search("cash", 1, 100, 0),
				["search_premium_multi"] = search("cash", 10, 900, 0),
			};
		}

		/// <summary>One quest a quest_table entry, its type the id after the kind ("daily_search": search).</summary>
		private JsonObject NewQuests()
		{
			var quests = new JsonObject();
			JsonArray protos = Table("quest_table.json")?["quests"] as JsonArray;
			if (protos == null)
				return quests;
			foreach (JsonNode proto in protos)
			{
				string id = (string)proto["quest_id"];
				bool daily = id.StartsWith("daily", StringComparison.Ordinal);
				quests[id] = new JsonObject
				{
					["kind"] = daily ? "daily" : "continue",
					["type"] = id.Substring(id.IndexOf('_') + 1),
					["progress"] = daily ? 0 : 1,
					["max_progress"] = daily ? 3 : 5,
					["reward_money"] = 500,
					["reward_cash"] = daily ? 0 : 50,
				};
			}
			return quests;
		}

		/// <summary>Moves a quest's progress to what progress makes of it, up to its max_progress (the actions count in the methods that do them).</summary>
		private static void Progress(JsonObject player, string questId, Func<long, long> progress)
		{
			if (player["quests"]?[questId] is JsonObject quest)
				quest["progress"] = Math.Min(progress((long)Number(quest, "progress", 0)), (long)Number(quest, "max_progress", 0));
		}

		/// <summary>The archive the client downloads: the tables and version.json, zipped with fixed times.</summary>
		private byte[] BuildArchive()
		{
			var buffer = new MemoryStream();
			using (var zip = new ZipOutputStream(buffer))
			{
				zip.IsStreamOwner = false;
				var files = new System.Collections.Generic.List<string>();
				if (Directory.Exists(TablesDir))
					files.AddRange(Directory.GetFiles(TablesDir, "*.json"));
				if (File.Exists(Path.Combine(_resourcesDir, "version.json")))
					files.Add(Path.Combine(_resourcesDir, "version.json"));
				files.Sort(StringComparer.Ordinal);
				foreach (string file in files)
				{
					zip.PutNextEntry(new ZipEntry(Path.GetFileName(file)) { DateTime = new DateTime(2017, 1, 1) });
					byte[] bytes = File.ReadAllBytes(file);
					zip.Write(bytes, 0, bytes.Length);
					zip.CloseEntry();
				}
			}
			byte[] archive = buffer.ToArray();
			var crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
			crc.Update(archive);
			long version = 0;
			string versionFile = Path.Combine(_resourcesDir, "version.json");
			if (File.Exists(versionFile))
				version = (long)Number(JsonNode.Parse(File.ReadAllText(versionFile)), "version", 0);
			ProtoVer = (crc.Value << 8) + (version & 0xFF);
			return archive;
		}
	}
}
