using System.Collections.Generic;

namespace Telreto.ProjectD.Content.Supervisor
{
	/// <summary>
	/// Platform game services. Most operations report their outcome through callbacks rather than
	/// return values.
	/// </summary>
	public interface IBaseGameServices
	{
		/// <summary>
		/// 초기화 시도 메소드
		/// </summary>
		/// <returns>초기화 실패시 false </returns>
		bool TryPrepare();

		/// <summary>
		/// 로그인 여부 체크
		/// </summary>
		bool Authenticated { get; }

		/// <summary>
		/// 로그인 유저 정보 반환
		/// </summary>
		UnityEngine.SocialPlatforms.ILocalUser LocalUser { get; }

		/// <summary>
		/// 로그인
		/// </summary>
		void SignIn(System.Action<bool> onSigninResult);

		/// <summary>
		/// 로그아웃
		/// </summary>
		void SignOut();

		/// <summary>
		/// 다른 유저의 정보를 로드
		/// </summary>
		void LoadUsers(string[] userIDs, System.Action<List<UnityEngine.SocialPlatforms.IUserProfile>> onUserProfilesLoaded);

		/// <summary>
		/// 유저 프로필을 캐싱 된 데이터로 가져옴
		/// </summary>
		void LoadCachedRankerProfiles(System.Action<List<UnityEngine.SocialPlatforms.IUserProfile>> onUserProfilesLoaded);

		/// <summary>
		/// Opens every leaderboard at once, unlike ShowLeaderboard, which targets a single id.
		/// </summary>
		void ShowAllLeaderboards();

		/// <summary>
		/// 리더보드 UI를 표시
		/// </summary>
		/// <param name="leaderboardID">기본 대시보드로 이동하려면 null</param>
		void ShowLeaderboard(string leaderboardID, LeaderboardTime leaderboardTimeSpan);


		/// <summary>
		/// 게임 시작 시, 리더보드 데이터 캐싱을 위해 리더보드 ID 배열 제공
		/// </summary>
		void CachingLeaderboard(string[] leaderboardIDs, System.Action onCachingEnded);

		/// <summary>
		/// 스코어를 보고하려면 호출
		/// </summary>
		void ReportScore(string leaderboardID, long scoreValue, ReportScoreSucceed onReportSucceed, System.Action onFailed);

		/// <summary>
		/// 유저의 최고 기록을 로드
		/// </summary>
		void LoadUserScore(string leaderboard, System.Action<long> onLoadedScore);

		/// <summary>
		/// 다른 사람들의 데이터를 로드하기 위해 호출
		/// </summary>
		void LoadUserScores(string leaderboardID, bool preferCache, LeaderboardScoreLoaded onLeaderboardLoaded, System.Action onFailed);
		
		/// <summary>
		/// Shows the achievement UI. It takes no id, unlike the unlock and increment calls.
		/// </summary>
		void ShowAchievement();

		/// <summary>
		/// onResult defaults to null, so a caller may ignore whether the unlock succeeded.
		/// </summary>
		void UnlockAchievement(string achievementID, System.Action<bool> onResult = null);

		/// <summary>
		/// delta is a float step toward the achievement. onResult is optional and defaults to null.
		/// </summary>
		void IncrementAchievement(string achievementID, float delta, System.Action<bool> onResult = null);

		/// <summary>
		/// 도전과제
		/// </summary>
		void LoadAchievements(System.Action<UnityEngine.SocialPlatforms.IAchievement[]> callBack);

		/// <summary>
		/// 도전과제가 해금됐는지 여부
		/// </summary>
		bool IsUnlockedAchievement(string achievementID);

		/// <summary>
		/// GPGS 서버에 유저 데이터를 json 으로 관리하고 있을때 
		/// </summary>
		Content.Protos.GPGSDataProto GPGSDataProto { get; }

		/// <summary>
		/// 파운틴 멀티세이브 사용하여 
		/// </summary>
		void SaveDataProto(Protos.GPGSDataProto proto, System.Action<bool> onResult);

		/// <summary>
		/// The bool arrives alongside the proto; check it before using the proto.
		/// </summary>
		void LoadProtoData(System.Action<bool, Protos.GPGSDataProto> onProtoLoaded);

	}
}
