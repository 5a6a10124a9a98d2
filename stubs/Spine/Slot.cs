// Stand-in for spine-csharp's Spine.Slot (Spine runtime 2.x-3.0): a draw slot and the attachment it
// shows (none until one is set).
namespace Spine
{
	public class Slot
	{
		private readonly string _name;

		// Read directly by the project (SpineFaceHelper), as Spine and the game shared an assembly in
		// Unity.
		internal Attachment attachment;

		internal Slot(string name)
		{
			_name = name;
		}

		internal string Name { get { return _name; } }
	}
}
