using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// Window meta of the assault popup: the battle type it lists.
    /// </summary>
    public class AssaultWindowMetaModel : WindowMetaModel
    {
        public BattleType BattleType
        {
            get; set;
        }
    }
}
