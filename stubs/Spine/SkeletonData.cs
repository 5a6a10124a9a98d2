// Stand-in for spine-csharp's Spine.SkeletonData (Spine runtime 2.x-3.0), as a placeholder: the
// skeleton art is missing, so the data is not read from a skeleton JSON and knows no real animation.
using System.Collections.Generic;

namespace Spine
{
	public class SkeletonData
	{
		private const float PLACEHOLDER_ANIMATION_DURATION = 1f;

		private readonly ExposedList<Animation> _animations = new ExposedList<Animation>();

		/// <summary>
		/// The animations asked for so far (see FindAnimation); empty for fresh data.
		/// </summary>
		public ExposedList<Animation> Animations { get { return _animations; } }

		/// <summary>
		/// The placeholder has an animation for every non-empty name it is asked for: the first ask
		/// makes it, one second long and with no events, and later asks get the same one. A null or
		/// empty name finds nothing.
		/// </summary>
		public Animation FindAnimation(string animationName)
		{
			if (string.IsNullOrEmpty(animationName))
			{
				return null;
			}

			foreach (Animation animation in _animations)
			{
				if (animation.name == animationName)
				{
					return animation;
				}
			}

			var placeholder = new Animation(animationName, new List<Event>(), PLACEHOLDER_ANIMATION_DURATION);
			_animations.Add(placeholder);
			return placeholder;
		}
	}
}
