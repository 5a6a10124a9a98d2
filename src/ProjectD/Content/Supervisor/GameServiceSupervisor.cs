using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using Telreto.ProjectD.Content.Protos;



namespace Telreto.ProjectD.Content.Supervisor
{
	/// <summary>
	/// Cross platform의 게임서버 인터페이스에 대한 Supervisor
	/// </summary>
	public class GameServiceSupervisor : StaticSingleton<GameServiceSupervisor>, IBaseGameServices
    {
		/// <summary>
		/// The binding is static, so it is shared across the singleton. It is created once on the
		/// first TryPrepare and kept even if preparation fails.
		/// </summary>
		private static IBaseGameServices _binding = null;

		/// <summary>
		/// A second call returns true without preparing again.
		/// </summary>
		public bool TryPrepare()
		{
		    if (_binding != null)
		    {
		        return true;
		    }

		    _binding = new GooglePlayServiceBinding();
		    return _binding.TryPrepare();
		}

        /// <summary>
        /// 게임서버가 사용이되는지 + 인증 여부
        /// </summary>
        public bool Authenticated
		{
            get
            {
                if (_binding == null)
                {
                    return false;
                }

                return _binding.Authenticated;
            }
		}

        /// <summary>
        /// 게임서버와 인증된 나의 정보
        /// </summary>
        public ILocalUser LocalUser
		{
            get
            {
                if (_binding == null)
                {
                    return null;
                }

                return _binding.LocalUser;
            }
		}

        /// <summary>
        /// This returns an empty string when not prepared or not signed in, never null.
        /// </summary>
        public string UserID
        {
            get
            {
                if (Authenticated)
                {
                    return LocalUser.id;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// 게임 서버에 접속 요청. 성공시 해당 유저 정보 사용을 위해 인증 
        /// </summary>
        public void SignIn(Action<bool> onSigninResult)
        {
            // Before TryPrepare, this and the other forwarders below return silently and never
            // invoke their callbacks.
            if (_binding == null)
            {
                return;
            }

            _binding.SignIn(onSigninResult);
        }

        /// <summary>
        /// 접속 중인 게임 서버에서 Sign-Off
        /// </summary>
        public void SignOut()
        {
            if (_binding == null)
            {
                return;
            }

            _binding.SignOut();
        }

        /// <summary>
        /// 지정한 UserID들에 대한 게임 서버에서의 정보를 호출
        /// </summary>
        public void LoadUsers(string[] userIDs, Action<List<IUserProfile>> onUserProfilesLoaded)
		{
            if (_binding == null)
            {
                return;
            }

            _binding.LoadUsers(userIDs, onUserProfilesLoaded);
        }

        /// <summary>
        /// 캐싱된 모든 리더보드내 Ranker들의 정보를 호출
        /// </summary>
        public void LoadCachedRankerProfiles(Action<List<IUserProfile>> onUserProfilesLoaded)
        {
            if (_binding == null)
            {
                return;
            }

            _binding.LoadCachedRankerProfiles(onUserProfilesLoaded);
        }

        /// <summary>
        /// 게임서버 내의 모든 리더보드를 보여줌. 인증(Signin 완료) 되어있어야함.
        /// </summary>
        public void ShowAllLeaderboards()
        {
            if (_binding == null)
            {
                return;
            }

            _binding.ShowAllLeaderboards();
        }

        /// <summary>
        /// 게임서버 내의 특정 리더보드의 랭킹만 보여줌. 인증(Signin 완료) 되어있어야함.
        /// </summary>
        public void ShowLeaderboard(string leaderboardID, LeaderboardTime leaderboardTimeSpan)
        {
            if (_binding == null)
            {
                return;
            }

            _binding.ShowLeaderboard(leaderboardID, leaderboardTimeSpan);
        }

        /// <summary>
        /// 캐싱이 필요한 리더보드를 무조건 한번은 조회해서 캐싱을 한다.
        /// </summary>
        public void CachingLeaderboard(string[] leaderboardIDs, Action onCachingEnded)
        {
            if (_binding == null)
            {
                return;
            }

            _binding.CachingLeaderboard(leaderboardIDs, onCachingEnded);
        }

        /// <summary>
        /// 현재 세션에서 나의 리더보드에 점수를 제출합니다. 성공 후 해당하는 리더보드를 업데이트 하여 현재 나의 데이터 캐시 및 리더보드 캐시(15명)를 업데이트 합니다.
        /// </summary>
        public void ReportScore(string leaderboardID, long scoreValue, ReportScoreSucceed onReportSucceed, Action onFailed)
		{
            if (_binding == null)
            {
                return;
            }

            _binding.ReportScore(leaderboardID, scoreValue, onReportSucceed, onFailed);
		}

        /// <summary>
        /// 특정 리더보드에 대해서 나의 점수를 받아온다.
        /// </summary>
        public void LoadUserScore(string leaderboard, Action<long> onLoadedScore)
        {
            if (_binding == null)
            {
                return;
            }

            _binding.LoadUserScore(leaderboard, onLoadedScore);
        }

        /// <summary>
        /// preferCache == false 이면 서버에서 리더보드를 리퀘스트함. == true 이면 캐싱된 정보 중 해당 리더보드를 즉시 반환함.
        /// </summary>
        public void LoadUserScores(string leaderboardID, bool preferCache, LeaderboardScoreLoaded onLeaderboardLoaded, Action onFailed)
        {
            if (_binding == null)
            {
                return;
            }

            _binding.LoadUserScores(leaderboardID, preferCache, onLeaderboardLoaded, onFailed);
        }


        // **** Achievement 관련 ****  
        public void ShowAchievement()
        {
            if (_binding == null)
            {
                return;
            }

            _binding.ShowAchievement();
        }

        public void UnlockAchievement(string achievementID, Action<bool> onResult = null)
        {
            if (_binding == null)
            {
                return;
            }

            _binding.UnlockAchievement(achievementID, onResult);
        }

        public void IncrementAchievement(string achievementID, float delta, Action<bool> onResult = null)
        {
            if (_binding == null)
            {
                return;
            }

            _binding.IncrementAchievement(achievementID, delta, onResult);
        }

        public void LoadAchievements(Action<IAchievement[]> callBack)
        {
            if (_binding == null)
            {
                return;
            }

            _binding.LoadAchievements(callBack);
        }

        public bool IsUnlockedAchievement(string achievementID)
        {
            if (_binding == null)
            {
                return false;
            }

            return _binding.IsUnlockedAchievement(achievementID);
        }

        // ***** Save & Load *****
        public GPGSDataProto GPGSDataProto
        {
            get
            {
                if (_binding == null)
                {
                    return null;
                }

                return _binding.GPGSDataProto;
            }
        }

        /// <summary>
        /// 실행 시점에 따라서 즉시 세이브가 되지 않을 수 있음. 그렇다고 캐싱해뒀다가 선형으로 처리하면 최근 정보를 유지되지 않을 수 있음.
        /// </summary>
        public void SaveDataProto(GPGSDataProto proto, Action<bool> onResult)
        {
            if (_binding == null)
            {
                return;
            }

            _binding.SaveDataProto(proto, onResult);
        }

        public void LoadProtoData(Action<bool, GPGSDataProto> onProtoLoaded)
        {
            if (_binding == null)
            {
                return;
            }

            _binding.LoadProtoData(onProtoLoaded);
        }
    }
}
