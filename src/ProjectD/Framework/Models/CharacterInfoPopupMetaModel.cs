namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// Window meta of the character info popup: the character it shows.
    /// </summary>
    public class CharacterInfoPopupMetaModel : WindowMetaModel
    {
        public string CharID
        {
            get; set;
        }
    }
}
