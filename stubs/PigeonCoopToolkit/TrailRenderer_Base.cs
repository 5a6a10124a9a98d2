// Stand-in for Pigeon Coop Toolkit's PigeonCoopToolkit.Effects.Trails.TrailRenderer_Base (the base of
// its trail renderers): keeps whether the trail emits; nothing is drawn.
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
	public class TrailRenderer_Base : MonoBehaviour
	{
		public bool Emit;
	}
}
