/*
 * Extends a battle definition for a parallel expedition. TryApplyParallelExpedition rewrites
 * enemies and rewards from the given expedition info. The title and description are looked up in
 * the text table by the expedition index.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Tables;

namespace Telreto.ProjectD.Framework.Protos
{
	[Mappable]
	public class ParallelBattleProto : BattleProto
	{
		#region 필드
		[MappingField("parallel_expedition_index", MappingFieldOption.Required)]
		int _parallelExpeditionIndex;
		#endregion
		#region 프로퍼티
		public int ParallelExpeditionIndex => _parallelExpeditionIndex;
		#endregion
		#region 메서드
		public bool TryApplyParallelExpedition(ParallelExpeditionInfo parallelInfo)
		{
			if (parallelInfo == null)
				return false;

			// An enemy whose slot has no entry in ParallelEnemyDict keeps its current data.
			foreach (var enemy in _enemies)
			{
				ParallelExpeditionInfo.ParallelEnemyInfo enemyInfo = null;
				if (!parallelInfo.ParallelEnemyDict.TryGetValue(enemy.EnemySlot, out enemyInfo))
					continue;

				enemy.SetEnemyInfo(enemyInfo.CharID, enemyInfo.Level, enemyInfo.Rank, enemyInfo.Star);
			}

			// 리워드 변경
			_rewardInfo = new RewardInfo();
			// The old reward is dropped; a fresh RewardInfo filled from the expedition's money and
			// item ids takes its place.
			_rewardInfo.SetRewardInfo(parallelInfo.RewardMoney, parallelInfo.RewardItemIDs);
			return true;
		}
		#endregion

		public override string GetBattleTitle()
		{
			ParallelExpeditionTextProto proto;
			TextTable textProtoTable = BehaviourSingleton<TableManager>.Instance.TextTable;
			if (textProtoTable.TryGetParallelExpeditionTextProto(_parallelExpeditionIndex, out proto))
			{
				return proto.Title;
			}

			// Without a matching text entry the title falls back to a fixed pattern: index 3 gives
			// "PARALLEL_EXPEDITION_3".
			return string.Format("PARALLEL_EXPEDITION_{0}", _parallelExpeditionIndex);
		}

		public override TextProto[] GetBattleDescription()
		{
			ParallelExpeditionTextProto proto;
			TextTable textProtoTable = BehaviourSingleton<TableManager>.Instance.TextTable;
			if (textProtoTable.TryGetParallelExpeditionTextProto(_parallelExpeditionIndex, out proto))
			{
				return proto.Description;
			}
			// Unlike the title, the description has no fallback text and is null when no entry
			// matches.
			return null;
		}
	}
}
