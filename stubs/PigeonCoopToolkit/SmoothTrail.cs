// Stand-in for Pigeon Coop Toolkit's PigeonCoopToolkit.Effects.Trails.SmoothTrail (a smoothed trail
// renderer); nothing is drawn.
namespace PigeonCoopToolkit.Effects.Trails
{
	public class SmoothTrail : TrailRenderer_Base
	{
	}
}
