using UnityEngine;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Pools
{
    /// <summary>
    /// Pool of one character proto's objects.
    /// </summary>
    public class CharacterPool : ObjectPool
    {
        public CharacterPool() : base()
        {
        }

        public void BindCharacterProto(CharacterProto charProto)
        {
            CharacterProto = charProto;
        }

        public CharacterProto CharacterProto { get; private set; }

        /// <summary>
        /// Same as ObjectPool's, under the parameter name the character manager passes.
        /// </summary>
        public override void BindPrefab(GameObject charPrefab)
        {
            base.BindPrefab(charPrefab);
        }

        /// <summary>
        /// Same as ObjectPool's, under the parameter names the character manager passes.
        /// </summary>
        public override bool TryAllocObject(string objectID, out GameObject charObject)
        {
            return base.TryAllocObject(objectID, out charObject);
        }
    }
}
