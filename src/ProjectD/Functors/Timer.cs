/*
 * Measures elapsed play time from reference timestamps and raises a TimerAlarmEvent when an
 * alarm's threshold has passed. StartTimer must run first: it creates both tables and stores the
 * Standard reference at Time.time. Before that, Update does nothing, because the alarm table is
 * null. References live in _standardTimes and thresholds in _alarmTimes, both keyed by alarm type.
 * Each frame at most one due alarm fires and is then dropped from both tables.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Functors
{
    public class Timer : MonoBehaviour
    {
        private bool _isActive = false;

        /// <summary>
        /// Time.time at which each alarm type's measurement began. Standard is the fallback
        /// reference for alarm types without their own.
        /// </summary>
        private System.Collections.Generic.Dictionary<TimerAlarmType, float> _standardTimes = null;
        /// <summary>
        /// Alarm thresholds in seconds, compared with the time elapsed since the matching
        /// reference.
        /// </summary>
        private System.Collections.Generic.Dictionary<TimerAlarmType, float> _alarmTimes = null;

        public void Update()
        {
            _CheckAlarmTime();
        }

        public void StartTimer()
        {
            if (_isActive)
            {
                return;
            }

            _isActive = true;

            _standardTimes = new System.Collections.Generic.Dictionary<TimerAlarmType, float>();
            _alarmTimes = new System.Collections.Generic.Dictionary<TimerAlarmType, float>();

            float gameStartTime = Time.time;

            _standardTimes.Add(TimerAlarmType.Standard, gameStartTime);
        }

        /// <summary>
        /// The first timestamp for a type wins and a duplicate returns false. A fresh reference is
        /// possible only after that type's alarm fires and removes it.
        /// </summary>
        public bool TryAddStandardTime(TimerAlarmType alarmType)
        {
            if (_standardTimes.ContainsKey(alarmType) == true)
            {
                return false;
            }

            float playTime = Time.time;

            _standardTimes.Add(alarmType, playTime);

            return true;
        }

        /// <summary>
        /// Reads the OnStart reference, which StartTimer does not add; it must be added through
        /// TryAddStandardTime before this is called.
        /// </summary>
        public float GatPlayTime()
        {
            return _CalculateTime(TimerAlarmType.OnStart);
        }

        public bool TryGetPlayTimeToKey(TimerAlarmType alarmType, out float calculateTime)
        {
            if (_standardTimes.ContainsKey(alarmType) == false)
            {
                calculateTime = 0f;

                return false;
            }

            calculateTime = _CalculateTime(alarmType);

            return true;
        }

        /// <summary>
        /// The key must be present. For example, a reference of 12.5 with Time.time at 15.0 gives
        /// 2.5.
        /// </summary>
        private float _CalculateTime(TimerAlarmType alarmType)
        {
            float playTime = Time.time;

            return playTime - _standardTimes[alarmType];
        }

        /// <summary>
        /// One alarm per type; a second request returns false and leaves the first threshold in
        /// place.
        /// </summary>
        public bool TrySetAlarmTime(TimerAlarmType alarmType, float riseTime)
        {
            if (_alarmTimes.ContainsKey(alarmType) == true)
            {
                return false;
            }

            _alarmTimes.Add(alarmType, riseTime);

            return true;
        }

        private void _CheckAlarmTime()
        {
            if (_alarmTimes == null || _alarmTimes.Count == 0)
            {
                return;
            }

            // NULL stays here when nothing is due, so the removals below then match nothing unless
            // NULL itself is stored.
            TimerAlarmType lastAlarmType = TimerAlarmType.NULL;

            foreach (var pair in _alarmTimes)
            {
                TimerAlarmType alarmType = pair.Key;
                float calculateTime;

                // An alarm type without its own reference is timed from Standard. For example,
                // Standard at 10, threshold 5 and Time.time 15.2 give 5.2 seconds elapsed, so the
                // alarm fires.
                if (TryGetPlayTimeToKey(alarmType, out calculateTime) == false)
                {
                    if (TryGetPlayTimeToKey(TimerAlarmType.Standard, out calculateTime) == false || pair.Value >= calculateTime)
                    {
                        continue;
                    }

                    _MakeAlarmEvent(alarmType);

                    lastAlarmType = alarmType;

                    // Breaking out is required before the tables are changed below, because
                    // modifying a Dictionary during foreach throws. This also limits firing to one
                    // alarm per frame.
                    break;
                }

                if (pair.Value < calculateTime)
                {
                    _MakeAlarmEvent(alarmType);

                    lastAlarmType = alarmType;

                    break;
                }
            }

            // Dropping the fired type's reference lets TryAddStandardTime set a new one for that
            // type.
            if (_standardTimes.ContainsKey(lastAlarmType) == true)
            {
                _standardTimes.Remove(lastAlarmType);
            }

            if (_alarmTimes.ContainsKey(lastAlarmType) == true)
            {
                _alarmTimes.Remove(lastAlarmType);
            }
        }

        private void _MakeAlarmEvent(TimerAlarmType alarmType)
        {
            TimerAlarmEvent newEvent = new TimerAlarmEvent(alarmType);

            EventManager.RaiseEvent(newEvent);
        }
    }
}
