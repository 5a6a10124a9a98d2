namespace Telreto {
	/// <summary>
	/// Static 싱글톤 클래스.
	/// 인스턴스의 동적 생성과 파괴가 가능하다.
	/// 
	/// <see cref="BehaviourSingleton<T>"/> Behaviour 싱글톤 클래스.
	/// <see cref="DynamicSingleton<T>"/> Dynamic 싱글톤 클래스.
	/// </summary>
	public class StaticSingleton <T> where T : class, new() {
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

		/// <summary>
		/// Static 싱글톤 인스턴스 가져오기.
		/// </summary>
		public static T Instance {
			get {
				lock (_lock) {
					// Never creates; returns null until CreateInstance has run.
					return _instance;
				}
			}
		}

		/// <summary>
		/// Static 싱글톤 파괴.
		/// 
		/// 파괴를 원하는 싱글톤을 명시적으로 지정해줄 수 있는 옵션. (methodized 기반 유틸성)
		/// </summary>
		public void Destroy() {
			lock (_lock) {
				// Only the bound instance clears the slot; calling it on another object does
				// nothing.
				if (_instance == this) {
					_instance = null;
				}
			}
		}

		/// <summary>
		/// Static 싱글톤 인스턴스 생성.
		/// </summary>
		public static T CreateInstance() {
			lock (_lock) {
				if (_instance == null) {
					// Lazy and idempotent: the first call creates, later calls return the same
					// object.
					_instance = new T();
				}

				return _instance;
			}
		}

		/// <summary>
		/// Static 싱글톤 인스턴스 파괴.
		/// </summary>
		public static void DestroyInstance() {
			lock (_lock) {
				if (_instance != null) {
					// Only drops the reference; the old object stays usable by anyone still
					// holding it.
					_instance = null;
				}
			}
		} 

		/// <summary>
		/// Static 싱글톤 인스턴스 확인.
		/// 유효한 인스턴스 여부를 TryGetInstance(out T outInstance)를 통해 판별할 수 있다.
		///  
		/// Static 싱글톤 인스턴스의 참조를 가져오는 '명시적 파라미터 바운드' 멤버 함수.(자바언어의 hasNext(), next()를 사용하는 Iterator와 유사한 개념.)
		/// 주어진 파라미터 식별자에 singleton을 연결함으로써 싱글톤 핸들링의 명확성을 제공한다.
		/// 데이터 타입에 따른 입출력 및 파일 시스템을 구분함으로써 싱글톤의 목적성을 부여할 수 있다.
		/// 또한, 특정 클래스에만 싱클톤 기술을 적용하고 싶을 때 유용하리라 생각된다. 이는 데이터의 기능성은 클래스 타입에 근거하기 때문이다.
		/// 資料(datum, data, pl: data의 type) -singularization-> 資料의 大分 진입 -data type으로 부터 性質이 결정-> xml/rdb/json -singularization-> singleton
		/// </summary>
		public static bool TryGetInstance(out T outInstance) {
			lock (_lock) {
				// outInstance is always set, null when there is no instance.
				outInstance = _instance;
				return _instance != null;
			}
		}
	}
}
