/*
 * Callback on experience change that passes whether a level-up happened and the predicted level.
 */
namespace Telreto.ProjectD.Content.Singletons
{
	public delegate void ExpChanged(bool isLevelUp, int predictLevel);
}
