using System.Collections.Generic;
using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Content.Interfaces
{
	/// <summary>
	/// The isLevelUp and predictLevel outputs have the same parameters, in the same order, as the
	/// ExpChanged delegate.
	/// </summary>
	public interface IGameExpBinding
	{
		/// <summary>
		/// exp delta 반영 후 RunnerStat 갱신
		/// </summary>
		void AddExpDelta(float expDelta, out bool isLevelUp, out int predictLevel);

		/// <summary>
		/// 인덱스에 해당하는 Exp 스탯 수치 반환
		/// </summary>
		float GetStatValue(RunnerStatType statType);

		/// <summary>
		/// Exp 스탯 리셋
		/// # 1. ExpStat 을 모두 제거 후 initValue 값으로 초기화
		/// # 2. stats 의 값으로 주어진 스탯 object 를 생성
		/// </summary>
		void ResetExp(List<RunnerStatType> stats, float initValue);
		/// <summary>
		/// Items are grouped per stat, and one stat may map to several purchase item types.
		/// </summary>
		void ResetExpItem(Dictionary<RunnerStatType, List<PurchaseItemType>> items);

		/// <summary>
		/// Applies delta to a single stat, unlike AddExpDelta, which takes no stat type.
		/// </summary>
		void _AddStatExpDelta(RunnerStatType type, float delta);
	}
}
