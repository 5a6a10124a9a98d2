using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Telreto.ProjectD {
	/// <summary>
	/// 리소스의 관리자.
	/// </summary>
	public class ResourceManager : BehaviourSingleton<ResourceManager> {
		#region Subclasses
		#endregion

		#region Human-readable definition in Editor
		#endregion

		#region Public serialized variables
		#endregion

		#region Public non-serialized variables
		#endregion

		#region Internal non-serialized variables
		// 리소스 로딩 시도 우선 패스 리스트.
		private List <string> _priorityAccessPaths = new List <string> {""};
		// 프리팹 캐시.
		private Dictionary <string, GameObject> _prefabCache = new Dictionary <string, GameObject> ();
		#endregion

		#region Intialization
		#endregion

		/// <summary>
		/// Initialize() 뒤에 Unity의 라이프 사이클 상 Awake()로 시작되어 아직 Start() 전인 시점에 호출된다. (do not call base._OnAwake())
		/// 주요 가정: 
		/// commonly essential Unity engine API is available.
		/// 유니티 엔진의 API에 대한 사용이 가능합니다.
		/// commonly essential singletons are available.
		/// 유니티 엔진의 싱글톤에 대한 사용이 가능합니다.
		/// </summary>
		protected override void _OnAwake () {
			_RegisterPrerequisiteBehaviour();
		}

		/// <summary>
		/// OnDestroy() Unity 호출초기에 호출된다. (do not call base._OnDestroy())
		/// </summary>
		protected override void _OnDestroy () {
			_UnregisterPrerequisiteBehaviour();
		}

		#region Implementation
		/// <summary>
		/// 리소스 캐시를 초기화한다.
		/// </summary>
		public void ClearPrefabCache() {
			_prefabCache.Clear();
		}

		/// <summary>
		/// 프리팹을 캐싱한다.
		/// </summary>
		public void CachePrefab(string prefabPath) {
			GameObject prefab;
			// Only the cache side effect matters; a failed load leaves nothing cached, so the next
			// call retries.
			TryLoadPrefab(prefabPath, out prefab);
		}

		/// <summary>
		/// 프리팹을 로딩한다. (실패 시 빈 객체를 반환한다.)
		/// </summary>
		public GameObject LoadPrefab(string prefabPath) {
			GameObject prefab;

			if (!TryLoadPrefab(prefabPath, out prefab)) {
				// On failure this creates an empty GameObject in the scene rather than returning
				// null, so callers always get a live object.
				return new GameObject();
			}

			return prefab;
		}

		/// <summary>
		/// 프리팹을 로딩한다.
		/// </summary>
		public bool TryLoadPrefab(string prefabPath, out GameObject outPrefab) {
			if (string.IsNullOrEmpty(prefabPath)) {
				outPrefab = null;
				return false;
			}

			// Paths are cached as given, so the same prefab requested by two different strings is
			// loaded and cached twice.
			if (_prefabCache.ContainsKey(prefabPath)) {
				outPrefab = _prefabCache[prefabPath];
				return true;
			}

			GameObject resource = _LoadObject <GameObject> (prefabPath);

			if (resource == null) {
				outPrefab = null;
				return false;
			}

			outPrefab = resource;
			// Key는 PG 경로(ex. "UI/MainMenu", "InGameUnitPrefabs/PC_Knight")
			_prefabCache[prefabPath] = outPrefab;

			return true;
		}


		/// <summary>
		/// 오디오 클립을 로딩한다.
		/// </summary>
		public AudioClip LoadAudioClip (string audioClipPath) {
			AudioClip clip;

			if (!TryLoadAudioClip(audioClipPath, out clip)) {
				// Unlike LoadPrefab, a failed audio load returns null.
				return null;
			}

			return clip;
		}

		/// <summary>
		/// 오디오 클립을 로딩한다.
		/// </summary>
		public bool TryLoadAudioClip (string audioClipPath, out AudioClip clip) {
			// Audio clips are never cached; each call goes through the path list again.
			AudioClip clipTemp = _LoadObject<AudioClip>(audioClipPath);

			if (clipTemp == null) {
				clip = null;
				return false;
			}

			clip = clipTemp;

			return true;
		}

		public void AddPriorityAcesssPath(string path) {
			// The newest added path is tried first; the initial empty entry stays last, so the
			// plain path is the final fallback.
			_priorityAccessPaths.Insert(0, path);
		}

		public bool TryLoadSpineAsset(string spinePath, out SkeletonDataAsset outSpineAsset) {
			SkeletonDataAsset resourceAsset = _LoadObject <SkeletonDataAsset> (spinePath);

			if (resourceAsset == null) {
				outSpineAsset = null;
				return false;
			}

			outSpineAsset = resourceAsset;

			return true;
		}

		public bool TryLoadText(string textPath, out string outText) {
			TextAsset textAsset = _LoadObject <TextAsset> (textPath);

			if (textAsset == null) {
				outText = null;
				return false;
			}

			outText = textAsset.text;

			return true;
		}

		public bool TryLoadSprite(string spritePath, out Sprite outSprite) {
			Sprite sprite = _LoadObject <Sprite> (spritePath);

			if (sprite == null) {
				outSprite = null;
				return false;
			}

			outSprite = sprite;

			return true;
		}

		/// <summary>리소스 로딩 시도 우선 패스 리스트를 순회.</summary>
		private T _LoadObject <T> (string resPath) where T : UnityEngine.Object {
			T resource = null;

			for (int i = 0; i < _priorityAccessPaths.Count; ++i) {
				string priorityAccessPath = _priorityAccessPaths[i];
				// With the empty base path, Path.Combine returns resPath unchanged.
				string accessPath = Path.Combine(priorityAccessPath, resPath);

				resource = Resources.Load<T>(accessPath);

				// The first path holding a matching asset wins; later paths are not tried.
				if (resource != null)
					return resource;
			}

			return resource;
		}
		#endregion
	}
}
