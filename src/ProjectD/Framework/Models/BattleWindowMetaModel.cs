using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// Window meta of a battle info popup: the battle it shows.
    /// </summary>
    public class BattleWindowMetaModel : WindowMetaModel
    {
        public BattleProto BattleProto
        {
            get; set;
        }
    }
}
