/*
 * Builds a damage summary popup: one bar per party member and up to five enemy bars, each sized
 * against the largest damage dealt. When the window is enabled, it reads the cached stage proto
 * and the bound character manager and wave model. It then fills two grids of cells and animates
 * each cell's number and progress bar over a time in proportion to its share of the maximum. Both
 * bind methods must be called before the window is enabled, because the fill reads their fields
 * straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;

namespace Telreto.ProjectD.Content.Controllers
{
    public class TotalDealGraphPopupController : WindowController
    {
        /// <summary>
        /// Source of per-object damage totals and of the largest total, which every bar is scaled
        /// against.
        /// </summary>
        private CharacterManager _charManager = null;
        /// <summary>
        /// Supplies the enemy list for the enemy grid; only its EnemyAssignList is read.
        /// </summary>
        private WaveModel _lastWaveModel = null;
        /// <summary>
        /// Tween time in seconds for the object that dealt the most damage; every other cell
        /// animates for a fraction of this.
        /// </summary>
        private readonly float _maxTweenDuration = 2.0f;
        
        public TotalDealGraphPopupController()
        {

        }
        
        protected override void _OnStartSucceeded()
        {
            BindButtonClickEvent("_CloseButton", CloseWindow);
        }
        
        public void BindCharacterManager(CharacterManager charManager)
        {
            _charManager = charManager;
        }

        public void BindLastWaveModel(WaveModel waveModel)
        {
            _lastWaveModel = waveModel;
        }
        
        protected override void _OnEnable()
        {
            ShowTotalDealGraph();
        }

        /// <summary>
        /// Rebuilds both grids from scratch on every call: old cells are cleared first, so calling
        /// it again never duplicates rows.
        /// </summary>
        public void ShowTotalDealGraph()
        {
            // cell flush
            ClearGridCell("_FriendlyDealCell");
            ClearGridCell("_EnemyDealCell");

            // get StageProto
            StageProto curStageProto = null;
            // With no cached stage proto, the grids stay empty because they were already cleared
            // above.
            if (!ModelManager.Instance.AppModel.TryLoadCachedStageProto(out curStageProto))
                return;
            
            // get max dealing
            float maxDealing = _charManager.BiggestDealing;
            
            // do friendlies
            var friendlyList = curStageProto.PartyMemberCharModels.Values.ToList();
            foreach (var eachInfo in friendlyList)
            {
                var cellController = AddGridCell<WindowController>("_FriendlyDealCell");
                _RefreshDealCell(cellController, eachInfo, maxDealing);
            }
            
            // do enemies
            // 보스 우선, 총합 딜량 기준 상위 5명으로 뽑기 (같은 타입이 스폰되어도 표기)
            List<EnemyInfo> totalEnemyList = _lastWaveModel.EnemyAssignList;
            // An enemy counts as a boss when any enemy entry of the stage's battle proto has the
            // same EnemySlot and is flagged IsBoss. A missing battle proto makes every enemy a
            // non-boss.
            Func<EnemyInfo, bool> bossCheck = (EnemyInfo info) => {
                BattleTable battleTable = TableManager.Instance.BattleTable;
                
                BattleProto battleProto;
                if (battleTable.TryGetProto(curStageProto.BattleID, out battleProto))
                {
                    foreach (BattleProto.EnemyInfo proto in battleProto.Enemies)
                    {
                        if (proto.EnemySlot.Equals(info.EnemySlot) && proto.IsBoss)
                        {
                            return true;
                        }
                    }
                }

                return false;
            };
            
            // Sorting on a bool puts true before false, so bosses come first and damage only
            // orders within each group: a boss with 100 damage is listed above a non-boss with
            // 900.
            totalEnemyList = totalEnemyList.OrderByDescending(info=>bossCheck(info)).ThenByDescending(info => _charManager.GetTotalDealing(info.ObjectID)).ToList();
            int showCount = 5;
            int counter = 0;

            // Entries are looked up by ObjectID rather than by type, so two spawns of the same
            // enemy take two rows.
            foreach (var eachEnemy in totalEnemyList)
            {
                if (counter >= showCount)
                    break;
                
                CharacterModel enemyModel;
                // An enemy missing from the stage's EnemyModels gets no cell and does not use up
                // one of the five slots.
                if (curStageProto.EnemyModels.TryGetValue(eachEnemy.ObjectID, out enemyModel))
                {
                    var cellController = AddGridCell<WindowController>("_EnemyDealCell");
                    _RefreshDealCell(cellController, enemyModel, maxDealing);
                    
                    counter++;
                }
            }

            // Apply RefreshGrid
            RefreshGrid("_FriendlyDealCell");
            // Grids are refreshed only after all cells are added, so each grid is laid out once.
            RefreshGrid("_EnemyDealCell");
        }

        /// <summary>
        /// Fills one cell: it binds the model and animates both the number and the bar from zero to
        /// this object's total.
        /// </summary>
        void _RefreshDealCell(WindowController cellController, CharacterModel charModel, float maxDealing)
        {
            float charTotalDealing = _charManager.GetTotalDealing(charModel.ObjectID);
            // Duration scales with the share of the maximum: with a maximum of 1000, a total of
            // 500 tweens for 2.0 × 500 / 1000 = 1.0 second.
            float tweenDuration = _maxTweenDuration * charTotalDealing / maxDealing;
            
            cellController.BindDocument("_CharModel", charModel);
            cellController.SetTweenLabel("_DealAmount", 0, (int)charTotalDealing, tweenDuration, "{0}");

            UIProgressBar progressBar = null;
            if (cellController.TryFindFirstUIView("_DealProgress", out progressBar))
            {
                progressBar.value = 0.0f;
                // The bar is reset to 0 first, so each enable replays the fill from empty up to
                // the same ratio used for the duration, for example 0.5.
                progressBar.TweenTo(charTotalDealing / maxDealing, tweenDuration, MREasingType.Linear);
            }
        }
    }
}
