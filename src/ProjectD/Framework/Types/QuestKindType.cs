/*
 * Groups the string values for the daily, continue and special quest kinds as constants.
 */
namespace Telreto.ProjectD.Framework.Types
{
    public class QuestKindType
    {
        public const string DAILY = "daily";
        public const string CONTINUE = "continue";
        public const string SPECIAL = "special";
	}
}
