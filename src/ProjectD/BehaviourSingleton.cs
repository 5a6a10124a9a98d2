using UnityEngine;
namespace Telreto.ProjectD {
	/// <summary>
	/// 싱글톤이 아니라면 값을 반환 받을 수 없다. null 반환이 아니다.
	/// 프로그램이 종료시 unity는 os로 모든 리소스를 넘겨주므로 여기에서는 프로그램 종료시 따로 노
	/// 힘을 쓸 필요가 없다.
	/// </summary>
	public class BehaviourSingleton <T> : BaseBehaviour where T : BaseBehaviour {
		#region Subclasses
		/// <summary>
		/// QUITTING is never reset, so once an instance is destroyed the getter returns null for
		/// the rest of the run.
		/// </summary>
		private enum InstanceState {
			WAITING,
			STARTING,
			QUITTING,
		}
		#endregion

		#region Human-readable definition in Editor
		#endregion

		#region Public serialized variables
		#endregion

		#region Public non-serialized variables
		#endregion

		#region Internal non-serialized variables
		private static T _instance = null;
		private static object _lock = new object();
		private static InstanceState _instanceState = InstanceState.WAITING;
		private static readonly string SINGLETON_OBJECT_NAME = "__Singleton__";
		#endregion

		#region Intialization
		#endregion

		#region Implementation
		/// <summary>
		/// Static Interface를 통해서 제어하려는 시스템을 초기화시킨다. dummy의 성질을 가진다.
		/// 되도록이면 prerequisite behaviour 초기화 시퀀스에서 선언 초기화 하기를 권장한다.
		/// </summary>
		public static T CreateInstance() {
			return Instance;
		}

		public static void DestroyInstance() {
			lock (_lock) {
				if (_instance != null) {
					// Destroy is deferred by Unity, so OnDestroy later sets the state to QUITTING
					// and Instance then returns null.
					Destroy(_instance);
					_instance = null;
				}
			}
		}

		public static bool TryGetInstance(out T outInstance) {
			lock (_lock) {
				outInstance = _instance;
				return (_instance != null);
			}
		}

		/// <summary>
		/// Static 동작중인 Instance가 실제로 null인지 판별하려면 true/false를 반환멤버로 한 메서드로
		/// 판별 기준으로 삼아야 한다.
		/// </summary>
		public static bool IsInstanceQuitting() {
			lock (_lock) {
				return (_instanceState == InstanceState.QUITTING);
			}
		}

		/// <summary>
		/// 동작중인 Instance가 실제로 있는지 판별하려면 TryGetInstance(out T outInstance)로
		/// 값이 제대로 나왔는지 판별하는 게 좋다.
		/// </summary>
		public static T Instance {
			get {
				lock (_lock) {
					if (_instance == null) {
						// 종료중인 인스턴스.
						if (_instanceState == InstanceState.QUITTING) {
							// Access during shutdown returns null instead of creating a new object
							// that would outlive teardown.
							return null;
						}

						Object[] instanceObjs = FindObjectsOfType(typeof(T));

						if (instanceObjs.Length == 1) {
							_instance = (T)instanceObjs[0];
						}
						else if (instanceObjs.Length > 1) {
							// With several scene instances the first one found is used and the
							// others are left in place.
							_instance = (T)instanceObjs[0];
						}
						// Instance가 처음 생성시 작동하지 않으면 _OnAwake() 호출이 되지 않는다.
						else {
							// 컨테이너가 될 GameObject가 씬에 존재하지 않으면 컨테이너를 생성하고
							// CreateInstance 호출. 
							// Singleton 객체 생성.
							GameObject singletonObj = GameObject.Find(SINGLETON_OBJECT_NAME);

							if (singletonObj == null) {
								singletonObj = new GameObject(SINGLETON_OBJECT_NAME);
								// The container survives scene loads, so a singleton created here
								// lasts for the whole session.
								DontDestroyOnLoad(singletonObj);
							}

							// AddComponent runs Awake at once, which binds _instance and sets
							// STARTING before Init below.
							_instance = singletonObj.AddComponent<T>();
						}

						// Init also runs for instances found in the scene, so it may be called
						// after their own Awake.
						_instance.Init();

						return _instance;
					}
					else {
						return _instance;
					}
				}
			}
		}

		/// <summary>
		/// BehaviourSingleton는 Awake()를 override해서 특정 기능을 수행하도록 한다.
		/// s_instance는 BehaviourSingleton의 Awake()에서 Init을 시작하기 이전으로 초기화 해준다.
		/// </summary>
		public override void Awake() {
			// Binding before base.Awake lets prerequisite code reached from base.Awake find this
			// instance.
			_BindInstance(this as T);

			// Singleton Pattern Behaviour 객체의 쓰임세
			// Instance가 필요할 때까지 start 사용을 보장해준다.
			base.Awake();

			_SetInstanceState(InstanceState.STARTING);
		}

		public override void OnDestroy() {
			// State is set first so calls from teardown code see QUITTING and skip recreating the
			// singleton.
			_SetInstanceState(InstanceState.QUITTING);
			base.OnDestroy();
			_UnbindInstance(this as T);
		}

		/// <summary>
		/// T 타입의 인스턴스를 바인딩한다.
		/// </summary>
		protected void _BindInstance(T instance) {
			lock (_lock) {
				_instance = instance;
			}
		}

		/// <summary>
		/// T 타입의 인스턴스를 언바인딩한다.
		/// </summary>
		protected void _UnbindInstance(T instance) {
			lock (_lock) {
				// Only the bound instance clears the slot; a duplicate being destroyed leaves the
				// real one bound.
				if (_instance == this) {
					_instance = null;
				}
			}
		}

		private void _SetInstanceState(InstanceState instanceState) {
			lock (_lock) {
				_instanceState = instanceState;
			}
		}
		#endregion
	}
}
