// Stand-in for spine-csharp's Spine.Bone (Spine runtime 2.x-3.0). The placeholder skeleton poses
// nothing, so its bones stay at the skeleton's origin.
namespace Spine
{
	public class Bone
	{
		private readonly string _name;

		internal Bone(string name)
		{
			_name = name;
		}

		internal string Name { get { return _name; } }

		/// <summary>
		/// Position in skeleton space; always the origin, as no animation moves a placeholder bone.
		/// </summary>
		public float WorldX { get; private set; }

		public float WorldY { get; private set; }

		public override string ToString()
		{
			return _name;
		}
	}
}
