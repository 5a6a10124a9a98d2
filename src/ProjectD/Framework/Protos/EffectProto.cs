/*
 * Defines a visual effect in three optional stages: opening, looping and closing. Each stage is
 * given by a prefab path, and opening and closing each have a duration. The effect also carries
 * fade-out timing, a sound id, a position offset and a pivot name.
 */
using UnityEngine;
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Protos
{
	[Mappable]
	public class EffectProto
	{
		[MappingField("effect_id", MappingFieldOption.Required)]
		public string EffectID = "EFFECT0000";

		// Opening
		[MappingField("opening_prefab_path", MappingFieldOption.Optional)]
		public string OpeningPrefabPath = string.Empty;

		/// <summary>
		/// A null or empty path counts as no prefab for that stage; the looping and closing checks
		/// follow the same rule.
		/// </summary>
		public bool HasOpeningPrefab => !string.IsNullOrEmpty(OpeningPrefabPath);

		[MappingField("opening_duration", MappingFieldOption.Optional)]
		public float OpeningDuration = 0f;

		// Looping
		[MappingField("looping_prefab_path", MappingFieldOption.Optional)]
		public string LoopingPrefabPath = string.Empty;

		public bool HasLoopingPrefab => !string.IsNullOrEmpty(LoopingPrefabPath);

		// Closing
		[MappingField("closing_prefab_path", MappingFieldOption.Optional)]
		public string ClosingPrefabPath = string.Empty;

		public bool HasClosingPrefab => !string.IsNullOrEmpty(ClosingPrefabPath);

		/// <summary>
		/// Has no MappingField attribute, so no record key is listed for it, unlike the durations
		/// around it.
		/// </summary>
		public float LoopingTimeSpan = 0.1f;

		[MappingField("fadeout_duration", MappingFieldOption.Optional)]
		public float FadeOutDuration = 0.0f;

		[MappingField("closing_duration", MappingFieldOption.Optional)]
		public float ClosingDuration = 0f;

		// sound
		[MappingField("sound_id", MappingFieldOption.Optional)]
		public string EffectSoundID = string.Empty;

		[MappingField("delta_pos", MappingFieldOption.Optional)]
		public Vector3 DeltaPosition = Vector3.zero;

		// pivot
		[MappingField("pivot_name", MappingFieldOption.Optional)]
		public string PivotName = string.Empty;
	}
}
