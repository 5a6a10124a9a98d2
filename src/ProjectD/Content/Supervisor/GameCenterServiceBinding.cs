/*
 * Implements IBaseGameServices over Unity's Social API. Most methods return silently, with no
 * callback, when the local user is not authenticated. Three in-memory caches are kept: user
 * profiles by ID, the local user's score per leaderboard, and the full score list per leaderboard.
 * LoadUserScores is the only path that fills the two score caches, and ReportScore, LoadUserScore,
 * CachingLeaderboard and LoadCachedRankerProfiles build on it. Achievements are cached as the
 * array from the last LoadAchievements, which IncrementAchievement and IsUnlockedAchievement read.
 * Cloud save and load only log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using Telreto.ProjectD.Content.Protos;

namespace Telreto.ProjectD.Content.Supervisor
{
    public class GameCenterServiceBinding : IBaseGameServices
    {
        /// <summary>
        /// Null until LoadAchievements completes, and while it is null IsUnlockedAchievement
        /// answers false for every ID.
        /// </summary>
        private IAchievement[] _cachedAchievements = null;
        private string _cloudDataFileName;
        /// <summary>
        /// Entries are only ever added, never replaced or removed, so a profile loaded once is
        /// reused for the lifetime of this object.
        /// </summary>
        private Dictionary<string, IUserProfile> _cachedUserProfile = new Dictionary<string, IUserProfile>();

        private readonly int _rankingCacheCount = 15;
        /// <summary>
        /// Keyed by leaderboard ID. Holds the local user's row from the most recent loaded list
        /// that contained it.
        /// </summary>
        private Dictionary<string, IScore> _cachedUserScoreDict = new Dictionary<string, IScore>();
        /// <summary>
        /// Keyed by leaderboard ID. Holds the whole score list from the latest non-empty load,
        /// replacing the previous list.
        /// </summary>
        private Dictionary<string, List<IScore>> _cachedRankingDict = new Dictionary<string, List<IScore>>();
        private GPGSDataProto _recentLoadedDataProto = null;

        public bool TryPrepare()
        {
            return true;
        }

        public bool Authenticated
        {
            get
            {
                return Social.localUser.authenticated;
            }
        }
        public ILocalUser LocalUser
        {
            get { return Social.localUser; }
        }

        /// <summary>
        /// onSigninResult is invoked without a null check, so callers must pass a delegate.
        /// </summary>
        public void SignIn(Action<bool> onSigninResult)
        {
            Social.localUser.Authenticate((bool isSuccess) =>
            {
                onSigninResult.Invoke(isSuccess);
            });
        }

        public void SignOut()
        {
            this.LogW("SIGN_OUT_NOT_SUPPORT");
        }

        /// <summary>
        /// Answers from the cache only when every requested ID is cached. A single miss sends the
        /// whole array to Game Center.
        /// </summary>
        public void LoadUsers(string[] userIDs, Action<List<IUserProfile>> onUserProfilesLoaded)
        {
            if (this.Authenticated == false)
            {
                return;
            }

            // An empty userIDs array counts as fully cached and produces an empty list.
            bool isCached = true;
            foreach (var id in userIDs)
            {
                if (this._cachedUserProfile.ContainsKey(id) == false)
                {
                    isCached = false;
                    break;
                }
            }

            if (isCached == true)
            {
                Log("LoadUser - Cached UserProfile Loaded");
                if (onUserProfilesLoaded != null)
                {
                    List<IUserProfile> profileList = new List<IUserProfile>();
                    // The cached path returns profiles in the same order as userIDs.
                    for (int i = 0; i < userIDs.Length; i++)
                    {
                        var id = userIDs[i];
                        IUserProfile loadedProfile;
                        if (this._cachedUserProfile.TryGetValue(id, out loadedProfile) == true)
                        {
                            profileList.Add(loadedProfile);
                        }
                    }
                    onUserProfilesLoaded.Invoke(profileList);
                }
            }
            else
            {
                Log("LoadUser - UserProfile Load from GameCenter");
                // The remote path hands back every cached profile, not only the requested ones.
                // For example, with A already cached and B, C requested, the callback receives A,
                // B and C in dictionary order.
                Social.LoadUsers(userIDs, (IUserProfile[] loadedArr) =>
                {
                    for (int i = 0; i < loadedArr.Length; i++)
                    {
                        IUserProfile profile = loadedArr[i];
                        string id = profile.id;

                        // An ID that is already cached keeps its older profile, and the freshly
                        // loaded one is dropped.
                        if (this._cachedUserProfile.ContainsKey(id) == false)
                        {
                            this._cachedUserProfile.Add(id, profile);
                        }
                    }

                    if (onUserProfilesLoaded != null)
                    {
                        onUserProfilesLoaded.Invoke(this._cachedUserProfile.Values.ToList());
                    }
                });
            }
        }

        /// <summary>
        /// Gathers the distinct user IDs across every cached leaderboard list and loads their
        /// profiles through LoadUsers, which may serve them from the profile cache.
        /// </summary>
        public void LoadCachedRankerProfiles(Action<List<IUserProfile>> onUserProfilesLoaded)
        {
            if (this.Authenticated == false)
            {
                return;
            }

            // Before any leaderboard has been cached, the callback still runs, with an empty list.
            if (this._cachedRankingDict == null || this._cachedRankingDict.Count == 0)
            {
                if (null != onUserProfilesLoaded)
                {
                    onUserProfilesLoaded.Invoke(new List<IUserProfile>());
                }
                return;
            }

            List<string> rankers = new List<string>();

            foreach (var item in this._cachedRankingDict)
            {
                var ranker = item.Value;
                foreach (var id in ranker)
                {
                    // Deduplicates so that a user ranked on several boards is requested only once.
                    if (rankers.Contains(id.userID) == false)
                    {
                        rankers.Add(id.userID);
                    }     
                }
            }

            LoadUsers(rankers.ToArray(), onUserProfilesLoaded);
        }

        public void ShowAllLeaderboards()
        {
            if (this.Authenticated == false)
            {
                return;
            }

            Social.ShowLeaderboardUI();
        }

        public void ShowLeaderboard(string leaderboardID, LeaderboardTime leaderboardTimeSpan)
        {
            if (this.Authenticated == false)
            {
                return;
            }

            // AllTime, and any value not listed below, map to TimeScope.AllTime through the shared
            // default label.
            TimeScope timeScopeMatching = TimeScope.AllTime;
            switch (leaderboardTimeSpan)
            {
                case LeaderboardTime.AllTime:
                default:
                    timeScopeMatching = TimeScope.AllTime;
                    break;
                case LeaderboardTime.Weekly:
                    timeScopeMatching = TimeScope.Week;
                    break;
                case LeaderboardTime.Daily:
                    timeScopeMatching = TimeScope.Today;
                    break;
            }

            GameCenterPlatform.ShowLeaderboardUI(leaderboardID, timeScopeMatching);
        }

        /// <summary>
        /// Turns the IDs into a queue that _loadLeaderboard consumes one by one. An empty array
        /// ends the chain at once. When not authenticated, LoadUserScores calls neither callback,
        /// so the chain stops and onCachingEnded is not invoked.
        /// </summary>
        public void CachingLeaderboard(string[] leaderboardIDs, Action onCachingEnded)
        {
            Queue<string> ids = new Queue<string>(leaderboardIDs);

            _loadLeaderboard(ids, () =>
            {
                if (onCachingEnded != null)
                {
                    onCachingEnded.Invoke();
                }
            });
        }

        /// <summary>
        /// After a successful report, the board is reloaded from Game Center with the cache
        /// bypassed. onReportSucceed then receives the local user's cached row for this board, or
        /// null if none has ever been cached. That row can come from an earlier load if the new
        /// list lacks the local user.
        /// </summary>
        public void ReportScore(string leaderboardID, long scoreValue, ReportScoreSucceed onReportSucceed, Action onFailed)
        {
            if (this.Authenticated == false)
            {
                return;
            }

            Social.ReportScore(scoreValue, leaderboardID,
                            result =>
                            {
                                if (result)
                                {
                                    LoadUserScores(leaderboardID, false, scores =>
                                    {
                                        if (onReportSucceed != null)
                                        {
                                            IScore score = null;
                                            if (this._cachedUserScoreDict.TryGetValue(leaderboardID, out score) == true)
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

        /// <summary>
        /// Reports 0 when no row for the local user is cached. Because onFailed is null, an empty
        /// load means onLoadedScore is never called.
        /// </summary>
        public void LoadUserScore(string leaderboardID, Action<long> onLoadedScore)
        {
            if (this.Authenticated == false)
            {
                return;
            }

            this.LoadUserScores(leaderboardID, false, (loaded) =>
            {
                IScore resultScore;
                long score = 0;

                if (this._cachedUserScoreDict.TryGetValue(leaderboardID, out resultScore) == true)
                {
                    score = resultScore.value;
                }

                if (onLoadedScore != null)
                {
                    onLoadedScore.Invoke(score);
                }
            }, null);
        }

        /// <summary>
        /// With preferCache true, a cached list is returned without contacting Game Center, and a
        /// cache miss falls through to the remote load.
        /// </summary>
        public void LoadUserScores(string leaderboardID, bool preferCache, LeaderboardScoreLoaded onLeaderboardLoaded, Action onFailed)
        {
            if (this.Authenticated == false)
            {
                return;
            }

            if (preferCache == true)
            {
                List<IScore> loadedScores = new List<IScore>();

                if (this._cachedRankingDict.TryGetValue(leaderboardID, out loadedScores) == true)
                {
                    Log("LoadUserScores - Cached Ranking Loaded");
                    if (onLeaderboardLoaded != null)
                    {
                        onLeaderboardLoaded.Invoke(loadedScores);
                    }
                    return;
                }
            }

            Log("LoadUserScores - Ranking Load from GameCenter");
            Social.LoadScores(leaderboardID, (IScore[] loadedScores) =>
            {
                // A null or empty result counts as failure and leaves both caches unchanged.
                if (loadedScores == null || loadedScores.Length == 0)
                {
                    if (onFailed != null)
                    {
                        onFailed.Invoke();
                    }
                }
                else
                {
                    List<IScore> loadedScore = new List<IScore>(loadedScores);
                    // If the local user is not in the list, the per-board user score keeps its
                    // previous value.
                    var myScore = loadedScore.Find((score) => score.userID.Equals(this.LocalUser.id));
                    if (myScore != null)
                    {
                        if (this._cachedUserScoreDict.ContainsKey(leaderboardID) == false)
                        {
                            this._cachedUserScoreDict.Add(leaderboardID, myScore);
                        }
                        else
                        {
                            this._cachedUserScoreDict[leaderboardID] = myScore;
                        }
                    }

                    // The new list always replaces the cached one, even when it differs in length
                    // from the earlier load.
                    if (this._cachedRankingDict.ContainsKey(leaderboardID) == false)
                    {
                        this._cachedRankingDict.Add(leaderboardID, loadedScore);
                    }
                    else
                    {
                        this._cachedRankingDict[leaderboardID] = loadedScore;
                    }

                    if (onLeaderboardLoaded != null)
                    {
                        onLeaderboardLoaded.Invoke(loadedScore);
                    }
                }
            });
        }

        /// <summary>
        /// Each step dequeues one ID and continues from either callback, so a failing board does
        /// not stop the rest. For example, [A, B] loads A, then B, then calls onCachingEnded once
        /// the queue is empty.
        /// </summary>
        private void _loadLeaderboard(Queue<string> leaderboardIDQue, Action onCachingEnded)
        {
            if (leaderboardIDQue == null || leaderboardIDQue.Count <= 0)
            {
                if (onCachingEnded != null)
                {
                    onCachingEnded.Invoke();
                }
                return;
            }

            string id = leaderboardIDQue.Dequeue();
            this.LoadUserScores(id, false, scores =>
            {
                _loadLeaderboard(leaderboardIDQue, onCachingEnded);
            }, () =>
            {
                _loadLeaderboard(leaderboardIDQue, onCachingEnded);
            });
        }

        public void ShowAchievement()
        {
            if (this.Authenticated == false)
            {
                return;
            }
        }

        /// <summary>
        /// Reports 100 percent progress, which marks the achievement complete in a single call.
        /// </summary>
        public void UnlockAchievement(string achievementID, Action<bool> onResult = null)
        {
            if (this.Authenticated == false)
            {
                return;
            }

            Social.ReportProgress(achievementID, 100f, (result) =>
            {
                if (onResult != null)
                {
                    onResult.Invoke(result);
                }
            });
        }

        /// <summary>
        /// Raises percentCompleted on the cached object by delta and reports the new total, so 40
        /// plus a delta of 25 reports 65. The cached value stays raised even if the report fails.
        /// An ID not found in the achievements means onResult is never called.
        /// </summary>
        public void IncrementAchievement(string achievementID, float delta, Action<bool> onResult = null)
        {
            if (this.Authenticated == false)
            {
                return;
            }

            if (this._cachedAchievements != null)
            {
                IAchievement achievement = Array.Find(this._cachedAchievements,
                    (IAchievement each) => each.id == achievementID);
                if (achievement != null)
                {
                    achievement.percentCompleted += delta;
                    achievement.ReportProgress((bool result) =>
                    {
                        if (onResult != null)
                        {
                            onResult.Invoke(result);
                        }
                    });
                }
            }
            else
            {
                // With no cache yet, achievements are loaded first. The lookup reads
                // _cachedAchievements, which LoadAchievements has just assigned before invoking
                // this callback.
                this.LoadAchievements((achieves) =>
                {
                    IAchievement achievement = Array.Find(this._cachedAchievements,
                           (IAchievement each) => each.id == achievementID);
                    if (achievement != null)
                    {
                        achievement.percentCompleted += delta;
                        achievement.ReportProgress((bool result) =>
                        {
                            if (onResult != null)
                            {
                                onResult.Invoke(result);
                            }
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Each load replaces the whole cached array.
        /// </summary>
        public void LoadAchievements(Action<IAchievement[]> callBack)
        {
            if (this.Authenticated == false)
            {
                return;
            }

            Social.LoadAchievements((IAchievement[] loadedAchieves) =>
            {
                this._cachedAchievements = loadedAchieves;

                if (callBack != null)
                {
                    callBack.Invoke(this._cachedAchievements);
                }
            });
        }

        /// <summary>
        /// Answers only from the cache, with no network call. False covers both "not loaded yet"
        /// and "ID not found".
        /// </summary>
        public bool IsUnlockedAchievement(string achievementID)
        {
            if (this._cachedAchievements == null)
            {
                return false;
            }

            IAchievement achievement = Array.Find(this._cachedAchievements, (IAchievement each) => each.id == achievementID);
            if (achievement == null)
            {
                return false;
            }

            return achievement.completed;
        }

        public GPGSDataProto GPGSDataProto
        {
            get
            {
                return this._recentLoadedDataProto;
            }
        }

        /// <summary>
        /// onResult is never invoked here.
        /// </summary>
        public void SaveDataProto(GPGSDataProto proto, Action<bool> onResult)
        {
            this.LogE("NOT_IMPLEMENT_iOS_SAVE_DATA_PROTO");
        }

        /// <summary>
        /// onProtoLoaded is never invoked, so callers waiting on it get no answer.
        /// </summary>
        public void LoadProtoData(Action<bool, GPGSDataProto> onProtoLoaded)
        {
            this.LogE("NOT_IMPLEMENT_iOS_LOAD_PROTO_DATA");
        }

        /// <summary>
        /// Discards its arguments. Together with LogW and LogE, every log call in this class has no
        /// effect.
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
