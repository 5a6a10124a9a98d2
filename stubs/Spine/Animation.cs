// Stand-in for spine-csharp's Spine.Animation (Spine runtime 2.x-3.0): a named animation with its
// duration and the custom events keyed on its timeline. No bone or slot timelines: nothing is posed
// or drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spine
{
	public class Animation
	{
		// Read directly by the project (trackEntry.Animation.name), as Spine and the game shared an
		// assembly in Unity.
		internal string name;

		private readonly float _duration;
		private readonly List<Event> _events;

		public Animation(string name, List<Event> events, float duration)
		{
			this.name = name;
			_events = events;
			_duration = duration;
		}

		public string Name { get { return name; } }

		public float Duration { get { return _duration; } }

		/// <summary>
		/// Adds, in time order, the events passed when the track time moves from lastTime to time
		/// (lastTime itself only when includeLastTime). A looping animation passes each event once a
		/// loop; a one-shot one stops at its duration.
		/// </summary>
		internal void CollectEvents(float lastTime, float time, bool includeLastTime, bool loop, List<Event> firedEvents)
		{
			var passed = new List<KeyValuePair<float, Event>>();
			foreach (Event e in _events)
			{
				if (!loop || _duration <= 0f)
				{
					bool isAfterLast = e.Time > lastTime || (includeLastTime && e.Time == lastTime);
					if (isAfterLast && e.Time <= Math.Min(time, _duration))
					{
						passed.Add(new KeyValuePair<float, Event>(e.Time, e));
					}
					continue;
				}

				// The event's first pass from lastTime on, then one a loop up to time.
				double at = e.Time + Math.Max(0.0, Math.Ceiling((lastTime - e.Time) / _duration)) * _duration;
				if (at == lastTime && !includeLastTime)
				{
					at += _duration;
				}
				for (; at <= time; at += _duration)
				{
					passed.Add(new KeyValuePair<float, Event>((float)at, e));
				}
			}

			// OrderBy keeps events keyed at the same time in the order they were given.
			foreach (var pair in passed.OrderBy(pair => pair.Key))
			{
				firedEvents.Add(pair.Value);
			}
		}
	}
}
