/*
 * Event raised with the ID of an enemy that died and, optionally, where it died.
 */
using UnityEngine;

namespace Telreto.ProjectD.Content.Events
{
    /// <summary>
    /// 몬스터가 죽었을 때 던지는 이벤트
    /// </summary>
    public class EnemyDiedObjectEvent : ObjectEvent
    {
        /// <summary>
        /// Without a position the event reports Vector3.zero, so a receiver cannot tell this apart
        /// from a death at the origin.
        /// </summary>
        public EnemyDiedObjectEvent(string enemyCharID)
        {
            EnemyCharID = enemyCharID;
            Position = Vector3.zero;
        }

        public EnemyDiedObjectEvent(
            string enemyCharID,
            Vector3 diedPos)
        {
            EnemyCharID = enemyCharID;
            Position = diedPos;
        }

        public string EnemyCharID { get; private set; }
        public Vector3 Position { get; private set; }
    }
}
