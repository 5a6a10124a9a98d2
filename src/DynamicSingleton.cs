namespace Telreto {
	/// <summary>
	/// Dynamic 싱글톤 클래스.
	/// 인스턴스의 동적 생성과 파괴가 가능하다.
	/// 
	/// <see cref="StaticSingleton<T>"/> Static 싱글톤 클래스.
	/// <see cref="BehaviourSingleton<T>"/> Behaviour 싱글톤 클래스.
	/// </summary>
	public class DynamicSingleton <T> where T : class, new() {
		#region Human-readable definition in Editor
		#endregion

		#region Public serialized variables
		#endregion

		#region Public non-serialized variables
		#endregion

		#region Internal non-serialized variables
		private static T _instance = null;
		private static object _lock = new object();
		#endregion

		#region Intializeation
		#endregion

		#region Implementation
		/// <summary>
		/// Dynamic 싱글톤 인스턴스 가져오기.
		/// 만약 인스턴스가 없다면 Instance를 통해서 인스턴스를 획득해도 null이 반환된다.
		/// 인스턴스 존재 여부는 TryGetInstance(out T outInstance)를 통해 확인 가능하다.
		/// </summary>
		public static T Instance {
			get {
				lock (_lock) {
					// Never creates; returns null until CreateInstance or BindInstance has run.
					return _instance;
				}
			}
		}

		/// <summary>
		/// Dynamic 싱글톤 파괴.
		/// 
		/// 파괴를 원하는 싱글톤을 명시적으로 지정해줄 수 있는 옵션. (methodized 기반 유틸성)
		/// </summary>
		public void Destroy() {
			lock (_lock) {
				// Only clears the slot when called on the bound instance; other instances leave it
				// untouched.
				if (_instance == this) {
					_instance = null;
				}
			}
		}

		/// <summary>
		/// Dynamic 싱글톤 인스턴스 생성.
		/// </summary>
		public static T CreateInstance() {
			lock (_lock) {
				// Repeat calls return the existing instance rather than replacing it.
				if (_instance == null) {
					_instance = new T();
				}

				return _instance;
			}
		}

		/// <summary>
		/// Dynamic 싱글톤 인스턴스 덮어쓰기.
		/// 
		/// Instance 멤버를 null 시키기 위해 기본 생성자 대신 null 인자를 대입해 줄 수 있는 가능성.
		/// 단, 의도되지 않은 null 인자가 들어갈 시, 자동 생성된 기본 생성자가 호출된 인스턴스는 파괴됨.
		/// </summary>
		public static T BindInstance(T newInstance) {
			lock (_lock) {
				// Replaces any current instance without checking it, and null clears the slot.
				_instance = newInstance;

				return _instance;
			}
		}

		/// <summary>
		/// Static 싱글톤 인스턴스 확인.
		/// 유효한 인스턴스 여부를 판별할 수 있는 유니티 사용자 맞춤형 유틸성.
		/// 판별 시 인자로 넘어온 식별자에 인스턴스를 대입한다. (in, out 키워드가 없지만 Instance를 in, outInstance를 out으로 보자.)
		/// 단, 의도되지 않은 생성이 덮어 씌여질 시 식별자도 덮어씌워진다.
		/// </summary>
		public static bool TryGetInstance(out T outInstance) {
			lock (_lock) {
				outInstance = _instance;
				
				// outInstance is always set, null when there is no instance.
				return _instance != null;
			}
		} 
		#endregion
	}
}
