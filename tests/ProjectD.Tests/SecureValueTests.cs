using System.Reflection;
using System.Text.Json.Nodes;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Types;
using UnityEngine.StandIn;
using Xunit;

namespace ProjectD.Tests
{
	public class SecureValueTests
	{
		[Fact]
		public void SecureIntInASavedProtoReadsBackAndATamperedOneReadsZero()
		{
			Engine.Reset();
			var data = new GPGSMutableData();
			data.AddMoney(1500);
			data.AddCash(20, 7);
			// Update reshuffles every key; the values must survive it.
			data.Update();
			JsonNode saved = JsonNode.Parse(GPGSDataProto.ConvertToString(data));

			// The masked copy no longer matches its checksum copy.
			saved["game_money"]["value"] = (int)saved["game_money"]["value"] ^ 0x100;
			saved["game_cash"]["free_value"]["check_sum"] = (int)saved["game_cash"]["free_value"]["check_sum"] ^ 1;

			var loaded = new GPGSMutableData();
			loaded.InitByProto(GPGSDataProto.Unmarshall(saved.ToJsonString()));
			Assert.Equal(0, loaded.GameMoney);
			Assert.Equal(7, loaded.TotalCash);
			Assert.Equal(5, loaded.GetAP(RunGameMode.NORMAL, false));

			// The value read as 0 is stored again under its keys, so money adds up from there.
			loaded.AddMoney(40);
			Assert.Equal(40, loaded.GameMoney);
		}

		[Fact]
		public void SecureFloatReadsBackAndDropsWritesOnceTampered()
		{
			Engine.Reset();
			var secure = new SecureFloat(2.5f);
			secure.Update();
			Assert.Equal(2.5f, secure.Value);

			// SecureFloat is never mapped, so the masked field is changed in place.
			FieldInfo masked = typeof(SecureFloat).GetField("_value", BindingFlags.Instance | BindingFlags.NonPublic);
			masked.SetValue(secure, (int)masked.GetValue(secure) ^ 1);

			// A write over a tampered value stores 0 instead; after that the value is whole again.
			secure.Value = 7f;
			Assert.Equal(0f, secure.Value);
			secure.Value = 7f;
			Assert.Equal(7f, secure.Value);

			masked.SetValue(secure, (int)masked.GetValue(secure) ^ 1);
			Assert.Equal(0f, secure.Value);
		}
	}
}
