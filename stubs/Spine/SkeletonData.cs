// Stand-in for spine-csharp's Spine.SkeletonData (Spine runtime 2.x-3.0), as a placeholder: the
// skeleton art is missing, so the data is not read from a skeleton JSON: it knows the animations that
// its asset keys events on, and makes any other one asked for.
using System.Collections.Generic;

namespace Spine
{
	public class SkeletonData
	{
		private const float PLACEHOLDER_ANIMATION_DURATION = 1f;

		private readonly ExposedList<Animation> _animations = new ExposedList<Animation>();
		private readonly List<SkeletonDataAsset.EventKey> _eventKeys;

		public SkeletonData(List<SkeletonDataAsset.EventKey> eventKeys)
		{
			_eventKeys = eventKeys;
			// The animations that the asset keys events on are the skeleton's own from the start.
			foreach (var key in eventKeys)
			{
				FindAnimation(key.animation);
			}
		}

		/// <summary>
		/// The animations that the asset's events name, then those asked for (see FindAnimation).
		/// </summary>
		public ExposedList<Animation> Animations { get { return _animations; } }

		/// <summary>
		/// The placeholder has an animation for every non-empty name it is asked for: the first ask
		/// makes it, one second long, with the events its asset keys on that name, and later asks
		/// get the same one. A null or empty name finds nothing.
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

			var events = new List<Event>();
			foreach (var key in _eventKeys)
			{
				if (key.animation == animationName)
				{
					events.Add(new Event(key.time, new EventData(key.name)));
				}
			}

			var placeholder = new Animation(animationName, events, PLACEHOLDER_ANIMATION_DURATION);
			_animations.Add(placeholder);
			return placeholder;
		}
	}
}
