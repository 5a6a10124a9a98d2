/*
 * Callback that carries the score total after a change.
 */
namespace Telreto.ProjectD.Content.Singletons
{
	public delegate void ScoreChanged(int totalScore);
}
