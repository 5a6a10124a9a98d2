/*
 * Holds a projectile's tuning values: id, guidance flag, moving speed, remove delay, easing types
 * and maximum height.
 */
using UnityEngine;
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Protos
{
	[Mappable]
	public class ProjectileProto
	{
		#region 필드
		[MappingField("projectile_id", MappingFieldOption.Required)]
		public string ProjectileID = string.Empty;

		[MappingField("projectile_on_guide", MappingFieldOption.Optional)]
		public bool IsOnGuide = false;

		[MappingField("projectile_speed", MappingFieldOption.Optional)]
		public float MovingSpeed = 15.0f;

		/// <summary>
		/// EasingType, LocalHeightEasingType and MaxHeight carry no MappingField attribute and
		/// start from these initial values.
		/// </summary>
		public EasingType EasingType = EasingType.Linear;
		public EasingType LocalHeightEasingType = EasingType.Spring;

		[MappingField("remove_delay", MappingFieldOption.Optional)]
		public float RemoveDelay = 0f;

		public float MaxHeight = 0;
        #endregion
    }
}
