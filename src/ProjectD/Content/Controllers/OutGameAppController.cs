/*
 * Runs the out-game login as a state machine, then builds the lobby scene. _OnStart polls every
 * half second and sends the current LoginPhase to one handler. Each handler first sets PENDING, so
 * later polls do nothing while its API call or download is in flight; the callback then picks the
 * next phase. The usual path is SELECT_SERVER, GATEWAY, SIGN_IN, PROTO_LOAD, USER_DATA_LOAD,
 * COMPLETE, with detours through SIGN_UP and PROTO_UPDATE. A call whose error handler is empty
 * leaves the phase at PENDING. Once COMPLETE is reached, the base start runs and _TryMakeScene
 * clones the lobby map and wires its camera, sliders, menu and HUD.
 */
using System.Collections;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.UI;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
	public class OutGameAppController : AppController
	{
		/// <summary>
		/// Parent that the lobby map prefab is cloned under; when it is null, no map is built.
		/// </summary>
		[SerializeField]
		Transform _lobbyMapSpaceTransform;

		/// <summary>
		/// Handed to the map controller as the template for the out-game menu.
		/// </summary>
		[SerializeField]
		Transform _MenuTemplatePanel;

		/// <summary>
		/// Read by the poll loop in _OnStart; _OnStart always replaces this starting value before
		/// the loop runs.
		/// </summary>
		LoginPhase _loginPhase = LoginPhase.GATEWAY;

		/// <summary>
		/// Set once a proto archive has been downloaded; it stops sign-in error -32063 from sending
		/// the flow back to PROTO_UPDATE again.
		/// </summary>
		bool _isProtoDownloaded;
		bool _areadOpenGame;

		/// <summary>
		/// Only some of these phases have a handler; PENDING and COMPLETE make
		/// _CheckLoginApiProgress do nothing.
		/// </summary>
		public enum LoginPhase
		{
			SELECT_SERVER,			// 서버 선택
			GATEWAY,				// 서버 연결
			SIGN_UP,				// 사인업
			SERVICE_TERMS,			// 약관 확인
			SIGN_IN,				// 사인인
			PROTO_UPDATE,			// 프로토 업데이트
			PROTO_LOAD,				// 프로토 로드
			USER_DATA_LOAD,			// 유저 데이터 로드
			PENDING,				// 대기 중
			COMPLETE,				// 완료
			SIGN_IN_TOKEN_INPUT,	// 토큰 값 입력
		}
		/// <summary>
		/// Resets the in-game time scale and applies the configured debug scale before any lobby
		/// logic runs.
		/// </summary>
		protected override void _OnAwake()
		{
			BehaviourSingleton<TimeManager>.Instance.ClearInGameTimeScale();
			BehaviourSingleton<TimeManager>.Instance.DebugTimeScale = StaticSingleton<AppConfig>.Instance.DefaultDebugTimeScale;

			// Made once: back from a battle, loading it again would make the runner's texts the
			// ones looked up, over the tactics tables that are not loaded again.
			if (StaticSingleton<RunGameTableManager>.Instance == null)
			{
				StaticSingleton<RunGameTableManager>.CreateInstance();
				StaticSingleton<RunGameTableManager>.Instance.LoadTables();
			}

			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}

		protected override void _OnDestroy()
		{
		}

		/// <summary>
		/// With no auth token, the login starts from server selection; with a token it is treated
		/// as done. The loop re-checks every 0.5 s, so each step starts at most half a second after
		/// the previous callback set its phase.
		/// </summary>
		protected override IEnumerator _OnStart(System.Action<StartState> onResult)
		{
			if (BehaviourSingleton<ApiManager>.Instance.AuthTokenNotReady == true)
				_loginPhase = LoginPhase.SELECT_SERVER;
			else
			{
				_loginPhase = LoginPhase.COMPLETE;
				_areadOpenGame = true;
			}

			// Skips the login when an active UI widget is already under the root, overriding the
			// token check above.
			if (_IsUITestMode() == true)
			{
				_loginPhase = LoginPhase.COMPLETE;
				_areadOpenGame = true;
			}

			while (_loginPhase != LoginPhase.COMPLETE)
			{
				_CheckLoginApiProgress();

				yield return new WaitForSeconds(0.5f);
			}
			// The base start runs only after COMPLETE, so the managers that _LoadProto creates
			// exist by then on the login path.
			yield return StartCoroutine(base._OnStart(onResult));
		}

		/// <summary>
		/// Returns true when any UIWidget under the root window manager has its own GameObject
		/// active.
		/// </summary>
		bool _IsUITestMode()
		{
			var uiWidgets = UIRootWindowManager.GetComponentsInChildren<UIWidget>();
			var uiLobby = System.Array.Find(uiWidgets, (UIWidget widget) => widget.gameObject.activeSelf == true);
			if (uiLobby != null)
				return true;
			return false;
		}

		/// <summary>
		/// Each handler sets PENDING itself, so a phase is dispatched at most once before a
		/// callback moves it on.
		/// </summary>
		void _CheckLoginApiProgress()
		{
			switch (_loginPhase)
			{
				case LoginPhase.SELECT_SERVER:			// 서버 선택
					_SelectServer();
					break;
				case LoginPhase.GATEWAY:				// 서버 연결
					_CallServerGateWayAPI();
					break;
				case LoginPhase.SIGN_UP:				// 사인업
					_ShowLoginPopup();
					break;
				case LoginPhase.PROTO_LOAD:				// 프로토 로드
					_LoadProto();
					break;
				case LoginPhase.SERVICE_TERMS:			// 약관 확인
					_ShowServiceTermsPopup();
					break;
				case LoginPhase.SIGN_IN:				// 사인인
					_CallSigninAPI();
					break;
				case LoginPhase.PROTO_UPDATE:			// 프로토 업데이트
					_UpdateProto();
					break;
				case LoginPhase.USER_DATA_LOAD:			// 유저 데이터 로드
					_CallUserDataLoadAPI();
					break;
				case LoginPhase.SIGN_IN_TOKEN_INPUT:    // 토큰 값 입력
					_ShowInput();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Lets a sign-in token be typed in by hand. Close goes back to SIGN_UP; OK stores the
		/// label text as the token and retries SIGN_IN.
		/// </summary>
		void _ShowInput()
		{
			_loginPhase = LoginPhase.PENDING;
			WindowController popup;
			// If the popup cannot open, the phase stays PENDING.
			if (UIRootWindowManager.TryOpenWindow("UI/Popups/TextInputPopup", out popup))
			{
				// Clearing first keeps earlier bindings on the reused popup from firing as well.
				popup.ClearButtonClickEvent("_CloseButton");
				popup.BindButtonClickEvent("_CloseButton", () =>
				{
					popup.CloseWindow();
					_loginPhase = LoginPhase.SIGN_UP;
				});

				popup.ClearButtonClickEvent("_OkButton");
				popup.BindButtonClickEvent("_OkButton", () =>
				{
					UILabel _Input;
					// If the _Input label is missing, no token is saved, but sign-in is still
					// tried with whatever token is already stored.
					if (popup.TryFindFirstUIView("_Input", out _Input))
					{
						var token = _Input.text;
						SignInTokenHelper.SaveToken(token);
					}

					popup.CloseWindow();
					_loginPhase = LoginPhase.SIGN_IN;
				});
			}
		}

		void _SelectServer()
		{         
			// 기본 서버로 설정
			BehaviourSingleton<ApiManager>.Instance.DefaultServerUrl = StaticSingleton<AppConfig>.Instance.ApiServerUrl;

			_loginPhase = LoginPhase.GATEWAY;
		}

		/// <summary>
		/// A successful gateway call moves straight to SIGN_IN; SIGN_IN falls back to SIGN_UP by
		/// itself when no token is stored.
		/// </summary>
		void _CallServerGateWayAPI()
		{
			_loginPhase = LoginPhase.PENDING;

			var param = _MakeBaseRequest();

			BehaviourSingleton<ApiManager>.Instance.CallApi("server.gateway", param, (Dictionary<string, object> mapData) => 
			{
				_loginPhase = LoginPhase.SIGN_IN; 
			}, 
			(int code, string msg, Dictionary<string, object> errorParam) => 
			{
			});
		}

		/// <summary>
		/// Moves on to SIGN_IN when a token is already stored; otherwise signs up for one.
		/// </summary>
		void _ShowLoginPopup()
		{
			_loginPhase = LoginPhase.PENDING;
			if (SignInTokenHelper.HasToken() == true)
			{
				_loginPhase = LoginPhase.SIGN_IN;
				return;
			}
			_CallSignupAPI();
		}

		void _ShowServiceTermsPopup()
		{
			_loginPhase = LoginPhase.PENDING;
		}

		/// <summary>
		/// Asks the server for a new sign-in token, stores it, and retries SIGN_IN with it.
		/// </summary>
		void _CallSignupAPI()
		{
			_loginPhase = LoginPhase.PENDING;

			var param = _MakeBaseRequest();
			BehaviourSingleton<ApiManager>.Instance.CallApi("user.signup", param, (Dictionary<string, object> data) =>
			{
				// The indexer throws if the response lacks signin_token; a non-string value
				// becomes null.
				var token = data["signin_token"] as string;
				
				SignInTokenHelper.SaveToken(token);

				_loginPhase = LoginPhase.SIGN_IN;

			}, 
			(int code, string msg, Dictionary<string, object> errorParam) => 
			{
			});
		}

		/// <summary>
		/// Needs both a stored token and a local proto archive version before it calls user.signin.
		/// </summary>
		void _CallSigninAPI()
		{
			_loginPhase = LoginPhase.PENDING;

			var token = string.Empty;
			// No stored token sends the flow to SIGN_UP, which requests one.
			if (SignInTokenHelper.TryGetToken(out token) == false)
			{
				_loginPhase = LoginPhase.SIGN_UP;
				return;
			}

			var archive_ver = -1L;
			var archiveManager = BehaviourSingleton<ArchiveResourceManager>.Instance;
			// No local proto archive yet means the proto has to be fetched before sign-in.
			if (archiveManager.TryGetArchiveVersion("proto", out archive_ver) == false)
			{
				_loginPhase = LoginPhase.PROTO_UPDATE;
				return;
			}

			// Sends the local proto version, so the server can compare it with its own.
			var param = _MakeBaseRequest();
			param.Add("signin_token", token);
			param.Add("proto_ver", archive_ver);
			param.Add("texture_ver", 100);
			param.Add("sound_ver", 100);

			BehaviourSingleton<ApiManager>.Instance.CallApi("user.signin", param, (Dictionary<string, object> data) =>
			{
				_loginPhase = LoginPhase.PROTO_LOAD;
			},
			(int code, string msg, Dictionary<string, object> errorParam) =>
			{
				// With this code the proto is fetched again, but only once; after a download, the
				// same code leaves the phase at PENDING.
				if (code == -32063)
				{
					if (_isProtoDownloaded == true)
						return;
					_loginPhase = LoginPhase.PROTO_UPDATE;
				}
			});
		}

		/// <summary>
		/// server.proto returns the archive description, and its download URL is passed on to
		/// _DownloadRemoteResource.
		/// </summary>
		void _UpdateProto()
		{
			_loginPhase = LoginPhase.PENDING;

			BehaviourSingleton<ApiManager>.Instance.CallApi("server.proto", null, (Dictionary<string, object> data) =>
			{
				var protoData = data["proto"];
				var remoteProto = ObjectMapperHelper.Unmarshall<RemoteProto>(protoData);
				_DownloadRemoteResource(remoteProto.DownloadUrl, "proto");
			},
			(int code, string msg, Dictionary<string, object> param) =>
			{
			});
		}

		/// <summary>
		/// Opens the proto archive and loads every table from it, then creates the content, model
		/// and sound managers that later steps use.
		/// </summary>
		void _LoadProto()
		{
			_loginPhase = LoginPhase.PENDING;

			// If the archive cannot be opened, it is downloaded again.
			if (BehaviourSingleton<ArchiveResourceManager>.Instance.TryOpenArchive("proto") == false)
			{
				_loginPhase = LoginPhase.PROTO_UPDATE;
				return;
			}
			StartCoroutine(BehaviourSingleton<TableManager>.Instance.AsyncLoadAllTables((LoadingStatus status) =>
			{
				// On any status other than Succeed the phase stays PENDING.
				if (status != LoadingStatus.Succeed)
					return;

				// The managers are created only after the tables load, since they are made from
				// those tables.
				BehaviourSingleton<ContentManager>.CreateInstance();

				BehaviourSingleton<ModelManager>.CreateInstance();

				BehaviourSingleton<SoundManager>.CreateInstance();
				BehaviourSingleton<SoundManager>.Instance.TryPrepare();

				_loginPhase = LoginPhase.USER_DATA_LOAD;
			}));
		}

		/// <summary>
		/// Downloads an archive of resType from url; on success it returns to SIGN_IN so the new
		/// proto version is sent.
		/// </summary>
		void _DownloadRemoteResource(string url, string resType)
		{
			// The proto archive is always closed before the download, whatever resType is;
			// _LoadProto opens it again.
			BehaviourSingleton<ArchiveResourceManager>.Instance.TryCloseArchive("proto");

			BehaviourSingleton<ArchiveResourceManager>.Instance.DownloadArchive(url, resType,
				() => 
				{
					_loginPhase = LoginPhase.SIGN_IN;
					_isProtoDownloaded = true;
				},
				(long curSize, long totalSize) => 
				{
				},
				(string error) => 
				{
				});
		}

		/// <summary>
		/// The last login step; success marks the flow COMPLETE and ends the poll loop.
		/// </summary>
		void _CallUserDataLoadAPI()
		{
			_loginPhase = LoginPhase.PENDING;

			var param = new Dictionary<string, object>();
			BehaviourSingleton<ApiManager>.Instance.CallApi("user.load", param, (Dictionary<string, object> data) =>
			{
				_loginPhase = LoginPhase.COMPLETE;
			},
			(int code, string msg, Dictionary<string, object> errorParam) =>
			{
			});
		}

		/// <summary>
		/// Fields common to the gateway, signup and signin requests; callers add their own keys to
		/// the returned dictionary.
		/// </summary>
		Dictionary<string, object> _MakeBaseRequest()
		{
			var param = new Dictionary<string, object>();

			param["client_code"] = "ios_kr";
			param["client_ver"] = "0.0.1";
			param["platform"] = "ios";
			param["market"] = "apple";
			param["os_ver"] = SystemInfo.operatingSystem;
			param["device_name"] = SystemInfo.deviceType;
			param["device_guid"] = SystemInfo.deviceUniqueIdentifier;
			param["locale"] = "kr";
			param["mode"] = "live";

			return param;
		}

		/// <summary>
		/// Applies the out-game frame rate, builds the lobby map, then restores cached windows.
		/// This relies on ModelManager, which _LoadProto creates.
		/// </summary>
		protected override bool _TryMakeScene()
		{
			var appConfig = StaticSingleton<AppConfig>.Instance;
			Application.targetFrameRate = appConfig.OutGameFPS;

			// _AsyncOpenLobbyMap has no yield return, so StartCoroutine runs it to the end before
			// RestoreCachedWindows is called.
			_OpenLobby();

			var appModel = BehaviourSingleton<ModelManager>.Instance.AppModel;
			appModel.RestoreCachedWindows(UIRootWindowManager);

			return true;
		}

		void _OpenLobby()
		{
			StartCoroutine(_AsyncOpenLobbyMap());
		}

		/// <summary>
		/// Clones the configured map prefab and wires it up. A missing space transform or prefab
		/// ends the method with no map and no completion event.
		/// </summary>
		IEnumerator _AsyncOpenLobbyMap()
		{
			if (_lobbyMapSpaceTransform == null)
				yield break;

			var lobbyPrefabPath = StaticSingleton<AppConfig>.Instance.OutGameMapPath;

			GameObject mapPrefab;
			if (BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(lobbyPrefabPath, out mapPrefab) == false)
				yield break;

			var mapTransform = CloningHelper.Clone(_lobbyMapSpaceTransform, mapPrefab.transform);
	
			OutGameCameraController cameraCtrl = null;
			Camera camera = null;
			Transform cameraTransform;
			// The camera controller is clamped to x from -19 to 17 and is bound to the window
			// manager.
			if (_FindChildTransform(mapTransform, "Camera", out cameraTransform) == true)
			{
				cameraCtrl = cameraTransform.gameObject.AddComponent<OutGameCameraController>();
				cameraCtrl.SetHorizontalLimit(-19.0f, 17.0f);
				cameraCtrl.BindWindowManager(UIRootWindowManager);
				camera = cameraCtrl.GetComponent<Camera>();
			}

			LandscapeSlider landscapeSlider = null;
			// Ground and landscape sliders are bound only when a camera was found; without one
			// they are left unbound.
			if (camera != null)
			{
				Transform groundTransform;
				if (_FindChildTransform(mapTransform, "Ground", out groundTransform) == true)
				{
					var groundSlider = groundTransform.GetComponent<GroundSlider>();
					groundSlider.BindCamera(camera);
				}
				Transform landscapeTransform;
				if (_FindChildTransform(mapTransform, "Landscape", out landscapeTransform) == true)
				{
					landscapeSlider = landscapeTransform.GetComponent<LandscapeSlider>();
					landscapeSlider.BindCamera(camera);
				}
			}

			var outGameMapCtrl = mapTransform.gameObject.AddComponent<OutGameMapController>();
			if (outGameMapCtrl != null)
			{
				outGameMapCtrl.BindWindowManager(UIRootWindowManager);
				outGameMapCtrl.BindOutGameMenu(_MenuTemplatePanel);
				outGameMapCtrl.BindOutGameCharacter();

				if (UIRootWindowManager.TryOpenWindow("UI/Popups/OutGameHUD", out OutGameHUDController hud))
					hud.BindOutGameMapController(outGameMapCtrl);
				
				// Runs only when a landscape was found; the z-order refresh happens after the
				// map's menu and characters are bound.
				if (landscapeSlider != null)
					landscapeSlider.SendMessage("_RefreshZOrder");
				
				// Raised last, with the map's GameObject name, once every binding above is done.
				ObjectEventManager.RaiseEvent(new MakeMapCompleteObjectEvent(outGameMapCtrl.name));
			}
		}

		/// <summary>
		/// Transform.Find accepts slash-separated paths, so childPath can name a nested child.
		/// </summary>
		bool _FindChildTransform(Transform parentTransform, string childPath, out Transform outChildTransform)
		{
			outChildTransform = parentTransform.Find(childPath);
			if (outChildTransform == null)
				return false;
			return true;
		}
	}
}
