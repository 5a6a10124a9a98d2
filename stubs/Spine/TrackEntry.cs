// Stand-in for spine-csharp's Spine.TrackEntry (Spine runtime 2.x-3.0): one animation playing, or
// queued, on a track of an AnimationState, with its time and end time.
namespace Spine
{
	public class TrackEntry
	{
		public Animation Animation { get; set; }

		public bool Loop { get; set; }

		/// <summary>
		/// Seconds into the animation.
		/// </summary>
		public float Time { get; set; }

		/// <summary>
		/// Where one pass of the animation ends: its duration when set by the AnimationState.
		/// </summary>
		public float EndTime { get; set; }

		/// <summary>
		/// The entry queued to follow this one on the track.
		/// </summary>
		internal TrackEntry Next { get; set; }

		/// <summary>
		/// Seconds into the entry before it, on the same track, at which this one starts.
		/// </summary>
		internal float Delay { get; set; }

		/// <summary>
		/// Whether the entry has been updated since it became current; the first update also raises
		/// the events keyed at the time it started from.
		/// </summary>
		internal bool Started { get; set; }

		public override string ToString()
		{
			return Animation == null ? "<none>" : Animation.name;
		}
	}
}
