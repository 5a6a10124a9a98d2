/*
 * Implements the game-service interface on top of Google Play Games and Unity's Social API. It
 * keeps in-memory caches of user profiles, leaderboard rows, the local user's scores, achievements
 * and the last saved-game data. TryPrepare must run first: it activates the platform and sets the
 * cloud save file name that every save and load opens. Most calls then need a signed-in user and
 * return without calling back otherwise; SaveDataProto and LoadProtoData report false instead.
 * LoadUserScores is the one place that fills the ranking and user-score caches. ReportScore and
 * CachingLeaderboard call it, and LoadCachedRankerProfiles reads what it stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using Telreto.ProjectD.Content.Protos;

namespace Telreto.ProjectD.Content.Supervisor
{
	public class GooglePlayServiceBinding : IBaseGameServices
	{
	    /// <summary>
	    /// Set by TryPrepare. Until then _OpenSavedGame has no file name to open.
	    /// </summary>
	    private string _cloudDataFileName = null;

	    /// <summary>
	    /// Maps user ID to profile. Filled only by the network path of LoadUsers, and an entry is
	    /// never replaced once its ID is present.
	    /// </summary>
	    private Dictionary<string, IUserProfile> _cachedUserProfile = new Dictionary<string, IUserProfile>();
        /// <summary>
        /// Holds the last array from LoadAchievements, and IsUnlockedAchievement reads only this.
        /// </summary>
        private IAchievement[] _cachedAchievements;
	    /// <summary>
	    /// Number of rows requested in each leaderboard load from the server.
	    /// </summary>
	    private readonly int _rankingCacheCount = 15;
	    /// <summary>
	    /// Maps leaderboard ID to the local user's score. Updated only when a server load of that
	    /// board includes the local user among its rows.
	    /// </summary>
	    private Dictionary<string, IScore> _cachedUserScoreDict = new Dictionary<string, IScore>();
	    /// <summary>
	    /// Maps leaderboard ID to the rows of its last successful server load. A failed or empty
	    /// load leaves the previous entry in place.
	    /// </summary>
	    private Dictionary<string, List<IScore>> _cachedRankingDict = new Dictionary<string, List<IScore>>();

        /// <summary>
        /// Holds the last proto read by LoadProtoData or committed by SaveDataProto, and is exposed
        /// as GPGSDataProto.
        /// </summary>
        private GPGSDataProto _recentLoadedDataProto = null;

		public bool TryPrepare()
		{
		    // Saved games are enabled here so the save and load methods can open files. The
		    // configuration has to reach InitializeInstance before Activate runs.
		    var config =
		        new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder().EnableSavedGames().RequireGooglePlus().Build();
		    GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
		    GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
		    // Activate makes Play Games the platform behind Unity's Social calls, which
		    // Authenticated, SignIn, ReportScore and UnlockAchievement use.
		    GooglePlayGames.PlayGamesPlatform.Activate();

		    // With bundle identifier com.example.game the file becomes
		    // com.example.game.save_proto.
		    _cloudDataFileName = string.Format("{0}.save_proto", Application.bundleIdentifier);

		    return true;
        }

        /// <summary>
        /// Both this and LocalUser read Social.localUser, so they reflect Play Games only after
        /// TryPrepare has activated it.
        /// </summary>
        public bool Authenticated { get { return Social.localUser.authenticated; } }

        public ILocalUser LocalUser { get { return Social.localUser; } }

	    /// <summary>
	    /// Passes Social's authentication result straight to the caller and does not call
	    /// TryPrepare itself.
	    /// </summary>
	    public void SignIn(Action<bool> onSigninResult)
	    {
	        Social.localUser.Authenticate(isSuccess => { onSigninResult.Invoke(isSuccess); });
	    }

	    public void SignOut()
	    {
	        GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
	    }

        //본인은 Leaderboard가 없을 경우 캐시된 정보가 없어서 모든 User Profile을 읽어오기 시점에 하나씩 다 읽어와야 한다. 그래서 따로 Profile 정보 가져오는 API가 필요.
        //다만 근본 원인은 Leaderboard request가 네트웍 이슈등으로 실패한 경우이다.
        //프로필은 읽어왔는데 실패 or 캐시에 있는 케이스. 그렇다면 onUserProfilesLoaded 구현부에서 받은 배열을 바로 쓰지 말고 O(n^2)로 확인하여 cached 된 것이 있다면 대신 넣어줘야한다.
        public void LoadUsers(string[] userIDs, Action<List<IUserProfile>> onUserProfilesLoaded)
        {
            // Returns without invoking the callback when signed out.
            if (Authenticated == false)
            {
                return;
            }

            // The cache answers only when every ID is already cached, and a single miss sends the
            // whole array to the server. An empty array counts as all cached and yields an empty
            // list.
            bool allCached = true;
            foreach (var each in userIDs)
            {
                if (_cachedUserProfile.ContainsKey(each) == false)
                {
                    allCached = false;
                    break;
                }
            }

            if (allCached)
            {
                Log("LoadUser - Cached UserProfile Loaded");
                if (onUserProfilesLoaded != null)
                {
                    // The cached list follows the order of userIDs.
                    List<IUserProfile> userProfiles = new List<IUserProfile>();
                    foreach (var each in userIDs)
                    {
                        IUserProfile cachedUserProfile;
                        if (_cachedUserProfile.TryGetValue(each, out cachedUserProfile))
                        {
                            userProfiles.Add(cachedUserProfile);
                        }
                    }

                    onUserProfilesLoaded.Invoke(userProfiles);
                }
                return;
            }

            Log("LoadUser - UserProfile Load from PlayGameServices");
            // Network results are added to the cache only for new IDs. The callback gets the
            // server's array as returned, not merged with cached entries.
            GooglePlayGames.PlayGamesPlatform.Instance.LoadUsers(userIDs, loadedArr =>
		    {
		        foreach (var eachProfile in loadedArr)
		        {
		            string id = eachProfile.id;
                    if (_cachedUserProfile.ContainsKey(id) == false)
                    {
                        _cachedUserProfile.Add(id, eachProfile);
                    }
		        }
                if (onUserProfilesLoaded != null) onUserProfilesLoaded.Invoke(new List<IUserProfile>(loadedArr));
		    });
		}

        public void LoadCachedRankerProfiles(Action<List<IUserProfile>> onUserProfilesLoaded)
        {
            if (Authenticated == false)
            {
                return;
            }

            // With no leaderboard loaded yet, answers at once with an empty list instead of going
            // to the server.
            if (_cachedRankingDict == null ||
                _cachedRankingDict.Count == 0)
            {
                if (onUserProfilesLoaded != null)
                {
                    onUserProfilesLoaded.Invoke(new List<IUserProfile>());
                }

                return;
            }

            // Collects each distinct user ID across all cached boards, so boards with users u1,u2
            // and u2,u3 give u1,u2,u3. That list then goes through LoadUsers and its cache.
            List<string> cachedRankerIDs = new List<string>();
            foreach (var eachLeaderboard in _cachedRankingDict)
            {
                List<IScore> scores = eachLeaderboard.Value;
                foreach (var eachScore in scores)
                {
                    if (cachedRankerIDs.Contains(eachScore.userID) == false)
                    {
                        cachedRankerIDs.Add(eachScore.userID);
                    }
                }
            }

            LoadUsers(cachedRankerIDs.ToArray(), onUserProfilesLoaded);
        }

	    public void ShowAllLeaderboards()
	    {
            if (Authenticated == false)
            {
                return;
            }

	        Social.ShowLeaderboardUI();
	    }

	    public void ShowLeaderboard(string leaderboardID, LeaderboardTime leaderboardTimeSpan)
	    {
	        if (Authenticated == false)
	        {
	            return;
	        }

	        // Unknown values fall to the default branch and show the all-time view.
	        GooglePlayGames.BasicApi.LeaderboardTimeSpan timeSpan = GooglePlayGames.BasicApi.LeaderboardTimeSpan.AllTime;
            switch (leaderboardTimeSpan)
            {
                case LeaderboardTime.AllTime:
                default:
                    timeSpan = GooglePlayGames.BasicApi.LeaderboardTimeSpan.AllTime;
                    break;
                case LeaderboardTime.Weekly:
                    timeSpan = GooglePlayGames.BasicApi.LeaderboardTimeSpan.Weekly;
                    break;
                case LeaderboardTime.Daily:
                    timeSpan = GooglePlayGames.BasicApi.LeaderboardTimeSpan.Daily;
                    break;
            }

            GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardID, timeSpan, null);
        }

	    public void CachingLeaderboard(string[] leaderboardIDs, Action onCachingEnded)
	    {
	        // Boards are loaded one after another by _loadLeaderboard, not in parallel.
	        Queue<string> leaderboardIDQue = new Queue<string>(leaderboardIDs);
	        _loadLeaderboard(leaderboardIDQue, () =>
	        {
	            if (onCachingEnded != null)
	            {
	                onCachingEnded.Invoke();
	            }
	        });
	    }

        public void ReportScore(string leaderboardID, long scoreValue, ReportScoreSucceed onReportSucceed, Action onFailed)
	    {
            if (Authenticated == false)
            {
                return;
            }

            // After a successful report the board is reloaded from the server, bypassing the
            // cache, so both caches hold the new ranking before onReportSucceed runs.
            Social.ReportScore(scoreValue, leaderboardID, result =>
            {
                if (result)
                {
                    LoadUserScores(leaderboardID, false, scores =>
                    {
                        if (onReportSucceed != null)
                        {
                            IScore score = null;
                            // Passes the local user's cached score for this board. If the reload
                            // did not include the local user, this is the entry from an earlier
                            // load, or null when there is none.
                            if (_cachedUserScoreDict.TryGetValue(leaderboardID, out score))
                            {
                                onReportSucceed.Invoke(score);
                            }
                            else
                            {
                                onReportSucceed.Invoke(null);
                            }
                        }
                    }, () =>
                    {
                        // A failed reload is reported through onFailed even though the score
                        // report itself succeeded.
                        if (onFailed != null)
                        {
                            onFailed.Invoke();
                        }
                    });
                }
                else
                {
                    if (onFailed != null)
                    {
                        onFailed.Invoke();
                    }
                }
            });
        }

	    public void LoadUserScore(string leaderboardID, Action<long> onLoadedScore)
	    {
            if (Authenticated == false)
            {
                return;
            }

	        // A cached score is delivered at once and the server request below still runs. So
	        // onLoadedScore can be called twice, first with the cached value and then with the
	        // fresh one.
	        if (_cachedUserScoreDict != null)
	        {
                IScore cachedScore;
                if (_cachedUserScoreDict.TryGetValue(leaderboardID, out cachedScore))
                {
                    if (onLoadedScore != null)
                    {
                        onLoadedScore.Invoke(cachedScore.value);
                    }
                }
            }

            // Requests one player-centred row from the social collection over the weekly span. A
            // null response is reported as score 0.
            GooglePlayGames.PlayGamesPlatform.Instance.LoadScores(leaderboardID, GooglePlayGames.BasicApi.LeaderboardStart.PlayerCentered, 1/*1명의 리스트만 가져오기*/, GooglePlayGames.BasicApi.LeaderboardCollection.Social, GooglePlayGames.BasicApi.LeaderboardTimeSpan.Weekly, scoreData =>
            {
                if (onLoadedScore != null)
                {
                    if (scoreData == null)
                    {
                        onLoadedScore.Invoke(0);
                    }
                    else
                    {
                        onLoadedScore.Invoke(scoreData.PlayerScore.value);
                    }
                }
            });
        }

        public void LoadUserScores(string leaderboardID, bool preferCache, LeaderboardScoreLoaded onLeaderboardLoaded, Action onFailed)
	    {
            if (Authenticated == false)
            {
                return;
            }

	        // With preferCache a cached board is returned at once, and a cache miss falls through
	        // to the server request.
	        if (preferCache)
	        {
                List<IScore> cachedLeaderboards = new List<IScore>();
                if (_cachedRankingDict.TryGetValue(leaderboardID, out cachedLeaderboards))
                {
                    Log("LoadUserScores - Cached Ranking Loaded");
                    if (onLeaderboardLoaded != null)
                    {
                        // The list passed on is the same instance stored in the cache, so changes
                        // to it alter the cache.
                        onLeaderboardLoaded.Invoke(cachedLeaderboards);
                    }
                    return;
                }
	        }

            Log("LoadUserScores - Ranking Load from PlayGameServices");
            // Loads up to _rankingCacheCount rows centred on the local user from the public weekly
            // board.
            GooglePlayGames.PlayGamesPlatform.Instance.LoadScores(leaderboardID, GooglePlayGames.BasicApi.LeaderboardStart.PlayerCentered, _rankingCacheCount/*15명의 리스트만 가져오기*/, GooglePlayGames.BasicApi.LeaderboardCollection.Public, GooglePlayGames.BasicApi.LeaderboardTimeSpan.Weekly, scoreData =>
            {
                // A null or empty result goes to onFailed and leaves both caches as they were.
                if (scoreData == null ||
                    scoreData.Scores.Length == 0)
                {
                    if (onFailed != null)
                    {
                        onFailed.Invoke();
                    }
                }
                else
                {
                    Log("LoadUserScores - Loaded. ScoreCount:{0}", scoreData.Scores.Length);

                    List<IScore> scores = new List<IScore>(scoreData.Scores);
                    // Picks the local user's row by ID, if they are among the loaded rows.
                    IScore userScore = scores.Find(score => score.userID.Equals(LocalUser.id));
                    if (userScore != null)
                    {
                        if (_cachedUserScoreDict.ContainsKey(leaderboardID) == false)
                        {
                            _cachedUserScoreDict.Add(leaderboardID, userScore);
                        }
                        else
                        {
                            _cachedUserScoreDict[leaderboardID] = userScore;
                        }
                    }

                    if (_cachedRankingDict.ContainsKey(leaderboardID) == false)
                    {
                        _cachedRankingDict.Add(leaderboardID, scores);
                    }
                    else
                    {
                        _cachedRankingDict[leaderboardID] = scores;
                    }

                    if (onLeaderboardLoaded != null)
                    {
                        onLeaderboardLoaded.Invoke(scores);
                    }
                }
            });
        }

        /// <summary>
        /// Each board's success or failure callback starts the next one, so boards A then B load in
        /// order and onCachingEnded runs once after B. This needs a signed-in user: otherwise
        /// LoadUserScores returns without calling back, and the chain stops before onCachingEnded
        /// is reached.
        /// </summary>
        private void _loadLeaderboard(Queue<string> leaderboardIDQue, Action onCachingEnded)
	    {
	        if (leaderboardIDQue == null ||
	            leaderboardIDQue.Count <= 0)
	        {
	            if (onCachingEnded != null)
	            {
	                onCachingEnded.Invoke();
	            }

	            return;
	        }

            string leaderboardID = leaderboardIDQue.Dequeue();
	        LoadUserScores(leaderboardID, false, scores =>
	        {
	            _loadLeaderboard(leaderboardIDQue, onCachingEnded);
	        }, () =>
	        {
                _loadLeaderboard(leaderboardIDQue, onCachingEnded);
	        });
	    }

        public void ShowAchievement()
        {
            if (Authenticated == false)
            {
                return;
            }

            GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
        }

        public void UnlockAchievement(string achievementID, Action<bool> onResult = null)
        {
            if (Authenticated == false)
            {
                return;
            }

            // Unlocking reports progress 100, the completed value.
            Social.ReportProgress(achievementID, 100.0f, result =>
            {
                if (onResult != null)
                {
                    onResult.Invoke(result);
                }
            });
        }

        public void IncrementAchievement(string achievementID, float delta, Action<bool> onResult = null)
        {
            if (Authenticated == false)
            {
                return;
            }

            // The float delta is truncated to whole steps, so 2.7 sends 2 and 0.5 sends 0.
            GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(achievementID, (int)delta, result =>
            {
                if (onResult != null)
                {
                    onResult.Invoke(result);
                }
            });
        }

        public void LoadAchievements(Action<IAchievement[]> callBack)
        {
            if (Authenticated == false)
            {
                return;
            }

            GooglePlayGames.PlayGamesPlatform.Instance.LoadAchievements(achievements =>
            {
                // Stored for IsUnlockedAchievement before the callback runs.
                _cachedAchievements = achievements;

                if (callBack != null)
                {
                    callBack.Invoke(_cachedAchievements);
                }
            });
        }

        /// <summary>
        /// Answers from the cache only and does not check sign-in. It returns false until
        /// LoadAchievements has completed, and later unlocks are not seen until LoadAchievements
        /// runs again.
        /// </summary>
        public bool IsUnlockedAchievement(string achievementID)
        {
            if (_cachedAchievements == null)
            {
                return false;
            }

            IAchievement achievement = Array.Find(_cachedAchievements, (each) => each.id == achievementID);
            if (achievement == null)
            {
                return false;
            }

            return achievement.completed;
        }

        public GPGSDataProto GPGSDataProto   { get { return _recentLoadedDataProto; } }
        public void SaveDataProto(GPGSDataProto proto, Action<bool> onResult)
	    {
            // Unlike most methods here, a signed-out call still reports false to the caller.
            if (Authenticated == false)
            {
                if (onResult != null)
                {
                    onResult.Invoke(false);
                }
                return;
            }

            this._OpenSavedGame((status, loadedMetaData) =>
            {
                if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
                {
                    // The proto is serialized only after the file has opened successfully.
                    byte[] buffer =  proto.Marshall();

                    GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;

			        GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder builder = new GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder();
                    // Played time is the stored total plus whole seconds since app start, so a
                    // stored hour and 300.7 s of runtime give 1 h 5 min. The description records
                    // the local time of the save.
                    GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate updatedMetadata = builder
                        .WithUpdatedPlayedTime(loadedMetaData.TotalTimePlayed.Add(new TimeSpan(0, 0, (int)(Time.realtimeSinceStartup))))
                        .WithUpdatedDescription(string.Format("Saved at {0}", DateTime.Now.ToString()))
                        .Build();

                    savedGameClient.CommitUpdate(loadedMetaData, updatedMetadata, buffer, (saveResultState, gameMetaData) =>
                    {
                        if (saveResultState == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
                        {
                            // The cache refers to the caller's proto object, and is set only after
                            // the commit succeeds.
                            _recentLoadedDataProto = proto;

                            if (onResult != null)
                            {
                                onResult.Invoke(true);
                            }
                        }
                        else
                        {
                            if (onResult != null)
                            {
                                onResult.Invoke(false);
                            }
                        }
                    });
                }
                else
                {
                    if (onResult != null)
                    {
                        onResult.Invoke(false);
                    }
                }
            });
	    }

        public void LoadProtoData(Action<bool, GPGSDataProto> onProtoLoaded)
        {
            if (Authenticated == false)
            {
                if (onProtoLoaded != null)
                {
                    onProtoLoaded.Invoke(false, null);
                }
                return;
            }

            GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
            this._OpenSavedGame((status, loadedMetaData) =>
            {
                if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
                {
                    // Reads the bytes of the file just opened. A read failure reports false with
                    // no proto.
                    savedGameClient.ReadBinaryData((loadedMetaData), (readDataStatus, byteData) => {
                        if (readDataStatus != GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
                        {
                            if (onProtoLoaded != null)
                            {
                                onProtoLoaded.Invoke(false, null);
                            }
                            return;
                        }
                        // An empty save file counts as success and yields a new empty proto, as
                        // for a file never written.
                        if (byteData == null || byteData.Length == 0)
                        {
                            _recentLoadedDataProto = new GPGSDataProto();
                            if (onProtoLoaded != null)
                            {
                                onProtoLoaded.Invoke(true, _recentLoadedDataProto);
                            }
                        }
                        else
                        {
                            // The cache is set before the null check, so data that does not
                            // unmarshal clears the previously loaded proto and is reported as
                            // false.
                            GPGSDataProto protoData = GPGSDataProto.Unmarshall( byteData);
                            _recentLoadedDataProto = protoData;

                            if (protoData == null)
                            {
                                if (onProtoLoaded != null)
                                {
                                    onProtoLoaded.Invoke(false, protoData);
                                }
                            }
                            else
                            {
                                if (onProtoLoaded != null)
                                {
                                    onProtoLoaded.Invoke(true, protoData);
                                }
                            }
                        }
                    });

                }
                else
                {
                    // An open failure reports false and leaves the cached proto unchanged.
                    if (onProtoLoaded != null)
                    {
                        onProtoLoaded.Invoke(false, null);
                    }
                }
            });
        }

        private void _OpenSavedGame(Action<GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata> onLoadedData)
        {
            GooglePlayGames.BasicApi.SavedGame.ISavedGameClient _cachedSavedGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;

            // Opens the file named in TryPrepare, reading from the local cache or the network.
            // Conflicting versions are resolved by keeping the one with the longest play time,
            // which is the value SaveDataProto advances on each save.
            _cachedSavedGameClient.OpenWithAutomaticConflictResolution(_cloudDataFileName, GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork, GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy.UseLongestPlaytime, onLoadedData);
        }

        /// <summary>
        /// The body is empty, so the Log calls in this class produce no output.
        /// </summary>
        private void Log(string format, params object[] args)
        {
        }

        private void LogW(string format, params object[] args)
        {
        }

        private void LogE(string format, params object[] args)
        {
        }
    }
}
