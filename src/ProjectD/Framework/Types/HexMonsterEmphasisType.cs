namespace Telreto.ProjectD.Framework.Types
{
    /// <summary>
    /// Face IDs a monster shows at the start of a skill emphasis, passed as strings.
    /// </summary>
    public class HexMonsterEmphasisType
    {
        public const string main_angry = "main_angry";
        public const string main_happy = "main_happy";
    }
}
