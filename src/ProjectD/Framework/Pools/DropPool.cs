using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Pools
{
    /// <summary>
    /// Pool of one drop proto's objects.
    /// </summary>
    public class DropPool : ObjectPool
    {
        public DropPool() : base()
        {
        }

        public void BindDropProto(DropProto dropProto)
        {
            DropProto = dropProto;
        }

        public DropProto DropProto { get; private set; }
    }
}
