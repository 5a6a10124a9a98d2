using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SocialPlatforms;

using Telreto.UI;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Supervisor;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Configs;

namespace Telreto.ProjectD.Content.Controllers
{
	public class RunGameAppController : AppController
	{
		#region Variables
		[SerializeField]
		protected Transform _mapSpaceTransform;
		[SerializeField]
		protected Transform _worldSpaceTransform;
		[SerializeField]
		protected Transform _stageSpaceTransform;
		[SerializeField]
		protected EnemyManager _enemyManager;
		[SerializeField]
		protected RunnerManager _runnerManager;
		[SerializeField]
		protected DropManager _dropManager;
		[SerializeField]
		protected HurdleManager _hurdleManager;
		[SerializeField]
		protected MissionManager _missionManager;
		[SerializeField]
		protected MRTweener _stageFadeTweener;
		[SerializeField]
		private Font _usedFont;

		protected RunCameraController _cachedRunCamera;
		protected RunGamePad _runGamePad;
		protected RunGameInfoHUDController _runGameInfoHUDCtrl;
		protected HighlightBannerController _highlightBannerCtrl;
		protected RunGameExpModel _expModel;
		protected CloseProofWindowController _missionHUDCtrl;

		private bool _showStatistic;
		#endregion

		#region Properties
		// Runner Run Game의 경우 모든 모드에 RunnerTeam 시스템이 활성화 되기 때문에 런게임에 Mode에 대한 가이드가 정확하지 않습니다.
		// 따라서 일단은 노멀을 주로 하고 필요 시 각 모드 컨트롤러에서 오버라이드.
		protected virtual RunGameMode GameMode { get { return RunGameMode.NORMAL; } }
		#endregion

		#region XDAR.MonoScript
		protected override void _OnAwake()
		{
			BehaviourSingleton<TimeManager>.Instance.ClearInGameTimeScale();
			BehaviourSingleton<TimeManager>.Instance.DebugTimeScale = 1f;

			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			// RunnerTable 로드
			StaticSingleton<RunGameTableManager>.CreateInstance();

			// RunnerOutGameInfo 다시 로드
			BehaviourSingleton<RunnerOutGameInfo>.CreateInstance();

			// 게임 서비스 초기화.
			StaticSingleton<GameServiceSupervisor>.CreateInstance();

			BehaviourSingleton<GoogleAnalyticsSupervisor>.CreateInstance();
			BehaviourSingleton<AdSupervisor>.CreateInstance();

			if (_usedFont != null)
			{
				_usedFont.RequestCharactersInTexture("0123456789", 64);
			}
		}

		protected override IEnumerator _MakeScene(System.Action<StartState> onResult)
		{
			BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.GameStart();

			// EXP 정보 초기화 (친밀도 정보)
			_expModel = new RunGameExpModel();

			// 계정 정보 로드
			var accountModel = BehaviourSingleton<RunnerOutGameInfo>.Instance.AccountModel;

			// 게임 진행에 따라 변하는 정보를 통계. 연락처에서 주로 참조된다. (잔여 미션 갯수, 진행 스테이지, 데미지 타입 별, 타입별 적치 킬 수 등)
			StaticSingleton<InGameStatistics>.CreateInstance();
			StaticSingleton<InGameStatistics>.Instance.Initialize(GameMode, accountModel);

			Application.targetFrameRate = 60;

			if (_stageFadeTweener != null)
			{
				_stageFadeTweener.gameObject.SetActive(false);
			}

			var tableManager = StaticSingleton<RunGameTableManager>.Instance;
			if (tableManager.RunnerTable == null)
			{
				tableManager.LoadTables();
			}

			#region 맵 불러오고 설정하기.
			var mapPath = StaticSingleton<InGameStatistics>.Instance.GetMapPath();
			// Map 불러오기
			yield return StartCoroutine(_ChangeMap(mapPath));

			if (_mapSpaceTransform.childCount == 0)
			{
				onResult(StartState.FAILED);

				yield break;
			}

			while (_runnerManager.CurState.Equals(StartState.SUCCEEDED) == false)
			{
				yield return null;
			}
			#endregion

			_enemyManager.AddOnChangeState(_OnEnemyStateChanged);
			_runnerManager.AddOnAttack(_OnRunnerAttacked);

			_MakeRunners();

			_hurdleManager.BindTeamTransform(_runnerManager.TeamTransform);

			if (_missionManager != null)
			{
				var completeMissionCount = BehaviourSingleton<RunnerOutGameInfo>.Instance.GetCompleteMissionCount();
				var missionTable = StaticSingleton<RunGameTableManager>.Instance.MissionTable;
				var missionProto = missionTable.GetCurMissionProto(completeMissionCount);
				_missionManager.BindProto(missionProto);
			}

			_LoadRunGameUIs();

			#region 마무리 작업
			TimeManager.Resume();

			StaticSingleton<InGameStatistics>.Instance.BindInGameModels(_expModel, _runnerManager.RunnerTeamModel);
			_runnerManager.UpdateRunnerStats();

			_RefreshRentalCount();

			StartCoroutine(_OnStartStage());
			#endregion
		}

		private void _RefreshRentalCount()
		{
			var userInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;
			List<string> oldRunnerID = userInfo.GetRunnerIDs();
			
			foreach(var i in oldRunnerID)
			{
				if(userInfo.IsRentalRunner(i))
				{
					userInfo.TryUseRentRunner(i);
				}
			}
		}

		protected virtual void _MakeRunners()
		{
			// 러너 테이블 불러오기
			var runnerTable = StaticSingleton<RunGameTableManager>.Instance.RunnerTable;
			var runnerOutGameInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;

			var oldRunnerIDStack = runnerOutGameInfo.GetRunnerIDs();

			// 기존 러너가 있다면 데려온다.
			if (oldRunnerIDStack.Count != 0)
			{
				RunnerProto proto;
				
				foreach (var i in oldRunnerIDStack)
				{
					if (runnerTable.TryGetRunnerProto(i, out proto))
						_runnerManager.AddRunner(proto);
					else
					{
#if UNITY_EDITOR || DEBUG || UNITY_DEBUG_BUILD || UNITY_RELEASE_QA_BUILD
						Debug.LogWarning(string.Format("[RunGameAppController._MakeRunners()] 등록된 ID로 RunnerTable에서 러너 정보를 찾을 수 없습니다. ID = {0}", i));
#endif
					}
				}
			}
			// 없다면 기본 러너를 추가한다.
			else
			{
				_runnerManager.AddRunner(RunTest.Kael);
			}

			// 이 함수가 호출될 시점은 Ready 상태에서 "Go!"해서 시작할 시점이다.
			_runnerManager.StartMove();
		}

		protected override bool _TryMakeScene()
		{
			return true;
		}

		protected void _OnRunnerAttacked(AttackType attackType, bool isOverheat)
		{
			if (_missionManager != null)
			{
				_missionManager.OnRunnerAttack(attackType, isOverheat);
			}
		}

		protected void _OnEnemyStateChanged(EnemyController enemyController, EnemyState fromState, EnemyState toState)
		{
			if (_missionManager != null)
			{
				_missionManager.OnChangeEnemyState(enemyController, fromState, toState);
			}

			switch (toState)
			{
				case EnemyState.HIT:
					break;
				case EnemyState.DIE:
					var isLucky = _runnerManager.TryFirstRunnerDrawLucky();
					var luckyValue = isLucky ? 3 : 1;
					_dropManager.MakeDropMoney(enemyController.DropMoney * luckyValue
						, enemyController.transform.localPosition
						, StaticSingleton<InGameStatistics>.Instance.RunnerTeamSpeed);
					StaticSingleton<InGameStatistics>.Instance.AddScore(enemyController.Score * luckyValue);

					bool isLevelUp = false;
					float gainedExp = enemyController.FinalExp * _runnerManager.CurrentExpMultiplier();
					StaticSingleton<InGameStatistics>.Instance.IncreaseEnemyKill(enemyController.EnemyCategory);
					StaticSingleton<InGameStatistics>.Instance.AddExp(gainedExp, out isLevelUp);

					if (isLevelUp == true)
					{
						SoundPlayer.PlaySound("runner_levelup");
						_runnerManager.UpdateRunnerStats();
					}

					if (_highlightBannerCtrl != null)
					{
						if (isLucky)
						{
							_highlightBannerCtrl.PlayLucky(enemyController.EnemyModel.DefaultScore, enemyController.EnemyModel.Combo);
						}
						else
						{
							if (enemyController.EnemyModel.IsPunished)
							{
								// 징벌 처치
								_highlightBannerCtrl.PlayPunish(enemyController.EnemyModel.DefaultScore, enemyController.EnemyModel.Combo);
							}
							else if (enemyController.EnemyModel.IsOneKill)
							{
								// 원킬 처치
								_highlightBannerCtrl.PlayOneShot(enemyController.EnemyModel.DefaultScore);
							}
							else if (enemyController.EnemyModel.IsMaxCombo)
							{
								// 키루 처치 (Max 콤보)
								_highlightBannerCtrl.PlayMaxCombo(enemyController.EnemyModel.DefaultScore, enemyController.EnemyModel.Combo);
							}
							else
							{
								// 단일 처치
								_highlightBannerCtrl.PlayPreviewScore(enemyController.EnemyModel.DefaultScore, enemyController.EnemyModel.Combo);
							}
						}
					}
					break;
			}
		}

		private void _LoadRunGameUIs()
		{
			// 런 게임 뷰 조작에 관한 뷰 (ex. 게이지, 쿨다운, 러너 정보 등)
			if (UIRootWindowManager.TryOpenWindow("RunGame/UI/HUDs/GamePad", out _runGamePad))
			{
				var runnerModels = _runnerManager.GetRunnerModels();
				_runGamePad.BindRunnerModels(runnerModels);
			}

			// 런 게임 뷰에서 정보를 표시하는 뷰 (ex. 점수, 체력, 남은 거리 등)
			if (UIRootWindowManager.TryOpenWindow("RunGame/UI/HUDs/GameInfoHUD", out _runGameInfoHUDCtrl))
			{
				_runGameInfoHUDCtrl.SetGachaItems(StaticSingleton<InGameStatistics>.Instance.GachaedItems);
				_runGameInfoHUDCtrl.BindDocument("_ExpModel", _expModel);
				_runGameInfoHUDCtrl.BindDocument("_TeamModel", _runnerManager.RunnerTeamModel);
				_runGameInfoHUDCtrl.BindWindowManager(UIRootWindowManager);
				_runGameInfoHUDCtrl.ResetFadeOut();
			}

			// 하이라이팅 배너.
			if (UIRootWindowManager.TryOpenWindow("RunGame/UI/Popups/HighlightBannerPopup", out _highlightBannerCtrl))
			{
			}

			// 게임 결과 뷰
			RunGameResultPopupController tempResultPopupCtrl;
			if (UIRootWindowManager.TryLoadWindow("RunGame/UI/Popups/GameResultPopup", out tempResultPopupCtrl))
			{
			}

			// 미션에 의한 특전 관련
			SpecificResultPopupController tempSpecificResultPopupCtrl;
			if (UIRootWindowManager.TryLoadWindow("RunGame/UI/Popups/SpecificResultPopup", out tempSpecificResultPopupCtrl))
			{
			}

			//미션 정보
			if (_missionManager != null && UIRootWindowManager.TryOpenWindow("RunGame/UI/HUDs/MissionInfoHUD", out _missionHUDCtrl))
			{
				if (_missionManager.MissionModel != null)
				{
					_missionHUDCtrl.gameObject.SetActive(true);
					_missionHUDCtrl.BindDocument("_MissionModel", _missionManager.MissionModel);
				}
				else
				{
					_missionHUDCtrl.gameObject.SetActive(false);
				}
			}
		}

		private void _OnStageEnd(bool isClear)
		{
			var statistic = StaticSingleton<InGameStatistics>.Instance;

			_enemyManager.StopRegen();
			_hurdleManager.StopRegenHurdle();
			_runnerManager.EndStage();

			// 클리어 실패시
			if (!isClear)
			{
				StartCoroutine(_OnStageFinished(false));
			}
			// 클리어 성공시, 최종 스테이지 인 경우.
			else if (statistic.IsMaxStage)
			{
				// 업적 달성 여부 체크.
				_CheckStageClearAchievement(statistic.CurrentStage);
				StartCoroutine(_OnStageFinished(true));
			}
			// 스테이지 클리어, 다음 스테이지가 남은 경우.
			else
			{
				_CheckStageClearAchievement(statistic.CurrentStage);
				statistic.IncreaseStage();
				statistic.ClearStageSupplementStatistics();		// 이거 안하면 다음 스테이지로 넘어갈 때, 이전 스테이지의 이팩트가 있던 정보가 복사 됨. 여기 도달할 시점은 스테이지 클리어 밖에 없으므로, Perfect = false 없어도 항상 실행시켜 주자.

				StartCoroutine(_OnChangeStage());
			}
		}
		
		/// <summary>
		/// 스테이지 시작 시 달성 체크.
		/// </summary>
		/// <param name="stageNum">1부터 시작.</param>
		private void _CheckStageStartAchievement(int stageNum)
		{
			var statistic = StaticSingleton<InGameStatistics>.Instance;
			string achievementID = string.Empty;

			switch (stageNum)
			{
				case 1: // 1스테이지 진입.
					achievementID = "ACHIEVEMENT_STAGE1_ENTER";
					break;
				case 2: // 2스테이지 진입
					achievementID = "ACHIEVEMENT_STAGE2_ENTER";
					break;
				case 3: // 3스테이지 진입.
					achievementID = "ACHIEVEMENT_STAGE3_ENTER";
					break;
				case 4:	// 4스테이지.
					achievementID = string.Empty;
					break;
				case 5: // 5스테이지.
					achievementID = string.Empty;
					break;
			}

			if (!string.IsNullOrEmpty(achievementID))
			{
				StaticSingleton<GameServiceSupervisor>.Instance.UnlockAchievement(achievementID);
			}
		}

		private void _CheckStageClearAchievement(int stageNum)
		{
			var statistic = StaticSingleton<InGameStatistics>.Instance;

			if (stageNum == 2)
			{
				var attackCount = statistic.GetAttackTypeCount(AttackType.UP) + statistic.GetAttackTypeCount(AttackType.DOWN);
				if (attackCount == 0) StaticSingleton<GameServiceSupervisor>.Instance.UnlockAchievement("ACHIEVEMENT_STAGE2_NO_UP_DOWN_ATTACK");
			}

			if (statistic.IsPerfectCleared(stageNum))
			{
				string achievementID = string.Empty;
				switch (stageNum)
				{
					case 1:
						achievementID = "ACHIEVEMENT_STAGE1_PERFECT";
						break;
					case 2:
						achievementID = "ACHIEVEMENT_STAGE2_PERFECT";
						break;
					case 3:
						achievementID = "ACHIEVEMENT_STAGE3_PERFECT";
						break;
					case 4:
						achievementID = string.Empty;
						break;
					case 5:
						achievementID = string.Empty;
						break;
				}

				if (!string.IsNullOrEmpty(achievementID))
				{
					StaticSingleton<GameServiceSupervisor>.Instance.UnlockAchievement(achievementID);
				}
			}

			bool isFinalStage = stageNum.Equals(3);
			if (isFinalStage)
			{
				if (statistic.IsAllPerfectCleared()) StaticSingleton<GameServiceSupervisor>.Instance.UnlockAchievement("ACHIEVEMENT_ALL_PERFECT");

				if (statistic.GetAttackTypeCount(AttackType.SKILL) == 0) StaticSingleton<GameServiceSupervisor>.Instance.UnlockAchievement("ACHIEVEMENT_NO_SKILL");

				if (_runnerManager.AliveRunnerCount() == 3) StaticSingleton<GameServiceSupervisor>.Instance.UnlockAchievement("ACHIEVEMENT_ALL_RUNNERS_ALIVE");
			}

			if (statistic.GetStageEnemyKill(stageNum) == 0)
			{
				StaticSingleton<GameServiceSupervisor>.Instance.UnlockAchievement("ACHIEVEMENT_NO_ENEMY_KILL");
			}
		}

		protected IEnumerator _OnStageFinished(bool isClear)
		{
			StaticSingleton<InGameStatistics>.Instance.SetGameFinish(isClear);

			bool profileLoadComplete = false;
			var inst = StaticSingleton<GameServiceSupervisor>.Instance;

			// 칭호 & 순위 로드 (비동기처리)
			inst.LoadCachedRankerProfiles(
				(List<IUserProfile> loadedProfiles) =>
				{
					profileLoadComplete = true;
				});

			// 게임진행 HUD Deactive
			if (_runGameInfoHUDCtrl != null)
			{
				_runGameInfoHUDCtrl.PlayFadeOut();
			}

			// 미션 HUD Deactive
			if (_missionHUDCtrl != null)
			{
				var missionHideTweener = _missionHUDCtrl.GetComponent<MRTweener>();
				if (missionHideTweener != null)
				{
					missionHideTweener.ResetToBeginning();
					missionHideTweener.PlayForward();
				}
			}

			// 게임진행 컨트롤러 View Off
			if (_runGamePad != null)
			{
				var gamePadTweener = _runGamePad.GetComponent<MRTweener>();
				if (gamePadTweener != null)
				{
					gamePadTweener.ResetToBeginning();
					gamePadTweener.PlayForward();
				}
			}

			// 모든 동작이 Off될 때까지 대기
			if (_stageFadeTweener != null)
			{
				// FadeTweener가 끼어들 수 있도록 runner & drop item layer를 highlight layer로 올린다.
				_ChangeRunnerLayer("CharacterHighlight");

				_stageFadeTweener.gameObject.SetActive(true);
				_stageFadeTweener.PlayForward();
				_runGameInfoHUDCtrl.PlayFadeOut();

				yield return new WaitForSeconds(2.0f);
			}

			// 게임진행 컨트롤러 Hide 처리
			if (_runGamePad != null)
			{
				_runGamePad.gameObject.SetActive(false);
			}

			// 날아오는 적 및 드롭 아이템이 모두 사라질 때까지 대기한다.
			while (_enemyManager.EnemyCount != 0)
			{
				yield return new WaitForSeconds(0.5f);
			}

			// 모든 러너의 동작을 Off
			_runnerManager.StopMove();

			// 랭킹연동 정보 획득 대기
			while (profileLoadComplete == false)
			{
				yield return null;
			}

			// 게임 결과 창 연출
			RunGameResultPopupController resultPopupCtrl;
			if (UIRootWindowManager.TryOpenWindow("RunGame/UI/Popups/GameResultPopup", out resultPopupCtrl))
			{
				resultPopupCtrl.StartShowResult(isClear, _expModel, GameMode);
			}

			// 노말모드라면 계정정보에 누적.
			if (GameMode.Equals(RunGameMode.NORMAL))
			{
				// EXP 누적처리
				float gainedExp = StaticSingleton<InGameStatistics>.Instance.GetStageAccountExp();
				BehaviourSingleton<RunnerOutGameInfo>.Instance.AddAccountExp(gainedExp);
			}

			// 미션 보상 팝업 표시
			if (_missionManager != null)
			{
				_missionManager.TryReward();

				SpecificResultPopupController rewardPopup;
				if (UIRootWindowManager.TryOpenWindow("RunGame/UI/Popups/SpecificResultPopup", out rewardPopup))
				{
					if (_missionManager.MissionModel == null)
					{
						rewardPopup.HideWidget("_MissionModel", "Success");
					}
					else
					{
						rewardPopup.BindDocument("_MissionModel", _missionManager.MissionModel);
					}
					rewardPopup.BindDocument("_AccountModel", BehaviourSingleton<RunnerOutGameInfo>.Instance.AccountModel);
				}
			}
		}

		protected void _ChangeRunnerLayer(string layerName)
		{
			var layers = _stageSpaceTransform.GetComponentsInChildren<SortingLayerSetter>();
			foreach (var layer in layers)
			{
				if (string.IsNullOrEmpty(layerName))
				{
					// 꼬이지 않도록 초기화. (시작시는 frame delay 필요)
					layer.ResetInit();
				}
				else layer.SortingLayerName = layerName;
			}
			_dropManager.SetSortingLayerName(layerName);
			_hurdleManager.SetSortingLayerName(layerName);
		}

		private IEnumerator _OnChangeStage()
		{
			var statistic = StaticSingleton<InGameStatistics>.Instance;
			_CheckStageStartAchievement(statistic.CurrentStage);

			#region 배경 전환 및 파라미터 갱신
			if (_stageFadeTweener != null)
			{
				// FadeTweener가 끼어들 수 있도록 runner & drop item layer를 highlight layer로 올린다.
				_ChangeRunnerLayer("CharacterHighlight");

				_stageFadeTweener.gameObject.SetActive(true);
				_stageFadeTweener.PlayForward();

				yield return new WaitForSeconds(2.0f);
			}

			// 날아오는 적이 모두 사라질 때까지 대기한다.
			while (_enemyManager.EnemyCount != 0)
			{
				yield return new WaitForSeconds(0.5f);
			}
			#endregion

			#region 맵 로드
			// 맵 불러오기
			var mapPath = statistic.GetMapPath();
			var mapName = statistic.GetMapName();

			BehaviourSingleton<SoundPlayer>.Instance.PlayBGM(mapName);
			yield return StartCoroutine(_ChangeMap(mapPath));

			if (_stageFadeTweener != null)
			{
				_stageFadeTweener.PlayReverse();
			}

			yield return new WaitForSeconds(2.0f);

			// 스테이지 페이드 Tweener 비활성화
			if (_stageFadeTweener != null)
			{
				_stageFadeTweener.gameObject.SetActive(false);
				// FadeTweener를 끼어들일 수 있도록 다시 원복.
				_ChangeRunnerLayer(null);
			}
			#endregion

			_runnerManager.BeginStage(statistic.GetStageDistance(), _OnStageEnd);

			string stageName = statistic.GetCurrentStageName();
			if (_enemyManager.TryStartRegen(stageName, _runnerManager.TeamTransform.localPosition.x))
			{
			}

			// [2017.11.09] 1,2스테이지 때문에 스테이지 마다 장애물 허들을 끄려니 작업량과 위험 부담이 크다.
			if (statistic.IsHurdleActiveStage)
			{
				_hurdleManager.StartRegenHurdle(10.0f, 15.0f);
			}
		}

		protected IEnumerator _ChangeMap(string mapPath)
		{
			Transform prevMapTransform = null;
			if (_mapSpaceTransform.childCount > 0)
			{
				// 이전맵 보관
				prevMapTransform = _mapSpaceTransform.GetChild(0);
			}

			GameObject mapPrefab;
			if (BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(mapPath, out mapPrefab) == false)
			{
				yield break;
			}

			//* Clone map
			var mapTransform = CloningHelper.Clone(_mapSpaceTransform, mapPrefab.transform);
			if (mapTransform == null)
			{
				yield break;
			}

			var camera = mapTransform.Find("Camera");
			if (camera == null)
			{
				DestroyImmediate(mapTransform.gameObject);
				yield break;
			}
			var prevCameraPos = camera.localPosition;

			if (_cachedRunCamera == null)
			{
				_cachedRunCamera = camera.gameObject.AddComponent<RunCameraController>();
				_cachedRunCamera.BindTrackingTarget(_runnerManager.TeamTransform);
				// 원래 카메라는 모든 레이어를 봐야 하지만, UI 오브젝트와 일반 오브젝트와의 혼선을 방지하기 위해
				// RunAppController 하에 존재하는 동적 오브젝트들 중 UI layer 오브젝트는 카메라 인지를 해제한다.
				int ignoreMask = 0;
				ignoreMask |= 1 << (LayerMask.NameToLayer("UI") & 31);
				ignoreMask |= 1 << (LayerMask.NameToLayer("NGUI") & 31);
				ignoreMask |= 1 << (LayerMask.NameToLayer("Loading") & 31);
				_cachedRunCamera.WorldCamera.cullingMask = ~ignoreMask;

				_enemyManager.BindCamera(_cachedRunCamera.WorldCamera);
				_hurdleManager.BindCamera(_cachedRunCamera.WorldCamera);
			}
			else
			{
				_cachedRunCamera.transform.parent = camera.parent;
				DestroyImmediate(camera.gameObject);
			}

			if (prevMapTransform != null)
			{
				DestroyImmediate(prevMapTransform.gameObject);
			}

			var groundSlider = mapTransform.GetComponentInChildren<GroundSlider>();
			if (groundSlider != null)
			{
				groundSlider.BindCamera(_cachedRunCamera.WorldCamera, prevCameraPos);
			}

			var landscapeSlider = mapTransform.GetComponentInChildren<LandscapeSlider>();
			if (landscapeSlider != null)
			{
				landscapeSlider.BindCamera(_cachedRunCamera.WorldCamera, prevCameraPos);
			}
		}

		/// <summary>
		/// 게임 시작 시 1스테이지 시작에 대한 처리는 각 모드 별로 다를 수 있기 때문에 가변적으로 사용 가능해야 한다.
		/// </summary>
		protected virtual IEnumerator _OnStartStage()
		{
			_CheckStageStartAchievement(1);

			string curMapName = StaticSingleton<InGameStatistics>.Instance.GetMapName();
			BehaviourSingleton<SoundPlayer>.Instance.PlayBGM(curMapName);

			yield return new WaitForSeconds(1.0f);

			_runnerManager.BeginStage(StaticSingleton<InGameStatistics>.Instance.GetStageDistance(), _OnStageEnd);

			string stageName = StaticSingleton<InGameStatistics>.Instance.GetCurrentStageName();
			if (_enemyManager.TryStartRegen(stageName, _runnerManager.TeamTransform.localPosition.x))
			{
			}

			// [2017.11.09] 1,2스테이지 때문에 스테이지 마다 장애물 허들을 끄려니 작업량과 위험 부담이 크다.
			if (StaticSingleton<InGameStatistics>.Instance.IsHurdleActiveStage)
			{
				_hurdleManager.StartRegenHurdle(10.0f, 15.0f);
			}
		}

		public void Update()
		{
			if (_expModel != null)
			{
				_expModel.UpdateTime(Time.deltaTime);
			}

			if (_cachedRunCamera != null && _stageFadeTweener != null)
			{
				Vector3 tweenerPos = _stageFadeTweener.transform.localPosition;
				tweenerPos.x = _cachedRunCamera.transform.localPosition.x;
				_stageFadeTweener.transform.localPosition = tweenerPos;
			}

			base.Update();

			_UpdateGame();
		}

		void OnApplicationPause(bool paused)
		{
			if (paused == true)
			{
				BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.StopSession();
			}
			else
			{
				BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.StartSession();
			}
		}
		#endregion

		protected virtual void _UpdateGame()
		{

		}
	}
}
