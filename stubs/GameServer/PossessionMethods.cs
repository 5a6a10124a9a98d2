// Stand-in for the tactics game's server (see GameServer.cs), part: the player's possession (money,
// cash, AP that refills over real time, SP), possession.load and dummy.add_cash.
using System;
using System.Text.Json.Nodes;

namespace ProjectD.GameServer
{
	public partial class GameServer
	{
		/// <summary>Seconds for one AP to come back.</summary>
		public const int ApChargingDuration = 300;

		/// <summary>Now, in seconds since 1970.</summary>
		private static long Clock()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		private JsonObject NewPossession()
		{
			return new JsonObject
			{
				["money"] = 1000,
				["cash"] = 0,
				["ap"] = 30,
				["max_ap"] = 30,
				["ap_charge_amount"] = 30,
				["ap_charge_need_cash"] = 50,
				["ap_charging_duration"] = ApChargingDuration,
				["ap_charging_timer"] = null,
				["ap_full_timer"] = null,
				["ap_charge_count"] = 0,
				["max_ap_charge_count"] = 5,
				["max_money_exchange_count"] = 10,
				["money_exchange_count"] = 0,
				["money_exchange_need_cash"] = 10,
				["money_exchange_min_amount"] = 1000,
				["sp"] = 10,
				["max_sp"] = 10,
				["sp_charge_count"] = 0,
				["sp_charging_timer"] = null,
				["_ap_since"] = Clock(),
			};
		}

		/// <summary>Brings the AP up to now and sets its timers: one AP every ApChargingDuration seconds up to max_ap.</summary>
		public void RefreshPossession(JsonObject player)
		{
			JsonObject possession = (JsonObject)player["possession"];
			long now = Clock();
			long ap = (long)Number(possession, "ap", 0), maxAp = (long)Number(possession, "max_ap", 0);
			long since = (long)Number(possession, "_ap_since", now);
			if (ap >= maxAp)
			{
				possession["_ap_since"] = now;
				possession["ap_charging_timer"] = null;
				possession["ap_full_timer"] = null;
				return;
			}
			long gained = (now - since) / ApChargingDuration;
			ap = Math.Min(maxAp, ap + gained);
			since += gained * ApChargingDuration;
			possession["ap"] = ap;
			possession["_ap_since"] = ap >= maxAp ? now : since;
			long toNext = ApChargingDuration - (now - since);
			possession["ap_charging_timer"] = ap >= maxAp ? null : (double?)toNext;
			possession["ap_full_timer"] = ap >= maxAp ? null : (double?)(toNext + (maxAp - ap - 1) * ApChargingDuration);
		}

		/// <summary>Too little AP: the client's code for it (ApiErrorType.STATUS_NOT_ENOUGH_AP).</summary>
		public const int ErrorNotEnoughAp = -32092;

		/// <summary>Spends AP (ErrorNotEnoughAp when there is not enough); the refill counts from now if it was full.</summary>
		public void SpendAp(JsonObject player, long amount)
		{
			RefreshPossession(player);
			JsonObject possession = (JsonObject)player["possession"];
			long ap = (long)Number(possession, "ap", 0);
			if (ap < amount)
				throw new RpcError(ErrorNotEnoughAp, "not enough ap");
			possession["ap"] = ap - amount;
			RefreshPossession(player);
		}

		/// <summary>Adds (or with a negative amount spends) money, cash or sp; ErrorAlert when there is not enough.</summary>
		public static void AddPossession(JsonObject player, string key, long amount)
		{
			JsonObject possession = (JsonObject)player["possession"];
			long value = (long)Number(possession, key, 0) + amount;
			if (value < 0)
				throw new RpcError(ErrorAlert, "not enough " + key);
			possession[key] = value;
		}

		[Rpc("possession.load")]
		private JsonNode PossessionLoad(RpcCall call)
		{
			RefreshPossession(call.Player);
			return call.Session("possession");
		}

		/// <summary>The test shop: adds the cash asked for.</summary>
		[Rpc("dummy.add_cash")]
		private JsonNode AddCash(RpcCall call)
		{
			long cash = call.Long("cash");
			if (cash <= 0)
				throw new RpcError(ErrorInvalidParams, "cash must be positive");
			AddPossession(call.Player, "cash", cash);
			RefreshPossession(call.Player);
			return call.Session("possession");
		}
	}
}
