// Stand-in for spine-csharp's Spine.Attachment (Spine runtime 2.x-3.0): a named image that a slot can
// show. Nothing is drawn, so only the name is kept.
namespace Spine
{
	public class Attachment
	{
		private readonly string _name;

		public Attachment(string name)
		{
			_name = name;
		}

		public string Name { get { return _name; } }
	}
}
