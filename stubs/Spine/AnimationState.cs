// Stand-in for spine-csharp's Spine.AnimationState (Spine runtime 2.x-3.0, with the old delegate
// shapes): keeps each track's animation and time, queues animations, and raises the start, end,
// complete and custom events as the time advances. Nothing is posed: no skeleton is applied.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class AnimationState
	{
		public delegate void StartEndDelegate(AnimationState state, int trackIndex);

		public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);

		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

		/// <summary>
		/// Raised when an entry becomes a track's current one.
		/// </summary>
		public event StartEndDelegate Start;

		/// <summary>
		/// Raised when a track's current entry is replaced or cleared; a one-shot entry with nothing
		/// queued after it is cleared once it reaches its end time.
		/// </summary>
		public event StartEndDelegate End;

		/// <summary>
		/// Raised each time the current entry finishes a pass, with the number of passes so far.
		/// </summary>
		public event CompleteDelegate Complete;

		/// <summary>
		/// Raised for each custom event keyed on the current animation's timeline as it is passed.
		/// </summary>
		public event EventDelegate Event;

		private readonly AnimationStateData _data;
		private readonly List<TrackEntry> _tracks = new List<TrackEntry>();
		private readonly List<Event> _firedEvents = new List<Event>();

		public AnimationState(AnimationStateData data)
		{
			_data = data;
		}

		public AnimationStateData Data { get { return _data; } }

		/// <summary>
		/// Advances every track by delta seconds.
		/// </summary>
		internal void Update(float delta)
		{
			for (int i = 0; i < _tracks.Count; i++)
			{
				TrackEntry entry = _tracks[i];
				if (entry == null)
				{
					continue;
				}

				bool isFirstUpdate = !entry.Started;
				entry.Started = true;
				float lastTime = entry.Time;
				entry.Time += delta;
				float time = entry.Time;
				float endTime = entry.EndTime;

				_firedEvents.Clear();
				entry.Animation.CollectEvents(lastTime, time, isFirstUpdate, entry.Loop, _firedEvents);
				foreach (Event e in _firedEvents.ToArray())
				{
					if (Event != null)
					{
						Event(this, i, e);
					}
				}

				bool isPassFinished = entry.Loop
					? (int)(time / endTime) > (int)(lastTime / endTime)
					: lastTime < endTime && time >= endTime;
				if (isPassFinished && Complete != null)
				{
					Complete(this, i, (int)(time / endTime));
				}

				// A handler may have changed the track; the queue below belongs to this entry.
				if (_tracks[i] != entry)
				{
					continue;
				}

				TrackEntry next = entry.Next;
				if (next != null)
				{
					if (time >= next.Delay)
					{
						next.Time = time - next.Delay;
						SetCurrent(i, next);
					}
				}
				else if (!entry.Loop && time >= endTime)
				{
					ClearTrack(i);
				}
			}
		}

		/// <summary>
		/// Empties the track, raising End for the entry that was on it.
		/// </summary>
		internal void ClearTrack(int trackIndex)
		{
			if (GetCurrent(trackIndex) == null)
			{
				return;
			}

			if (End != null)
			{
				End(this, trackIndex);
			}
			_tracks[trackIndex] = null;
		}

		/// <summary>
		/// Plays the animation on the track at once, in place of what was playing or queued there.
		/// Throws ArgumentException when the skeleton data has no such animation.
		/// </summary>
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			TrackEntry entry = _NewEntry(animationName, loop);
			SetCurrent(trackIndex, entry);
			return entry;
		}

		/// <summary>
		/// Queues the animation after the last entry of the track, starting delay seconds into that
		/// entry; a delay of zero or less counts back from its end time. On an empty track it plays at
		/// once.
		/// </summary>
		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			TrackEntry entry = _NewEntry(animationName, loop);

			TrackEntry last = GetCurrent(trackIndex);
			if (last == null)
			{
				SetCurrent(trackIndex, entry);
				return entry;
			}

			while (last.Next != null)
			{
				last = last.Next;
			}
			last.Next = entry;

			if (delay <= 0f)
			{
				delay += last.EndTime;
			}
			entry.Delay = delay;
			return entry;
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			if (trackIndex >= _tracks.Count)
			{
				return null;
			}
			return _tracks[trackIndex];
		}

		/// <summary>
		/// Makes the entry the track's current one as it is (its time is kept), raising End for the
		/// entry it replaces and then Start.
		/// </summary>
		public void SetCurrent(int index, TrackEntry entry)
		{
			while (_tracks.Count <= index)
			{
				_tracks.Add(null);
			}

			if (_tracks[index] != null && End != null)
			{
				End(this, index);
			}

			_tracks[index] = entry;

			if (Start != null)
			{
				Start(this, index);
			}
		}

		private TrackEntry _NewEntry(string animationName, bool loop)
		{
			Animation animation = _data.skeletonData.FindAnimation(animationName);
			if (animation == null)
			{
				throw new ArgumentException("Animation not found: " + animationName, "animationName");
			}

			var entry = new TrackEntry();
			entry.Animation = animation;
			entry.Loop = loop;
			entry.EndTime = animation.Duration;
			return entry;
		}
	}
}
