/*
 * Counts enemies by category twice: once as they appear and once as they are killed. Comparing the
 * summed totals tells whether every appearing enemy was killed.
 */
using System.Collections.Generic;


namespace Telreto.ProjectD.Content.Singletons
{
    public class EnemyStatistics
    {
        /// <summary>
        /// 스테이지 등장 몬스터 카운팅.
        /// </summary>
        private Dictionary<string, int> _totalEnemy = new Dictionary<string, int>();

        /// <summary>
        /// 전체 경과 몬스터 카운팅.
        /// </summary>
        private Dictionary<string, int> _killedEnemy = new Dictionary<string, int>();

        /// <summary>
        /// Compares only the sums across categories, so with no enemies at all (0 == 0) this
        /// returns true.
        /// </summary>
        public bool IsPerfectCleared()
        {
            return this.KilledEnemyCount() == this.TotalEnemyCount();
        }

        public int TotalEnemyCount()
        {
            int totalCount = 0;
            foreach (int count in this._totalEnemy.Values) {
                totalCount += count;
            }
            return totalCount;
        }

        public int KilledEnemyCount()
        {
            int totalCount = 0;
            foreach (int count in this._killedEnemy.Values)
            {
                totalCount += count;
            }
            return totalCount;
        }

        /// <summary>
        /// A new category is added at 0 and then incremented, so one call leaves it at 1.
        /// </summary>
        public void IncreaseEnemyTotalCount(string enemyCategory)
        {
            if (!this._totalEnemy.ContainsKey(enemyCategory)) {
                this._totalEnemy.Add(enemyCategory, 0);
            }
            this._totalEnemy[enemyCategory] += 1;
        }

        public void IncreaseEnemyKillCount(string enemyCategory)
        {
            if (!this._killedEnemy.ContainsKey(enemyCategory)) {
                this._killedEnemy.Add(enemyCategory, 0);
            }
            this._killedEnemy[enemyCategory] += 1;
        }

        /// <summary>
        /// Empties both counts, which makes IsPerfectCleared true again until an enemy is counted.
        /// </summary>
        public void Reset()
        {
            this._totalEnemy.Clear();
            this._killedEnemy.Clear();
        }
    }
}
