namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// Window meta of an item detail popup: the item it shows.
    /// </summary>
    public class ItemWindowMetaModel : WindowMetaModel
    {
        public ItemModel ItemModel
        {
            get; set;
        }
    }
}
