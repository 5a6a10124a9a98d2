using UnityEngine.SocialPlatforms;

namespace Telreto.ProjectD.Content.Supervisor
{
	/// <summary>
	/// instance of score is Score(class) 
	/// 에뮬레이터 자원 문제로 의심 되면 success 므로 알아서 판단 
	/// </summary>
	public delegate void ReportScoreSucceed(IScore score);
}
