// Stand-in for spine-csharp's Spine.EventData (Spine runtime 2.x-3.0): the name of a custom event
// that an animation's timeline raises.
namespace Spine
{
	public class EventData
	{
		private readonly string _name;

		public EventData(string name)
		{
			_name = name;
		}

		public string Name { get { return _name; } }

		public override string ToString()
		{
			return _name;
		}
	}
}
