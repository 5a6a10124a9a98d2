/*
 * An ObjectPool of titan clones that also carries the titan proto they belong to.
 */
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Pools
{
    /// <summary>
    /// Pool of one titan proto's objects.
    /// </summary>
    public class TitanPool : ObjectPool
    {
        public TitanPool() : base()
        {
        }

        public void BindTitanProto(TitanProto titanProto)
        {
            TitanProto = titanProto;
        }

        /// <summary>
        /// Null until BindTitanProto is called; a later call replaces the proto.
        /// </summary>
        public TitanProto TitanProto { get; private set; }
    }
}
