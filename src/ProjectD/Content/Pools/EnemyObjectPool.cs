/*
 * Enemy pool type that adds nothing to the ObjectPool behaviour.
 */
using Telreto.ProjectD.Framework.Pools;

namespace Telreto.ProjectD.Content.Pools
{
    public class EnemyObjectPool : ObjectPool
    {
        public EnemyObjectPool() : base()
        {
        }
    }
}
