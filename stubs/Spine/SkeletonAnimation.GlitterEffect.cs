// Stand-in for the project's own additions to its spine-unity SkeletonAnimation copy (the copy is
// not in the repository): SetGlitterEffectShader and DisableEffectShader, called by
// Functors/SpineGlitter.cs. The skeleton keeps the effect shader and the property values pushed to
// it; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public partial class SkeletonAnimation
{
	private Shader _effectShader;
	private readonly Dictionary<string, Color32> _effectColors = new Dictionary<string, Color32>();
	private readonly Dictionary<string, float> _effectFloats = new Dictionary<string, float>();

	/// <summary>
	/// Draws the skeleton with the effect shader; the given values are set on it and stay set until
	/// the effect is disabled.
	/// </summary>
	public void SetGlitterEffectShader(Shader shader, Dictionary<string, Color32> colorDict, Dictionary<string, float> floatDict)
	{
		_effectShader = shader;
		foreach (var pair in colorDict)
		{
			_effectColors[pair.Key] = pair.Value;
		}
		foreach (var pair in floatDict)
		{
			_effectFloats[pair.Key] = pair.Value;
		}
	}

	/// <summary>
	/// Goes back to the skeleton's own shader, dropping the effect's values.
	/// </summary>
	public void DisableEffectShader()
	{
		_effectShader = null;
		_effectColors.Clear();
		_effectFloats.Clear();
	}
}
