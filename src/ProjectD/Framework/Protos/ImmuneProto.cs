/*
 * Describes an immunity: its type, a balloon text key, and a color gradient with its duration. The
 * gradient arrives as lists of color and alpha keys held in GradientInfo. TryPrepare turns those
 * lists into a Unity Gradient, which the Gradient property holds from then on; before that call
 * the property is null. EmptyImmune builds one shared instance on first use, with empty key lists.
 */
using System.Collections.Generic;
using UnityEngine;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Protos
{
	[Mappable]
	public class ImmuneProto
	{
		#region 필드
		static ImmuneProto _emptyImmune;

		[MappingField("immune_type", MappingFieldOption.Required)]
		ImmuneType _immuneType;

		[MappingField("gradient_info", MappingFieldOption.Required)]
		GradientInfo _gradientInfo;

		[MappingField("gradient_duration", MappingFieldOption.Required)]
		float _gradientDuration = 0.6f;

		[MappingField("balloon_text_key", MappingFieldOption.Required)]
		string _balloonTextKey;
		#endregion
		#region 프로퍼티
		public static ImmuneProto EmptyImmune
		{
			get
			{
				if(_emptyImmune == null)
				{			
					// Built on first read and reused afterwards; the gradient info is assigned by
					// hand here, and TryPrepare then yields a gradient with no keys.
					_emptyImmune = new ImmuneProto();
					_emptyImmune._gradientInfo = new GradientInfo();
					_emptyImmune.TryPrepare();
				}

				return _emptyImmune;
			}
		}

		public ImmuneType ImmuneType => _immuneType;

		public float GradientDuration => _gradientDuration;

		public Gradient Gradient {get; private set;}

		public string BalloonTextKey => _balloonTextKey;
		#endregion
		#region 메서드
		public bool TryPrepare()
		{
			// Builds a new Gradient from the key lists on each call, replacing the one made
			// before.
			Gradient = _gradientInfo.MakeGradient();
			return true;
		}
		#endregion
	}

	[Mappable]
	class GradientInfo
	{
		[MappingField("color_keys", MappingFieldOption.Optional)]
		List<ColorKey> _colorKeys = new List<ColorKey>();

		[MappingField("alpha_keys", MappingFieldOption.Optional)]
		List<AlphaKey> _alphaKeys = new List<AlphaKey>();

		public Gradient MakeGradient()
		{
			return new Gradient() {
				alphaKeys = _MakeGradientAlphaKey(),
				colorKeys = _MakeGradientColorKey()
			};
		}

		GradientAlphaKey[] _MakeGradientAlphaKey()
		{
			List<GradientAlphaKey> keys = new List<GradientAlphaKey>();
			foreach(var key in _alphaKeys)
			{
				// Keys are copied in list order, with no sorting or merging.
				keys.Add(new GradientAlphaKey(key.Alpha, key.Time));
			}
			return keys.ToArray();
		}

		GradientColorKey[] _MakeGradientColorKey()
		{
			List<GradientColorKey> keys = new List<GradientColorKey>();
			foreach(var key in _colorKeys)
			{
				// NGUI's parser reads the color string starting at offset 0 and turns it into a
				// Color.
				Color color = NGUIText.ParseColor(key.Color, 0);
				keys.Add(new GradientColorKey(color, key.Time));
			}
			return keys.ToArray();
		}
	}

	[Mappable]
	class ColorKey
	{
		[MappingField("color", MappingFieldOption.Required)]
		public string Color;

		[MappingField("time", MappingFieldOption.Required)]
		public float Time;
	}

	[Mappable]
	class AlphaKey
	{
		[MappingField("alpha", MappingFieldOption.Required)]
		public float Alpha;

		[MappingField("time", MappingFieldOption.Required)]
		public float Time;
	}
}
