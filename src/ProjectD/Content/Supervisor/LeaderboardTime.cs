/*
 * Time spans a leaderboard can cover: all time, daily, weekly, or none.
 */
namespace Telreto.ProjectD.Content.Supervisor
{
	public enum LeaderboardTime
	{
		AllTime, Daily, Weekly, None
	}
}
