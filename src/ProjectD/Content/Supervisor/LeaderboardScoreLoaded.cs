/*
 * Callback that receives the list of leaderboard scores once they are loaded.
 */
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace Telreto.ProjectD.Content.Supervisor
{
	public delegate void LeaderboardScoreLoaded(List<IScore> loadedDatas);
}
