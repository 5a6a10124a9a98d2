// Stand-in for spine-unity's SkeletonAnimation (global namespace, spine-unity 2.x-3.0): a
// SkeletonRenderer with an AnimationState that advances every frame by the scaled frame time.
using UnityEngine;
using Spine;

public partial class SkeletonAnimation : SkeletonRenderer
{
	public float timeScale = 1f;

	/// <summary>
	/// Whether an animation named through AnimationName loops.
	/// </summary>
	public bool loop;

	/// <summary>
	/// Made by Reset (first in Awake); null while there is no skeleton.
	/// </summary>
	[System.NonSerialized]
	public Spine.AnimationState state;

	[SerializeField]
	private string _animationName;

	/// <summary>
	/// The name of the animation on track 0, or null when none plays. Setting a name plays it on
	/// track 0; setting null or an empty name clears the track.
	/// </summary>
	public string AnimationName
	{
		get
		{
			if (state == null)
			{
				return null;
			}
			TrackEntry entry = state.GetCurrent(0);
			return entry == null ? null : entry.Animation.Name;
		}
		set
		{
			_animationName = value;
			if (state == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(value))
			{
				state.ClearTrack(0);
			}
			else
			{
				state.SetAnimation(0, value, loop);
			}
		}
	}

	/// <summary>
	/// Makes a new skeleton and a new AnimationState (so handlers added to the old state are
	/// dropped), then plays the named animation, if any, on track 0.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
		state = null;
		if (skeleton == null)
		{
			return;
		}

		state = new Spine.AnimationState(new AnimationStateData(skeleton.Data));
		if (!string.IsNullOrEmpty(_animationName))
		{
			state.SetAnimation(0, _animationName, loop);
		}
	}

	public void Update()
	{
		if (state == null)
		{
			return;
		}

		float deltaTime = Time.deltaTime * timeScale;
		skeleton.Update(deltaTime);
		state.Update(deltaTime);
	}
}
