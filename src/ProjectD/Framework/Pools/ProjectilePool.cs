/*
 * Extends ObjectPool with the projectile proto its clones belong to; allocating and freeing stay
 * those of ObjectPool.
 */
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Pools
{
    /// <summary>
    /// Pool of one projectile proto's objects.
    /// </summary>
    public class ProjectilePool : ObjectPool
    {
        public ProjectilePool() : base()
        {
        }

        public void BindProjectileProto(ProjectileProto projectileProto)
        {
            ProjectileProto = projectileProto;
        }

        /// <summary>
        /// Null until BindProjectileProto runs, the only method that sets it.
        /// </summary>
        public ProjectileProto ProjectileProto { get; private set; }
    }
}
