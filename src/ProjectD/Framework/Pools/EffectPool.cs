/*
 * Extends ObjectPool with the effect proto its clones belong to, so holders of the pool can read
 * that proto.
 */
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Pools
{
    /// <summary>
    /// Pool of one effect proto's objects.
    /// </summary>
    public class EffectPool : ObjectPool
    {
        public EffectPool() : base()
        {
        }

        public void BindEffectProto(EffectProto effectProto)
        {
            EffectProto = effectProto;
        }

        /// <summary>
        /// Null until BindEffectProto runs.
        /// </summary>
        public EffectProto EffectProto { get; private set; }
    }
}
