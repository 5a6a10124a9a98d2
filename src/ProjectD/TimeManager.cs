/*
 * Holds the game's time-scale state and writes it to Unity's Time.timeScale after every change.
 * The effective scale is the pause flag (which forces 0), then the most recently added tagged
 * in-game scale (1 when none), multiplied by the debug scale. The static Pause and Resume wrappers
 * reach the singleton instance. The class also builds WaitForSeconds instructions for coroutines,
 * including one that consumes a cooldown counter in fixed slices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Telreto.ProjectD {

	/// <summary>
	/// 시간의 관리자.
	/// </summary>
	public class TimeManager : BehaviourSingleton<TimeManager> {
		#region Subclasses
		#endregion

		#region Human-readable definition in Editor
		#endregion

		#region Public serialized variables
		#endregion

		#region Public non-serialized variables
		public float DebugTimeScale {
			get { return _debugTimeScale; }
			set {
				_debugTimeScale = value;
				_UpdateTimeScale();
			}
		}

		/// <summary>
		/// Only the last list entry counts, so the list works as a stack of overrides keyed by tag.
		/// </summary>
		public float InGameTimeScale {
			get {
				if (_isPausing) return 0;
				if (_inGameTimeScales.Count == 0) return 1f;

				return _inGameTimeScales[_inGameTimeScales.Count - 1].Value;
			}
		}

		public bool IsPaused {
			get { return _isPausing; }
		}

		public float TimeScale {
			get { return InGameTimeScale * DebugTimeScale; }
		}
		#endregion

		#region Internal non-serialized variables
		private bool _isPausing = false;
		// 인게임에서 사용하는 타임스케일
		private List<KeyValuePair<string, float>> _inGameTimeScales = new List<KeyValuePair<string, float>>();

		private readonly DateTime _UNIX_BASE_DATE_TIME = new DateTime(1970, 1, 1);
		
		private float _waitingTimeSpan = 0.1f;
		private float _debugTimeScale = 1f;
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
		protected override void _OnAwake() {
			_RegisterPrerequisiteBehaviour();
		}

		/// <summary>
		/// OnDestroy() Unity 호출초기에 호출된다. (do not call base._OnDestroy())
		/// </summary>
		protected override void _OnDestroy() {
			_UnregisterPrerequisiteBehaviour();
		}

		#region Implementation
		/// <summary>
		/// Returns early while quitting, because Instance then yields null and the call would
		/// throw.
		/// </summary>
		public static void Pause() {
			if (BehaviourSingleton<TimeManager>.IsInstanceQuitting()) return;
			BehaviourSingleton<TimeManager>.Instance._Pause();
		}

		private void _Pause() {
			_isPausing = true;
			_UpdateTimeScale();
		}


		public static void Resume() {
			if (BehaviourSingleton<TimeManager>.IsInstanceQuitting()) return;
			BehaviourSingleton<TimeManager>.Instance._Resume();
		}

		private void _Resume() {
			_isPausing = false;
			_UpdateTimeScale();
		}


		/// <summary>
		/// Removing the tag first keeps tags unique and moves a re-added tag to the end. Adding 0.5
		/// "slow", then 2 "fast", then 0.5 "slow" again makes 0.5 the active scale.
		/// </summary>
		public void AddInGameTimeScale(float timeScale, string tag) {
			RemoveInGameTimeScale(tag);
			_inGameTimeScales.Add(new KeyValuePair<string, float>(tag, timeScale));
			_UpdateTimeScale();
		}

		public void RemoveInGameTimeScale(string tag) {
			_inGameTimeScales.RemoveAll(item => tag == item.Key);
			_UpdateTimeScale();
		}

		public void ClearInGameTimeScale() {
			_inGameTimeScales.Clear();
			_UpdateTimeScale();
		}

		/// <summary>
		/// With an active in-game scale of 0.5 and a debug scale of 2, Time.timeScale becomes 1.
		/// </summary>
		private void _UpdateTimeScale() {
			Time.timeScale = TimeScale;
		}

		public YieldInstruction WaitForTimeSpan(float timeSpan) {
			return new WaitForSeconds(timeSpan);
		}
		
		public YieldInstruction WaitForCoolTime(ref float refCoolTime) {
			return _WaitForCoolTime(ref refCoolTime);
		}

		/// <summary>
		/// Takes at most _waitingTimeSpan from the caller's counter per call. For 0.25, successive
		/// calls leave 0.15, then 0.05, then 0, returning waits of 0.1, 0.1 and 0.05.
		/// </summary>
		private YieldInstruction _WaitForCoolTime(ref float refCoolTime) {
			if (refCoolTime > _waitingTimeSpan) {
				refCoolTime -= _waitingTimeSpan;
				return new WaitForSeconds(_waitingTimeSpan);
			}
			else {
				float refTimeSpan = refCoolTime;
				refCoolTime = 0f;
				return new WaitForSeconds(refTimeSpan);
			}
		}

		public float GetFrameTimeDelta() {
			return Time.deltaTime;
		}

		/// <summary>
		/// Fractional seconds elapsed since the Unix epoch, returned as a double.
		/// </summary>
		public double GetUtcUnixTimeStamp() {
			return (System.DateTime.UtcNow.Subtract(_UNIX_BASE_DATE_TIME)).TotalSeconds;
		}
		#endregion
	}
}
