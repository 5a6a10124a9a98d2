/*
 * Feeds in-game events into a MissionModel built from a mission proto, and pays the mission's
 * rewards once the model reports completion. BindProto creates the model and subscribes three
 * InGameStatistics callbacks, which _OnDestroy removes. Runner attacks and enemy state changes
 * arrive through the public methods. Every handler returns early when no model is bound or the
 * mission is already complete, so progress stops changing after completion.
 */
using UnityEngine;

using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Content.Managers
{
    public class MissionManager : BaseManager
    {
        private MissionModel _currentModel = null;

        public MissionModel MissionModel { get => _currentModel; }

        protected override void _OnDestroy()
        {
            // Removes the same three handlers BindProto adds, and runs even if BindProto never
            // subscribed them.
            InGameStatistics.Instance.RemoveOnMoneyChanged(_OnMoneyChanged);
            InGameStatistics.Instance.RemoveOnScoreChanged(_OnScoreChanged);
            InGameStatistics.Instance.RemoveOnExpChanged(_OnLevelUp);
        }


        /// <summary>프로토타입과 연결합니다.</summary>
        public void BindProto(MissionProto proto)
        {
            // A null proto leaves any earlier model and subscriptions as they were.
            if (proto == null)
            {
                return;
            }

            _currentModel = new MissionModel(proto);

            InGameStatistics.Instance.AddOnMoneyChanged(_OnMoneyChanged);
            InGameStatistics.Instance.AddOnScoreChanged(_OnScoreChanged);
            InGameStatistics.Instance.AddOnExpChanged(_OnLevelUp);
        }

        /// <summary>러너 공격시 호출됩니다.</summary>
        public void OnRunnerAttack(AttackType attackType, bool isOverheat)
        {
            if (_currentModel == null) { return; }
            if (_currentModel.IsCompelte) { return; }

            _currentModel.Attack(attackType, isOverheat);            
        }

        /// <summary>적의 상태가 변경될 시 호출됩니다.</summary>
        public void OnChangeEnemyState(
            EnemyController enemyController,
            EnemyState fromState,
            EnemyState toState)
        {
            if (_currentModel == null) { return; }
            if (_currentModel.IsCompelte) { return; }

            // Only a change into DIE counts, and it passes on the hit type, combo and bonus the
            // enemy recorded.
            if (toState == EnemyState.DIE)
            {
                _currentModel.Kill(
                    enemyController.LastHitType,
                    enemyController.EnemyModel.Combo,
                    enemyController.EnemyModel.Bonus);
            }
        }

        /// <summary>점수가 변경될 시 호출됩니다.</summary>
        private void _OnScoreChanged(int score)
        {
            if (_currentModel == null) { return; }
            if (_currentModel.IsCompelte) { return; }

            // Distance is read from InGameStatistics on each score change; the model gets no
            // separate distance event.
            _currentModel.SetDistance(
                InGameStatistics.Instance.RunDistance);

            _currentModel.SetScore(score);
        }

        /// <summary>돈이 변경될 시 호출됩니다.</summary>
        private void _OnMoneyChanged(int money)
        {
            if (_currentModel == null) { return; }
            if (_currentModel.IsCompelte) { return; }

            _currentModel.SetMoney(money);
        }

        /// <summary>레벨이 오를 시 호출됩니다.</summary>
        private void _OnLevelUp(bool levelUp, int level)
        {
            if (_currentModel == null) { return; }
            if (_currentModel.IsCompelte) { return; }
            // Experience changes that don't raise the level are ignored.
            if (levelUp == false) { return; }

            _currentModel.SetLevelUp(level);
        }

        /// <summary>보상을 지급합니다.</summary>
        public bool TryReward()
        {
            if (_currentModel == null) { return false; }
            // No reward is paid unless a model exists and reports complete. Once it does, game
            // money, cash and AP are credited and the mission ID is recorded as completed.
            if (_currentModel.IsCompelte == false) { return false; }

            RunnerOutGameInfo.Instance.AddGameMoney(_currentModel.RewardGameMoney);
            RunnerOutGameInfo.Instance.AddCash(_currentModel.RewardCash, false);
            RunnerOutGameInfo.Instance.AddNormalAP(_currentModel.RewardAp, true);
            RunnerOutGameInfo.Instance.AddCompleteMissionID(_currentModel.MissionID);
            return true;
        }
    }
}
