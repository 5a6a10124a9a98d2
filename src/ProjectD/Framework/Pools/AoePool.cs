using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Pools
{
    /// <summary>
    /// Pool of one area of effect proto's objects.
    /// </summary>
    public class AoePool : ObjectPool
    {
        public AoePool() : base()
        {
        }

        public void BindAreaOfEffectProto(AoeProto aoeProto)
        {
            AoeProto = aoeProto;
        }

        public AoeProto AoeProto { get; private set; }
    }
}
