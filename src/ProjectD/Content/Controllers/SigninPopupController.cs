/*
 * Runs the sign-in popup as a chain of coroutines, each waiting on a callback from
 * GameServiceSupervisor. The chain signs in, then checks whether the account changed and clears
 * the local proto cache if so. It loads the proto from the cloud when none is held, records the
 * user id, loads achievements and asks for leaderboard caching. TryPrepare stores the result
 * callback and starts the chain at once when a user id is already stored; otherwise the sign-in
 * button starts it. Every outcome ends in _OnSigninResult, which reports to that callback and, on
 * success, moves to the tutorial or fades the cover and closes the window. The "_SigninLoading"
 * label shows the text key of the current step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Content.Supervisor;
using Telreto.ProjectD.Content.Configs;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content;
using Telreto.ProjectD.Content.Protos;
using Telreto.UI;

namespace Telreto.ProjectD.Content.Controllers
{
    public class SigninPopupController : WindowController
    {
        protected override WindowType       WindowType { get { return WindowType.NONE; } }

        /// <summary>
        /// Set by TryPrepare and called by _OnSigninResult with the outcome of a sign-in attempt;
        /// may be null, in which case nothing is notified.
        /// </summary>
        private System.Action<bool>         _onSigninResult                         = null;

        /// <summary>
        /// Tweener of the "_LoadingCover" panel; stays null when that panel is not found, and every
        /// use checks for null.
        /// </summary>
        private MRTweener                   _loadingCoverTweener                    = null;
        private UIView                      _otherGroup                             = null;

        protected override void _OnAwake()
        {
            UIPanel loadCoverPanel = null;
            if(TryFindFirstUIView<UIPanel>("_LoadingCover", out loadCoverPanel))
            {
                _loadingCoverTweener = loadCoverPanel.FindTweener();
            }

            // 로그인 버튼 클릭 바인딩
            BindButtonClickEvent("_SigninButton", _OnClickedSignin);
            // The git version is cut to at most six characters; Mathf.Min keeps Substring in range
            // for shorter strings, e.g. length 40 keeps the first 6 and length 4 keeps all 4.
            string versionCode = RunConfig.BUILD_GIT_VERSION;
            int trimSize = versionCode.Length;
            trimSize = Mathf.Min(trimSize, 6);
            versionCode = versionCode.Substring(0, trimSize);
            SetLabel("_BuildCodeLabel", string.Format("Version. {0}({1})", TrackedBundleVersion.Current.version, versionCode));
            // Starts with the button shown and the loading label hidden.
            _ShowPending(false);
        }

        /// <summary>
        /// The key is written only after sign-in and the proto load succeed, so its presence means
        /// an earlier sign-in got that far.
        /// </summary>
        private bool _HasLoginHistory()
        {
            return CryptoPlayerPrefs.HasKey("recent_authed_user_id");
        }
        
        /// <summary>
        /// Button and loading label are always toggled as opposites, so the button cannot start a
        /// second sign-in while one is pending.
        /// </summary>
        private void _ShowPending(bool isPending)
        {
            ChangeWidgetEnable("_SigninButton", !isPending);
            ChangeWidgetEnable("_SigninLoading", isPending);
        }

        /// <summary>
        /// Analytics sign-in is skipped when no supervisor instance exists.
        /// </summary>
        protected override void _OnOpenWindow()
        {
            if(GoogleAnalyticsSupervisor.Instance == null)
            {
                return;
            }
            GoogleAnalyticsSupervisor.Instance.Signin();
        }

        /// <summary>
        /// Replays the cover tween from its start, resets the widgets and stores the callback;
        /// always returns true. With a stored user id, sign-in starts right away without a click,
        /// so the callback must be set before that call.
        /// </summary>
        public bool TryPrepare(System.Action<bool> onSigninResult)
        {
            if(_loadingCoverTweener != null)
            {
                _loadingCoverTweener.ResetToBeginning();
                _loadingCoverTweener.PlayForward();
            }

            _ShowPending(false);

            _onSigninResult = onSigninResult;

            if(_HasLoginHistory() == true)
            {
                _OnClickedSignin();
            }

            return true;
        }
        
        private void _OnClickedSignin()
        {
            _ShowPending(true);
            StartCoroutine(_AsyncSigninProcess());
        }
        
        private IEnumerator     _AsyncSigninProcess()
        {
            GameServiceSupervisor gameService = GameServiceSupervisor.Instance;

            _ShowPending(true);

            // Captured by the lambda; yield return on the nested coroutine waits until
            // _AsyncSignin ends, by which time the callback has set it.
            bool signInSuccess = false;            
            SetLabelWithTextKey("_SigninLoading", "Signin.SigninStart");

            yield return StartCoroutine(_AsyncSignin((isSuccess) =>
            {
                signInSuccess = isSuccess;
            }));

            if(signInSuccess == false)
            {
                SetLabelWithTextKey("_SigninLoading", "Signin.SigninFailed");
                _OnSigninResult(false);
                yield break;
            }

            // Must run before the load step: for a different account it deletes the cached proto
            // string, which makes _AsyncLoadProto download instead of reporting the stale cache as
            // success.
            yield return StartCoroutine(_ValidateUserForCachingData());

            // 로컬에 저장된 데이터가 없다면
            if (gameService.GPGSDataProto == null)
            {
                // _AsyncLoadProto skips the download and reports success when the local cache key
                // still holds data.
                SetLabelWithTextKey("_SigninLoading", "Signin.LoadProtoFromCloud");
                bool loadCloud = false;
                yield return StartCoroutine(_AsyncLoadProto((isSuccess) =>
                {
                    loadCloud = isSuccess;
                }));

                if(loadCloud == false)
                {
                    SetLabelWithTextKey("_SigninLoading", "Signin.LoadProtoFromCloudFailed");
                    _OnSigninResult(false);
                    yield break;
                }
            }

            // Stored only once sign-in and proto load have succeeded, so the next TryPrepare signs
            // in automatically and the next account check compares against this id.
            CryptoPlayerPrefs.SetString("recent_authed_user_id", gameService.LocalUser.id);

            SetLabelWithTextKey("_SigninLoading", "Signin.LoadAchievements");
            // Achievements are loaded before _OnSigninResult checks the tutorial achievement.
            yield return StartCoroutine(_AsyncLoadLoadAchievements());

            string[] leaderboardIDs = new string[]
                {
                    RunConfig.GetLeaderboardID(RunGameMode.NORMAL)    //DistanceWorldR
                    , RunConfig.GetLeaderboardID(RunGameMode.INFINITE)  //SpeedmodeWorldR
                    , "YOUR_LEADERBOARD_ID_COIN"  //CoinMount
                };
            // The completion callback is empty, so success is reported without waiting for
            // leaderboard caching.
            gameService.CachingLeaderboard(leaderboardIDs, () =>
            {
            });

            _OnSigninResult(true);
        }

        /// <summary>
        /// Turns the callback-based SignIn into a coroutine by polling a flag every frame; it keeps
        /// waiting until the callback runs.
        /// </summary>
        private IEnumerator     _AsyncSignin(System.Action<bool> onResult)
        {
            bool pending = true;
            StaticSingleton<GameServiceSupervisor>.Instance.SignIn((isSuccess) =>
            {
                if(onResult != null)
                {
                    onResult(isSuccess);
                }
                // onResult runs before the flag is cleared, so the caller's captured result is set
                // by the time the wait ends.
                pending = false;
            }
                        );

            while(pending)
            {
                yield return null;
            }
        }

        //로컬에 로그인해본 기록이 없거나, 로그인 기록과 동일한 계정이라면 통과
        //로컬에 로그인했던 기록이 있다면 '계정 변경' 안내를 표시하고, 완료 시점까지 기다린 후 통과.
        private IEnumerator     _ValidateUserForCachingData()
        {
            // Read after a successful sign-in, when LocalUser holds the signed-in account.
            string curUserID = StaticSingleton<GameServiceSupervisor>.Instance.LocalUser.id;
            string prevUserID = CryptoPlayerPrefs.GetString("recent_authed_user_id", string.Empty);

            // 로컬에 이전 유저 정보가 없다면
            if(string.IsNullOrEmpty(prevUserID) == true)
            {
                yield break;
            }

            // Same account as last time keeps the local cache.
            if(curUserID.Equals(prevUserID) == true)
            {
                yield break;
            }

            // 다른 계정으로 로그인한다고 UI에 표시
            SetLabelWithTextKey("_SigninLoading", "Signin.NewAccount");

            // 새로운 계정에 대해서 로컬 저장소도 초기화 한다.
            CryptoPlayerPrefs.DeleteKey("local_proto_pref_key");

            // The one-second pause keeps the "Signin.NewAccount" text on screen before the next
            // step replaces it.
            yield return new WaitForSeconds(1f);
        }

        /// <summary>
        /// Uploads the cached proto string: an empty cache counts as success, a string that does
        /// not unmarshal counts as failure, otherwise the save callback's result is reported.
        /// </summary>
        private IEnumerator     _AsyncSaveProto(System.Action<bool> onResult)
        {
            string cachedProtoStr = CryptoPlayerPrefs.GetString("local_proto_pref_key", string.Empty);
            if(string.IsNullOrEmpty(cachedProtoStr) == true)
            {
                if(onResult != null)
                {
                    onResult(true);
                }
                yield break;
            }

            GPGSDataProto dataProto = GPGSDataProto.Unmarshall(cachedProtoStr);
            if(dataProto == null)
            {
                if(onResult != null)
                {
                    onResult(false);
                }
                yield break;
            }
            bool pending = true;
            bool isSaveSuccess = false;
			StaticSingleton<GameServiceSupervisor>.Instance.SaveDataProto(dataProto, (isSuccess) =>
            {
                pending = false;
                isSaveSuccess = isSuccess;
            });

            while(pending)
            {
                yield return null;
            }

            if(onResult != null)
            {
                onResult(isSaveSuccess);
            }
        }

        /// <summary>
        /// A non-empty cache is reported as success without downloading. A successful download is
        /// written to the cache, and defaults are filled in for runner positions that have none;
        /// the result is reported after the callback has run.
        /// </summary>
        private IEnumerator     _AsyncLoadProto(System.Action<bool> onResult)
        {
            string cachedDataStr = CryptoPlayerPrefs.GetString("local_proto_pref_key", string.Empty);

            bool isEmptyCache = string.IsNullOrEmpty(cachedDataStr);

            if(isEmptyCache == false)
            {
                if (onResult != null)
                {
                    onResult(true);
                }
                yield break;
            }
                        
            bool pending = true;
            bool isLoadSuccess = false;
            StaticSingleton<GameServiceSupervisor>.Instance.LoadProtoData((isSuccess, proto) =>
            {
                isLoadSuccess = isSuccess;

                // 다운로드에 성공하였다면?
                if (isSuccess == true)
                {
                    // 캐시에 넣는다.
                    CryptoPlayerPrefs.SetString("local_proto_pref_key", proto.ConvertToString());

                    // 캐릭터 포지션 설정 없는 경우 기본값 적용
                    string playerPos = string.Empty;
                    // Each position gets its default only when nothing is stored, so choices the
                    // player already made are kept.
                    if(PlayPrefsHelper.TryGetString(RunnerPositionType.FRONT.ToString(), out playerPos) == false)
                    {
                        PlayPrefsHelper.SetString(RunnerPositionType.FRONT.ToString(), "runner_001_kael");
                    }

                    if (PlayPrefsHelper.TryGetString(RunnerPositionType.MID.ToString(), out playerPos) == false)
                    {
                        PlayPrefsHelper.SetString(RunnerPositionType.MID.ToString(), "runner_004_allena");
                    }

                    if (PlayPrefsHelper.TryGetString(RunnerPositionType.TAIL.ToString(), out playerPos) == false)
                    {
                        PlayPrefsHelper.SetString(RunnerPositionType.TAIL.ToString(), "hero_025_markers");
                    }
                }

                pending = false;
            });

            while (pending)
            {
                yield return null;
            }

            if(onResult != null)
            {
                onResult(isLoadSuccess);
            }
        }

        /// <summary>
        /// Waits for the achievements callback; the loaded list itself is discarded.
        /// </summary>
        private IEnumerator     _AsyncLoadLoadAchievements()
        {
            bool pending = true;
            GameServiceSupervisor.Instance.LoadAchievements((achievements) =>
            {
                pending = false;
            });

            while(pending)
            {
                yield return null;
            }
        }


        /// <summary>
        /// On success, unlocks the tutorial achievement if needed, plays a sound and changes scene.
        /// On failure, the button is enabled again while the loading label stays visible to show
        /// the failure text. The stored callback is told in both cases.
        /// </summary>
        private void _OnSigninResult(bool isSuccess)
        {
            if(isSuccess == true)
            {
                // 튜토리얼용 성취도가 해금이 되어있지 않다면, 해금 처리
                if(GameServiceSupervisor.Instance.IsUnlockedAchievement("YOUR_ACHIEVEMENT_ID_TUTORIAL") == false)
                {
                    GameServiceSupervisor.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_TUTORIAL", null);
                }

                SoundPlayer.PlaySound("signin_succeed");
                _GoNextScene();
            }
            else
            {
                ChangeWidgetEnable("_SigninButton", true);
                ChangeWidgetEnable("_SigninLoading", true);
            }

            if (_onSigninResult != null)
            {
                _onSigninResult(isSuccess);
            }

        }

        /// <summary>
        /// With no tutorial play count stored, the tutorial scene loads; otherwise the cover fades
        /// out the popup.
        /// </summary>
        private void            _GoNextScene()
        {
            if(CryptoPlayerPrefs.HasKey("tutorial_played_count") == false)
            {
                AsyncSceneLoader.LoadLevel("Tutorial");
            }
            else
            {
                StartCoroutine(_AsyncLoadOutGame());
            }
        }

        /// <summary>
        /// Fades the cover from 0 to 1, hides "_OtherGroup" behind it, then fades back from 1 to 0
        /// and closes the window. Each wait treats the tweener as playing while its component is
        /// enabled; without a tweener both waits are skipped.
        /// </summary>
        private IEnumerator     _AsyncLoadOutGame()
        {
            if (_loadingCoverTweener != null)
            {
                _loadingCoverTweener.SetTweenAlpha(0f, 1f);
                _loadingCoverTweener.ResetToBeginning();
                _loadingCoverTweener.PlayForward();
            }

            while (_loadingCoverTweener != null && _loadingCoverTweener.enabled == true)
            {
                yield return null;
            }

            ChangeWidgetEnable("_OtherGroup", false);

            if (_loadingCoverTweener != null)
            {
                _loadingCoverTweener.SetTweenAlpha(1f, 0f);
                _loadingCoverTweener.ResetToBeginning();
                _loadingCoverTweener.PlayForward();
            }

            while (_loadingCoverTweener != null && _loadingCoverTweener.enabled == true)
            {
                yield return null;
            }

            CloseWindow();
        }
    }
}
