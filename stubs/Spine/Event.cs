// Stand-in for spine-csharp's Spine.Event (Spine runtime 2.x-3.0): one custom event keyed at a time
// on an animation's timeline, with the int, float and string values it carries.
namespace Spine
{
	public class Event
	{
		private readonly float _time;
		private readonly EventData _data;

		public Event(float time, EventData data)
		{
			_time = time;
			_data = data;
		}

		/// <summary>
		/// Seconds into the animation at which the event is raised.
		/// </summary>
		public float Time { get { return _time; } }

		public EventData Data { get { return _data; } }

		public int Int { get; set; }

		public float Float { get; set; }

		public string String { get; set; }

		public override string ToString()
		{
			return _data.Name;
		}
	}
}
