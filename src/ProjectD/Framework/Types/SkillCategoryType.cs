/*
 * Holds the string constant for the attack skill category.
 */
namespace Telreto.ProjectD.Framework.Types
{
	public class SkillCategoryType
	{
		public const string ATTACK = "ATTACK";
	}
}
