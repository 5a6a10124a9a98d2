/*
 * Exposes a read-only run distance to whatever implements the binding.
 */
namespace Telreto.ProjectD.Content.Interfaces
{
	public interface IRunDistanceBinding
	{
		float RunDistance { get; }
	}
}
