using Telreto.ProjectD.Content.Models;

namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// Window meta of the store item view: the store item it shows.
    /// </summary>
    public class StoreItemWindowMetaModel : WindowMetaModel
    {
        public StoreItemModel StoreItemModel
        {
            get; set;
        }
    }
}
