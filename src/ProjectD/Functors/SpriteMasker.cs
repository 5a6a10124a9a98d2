/*
 * Toggles a mask effect on an NGUI UI2DSprite by swapping its material's shader between
 * _effectShader and _targetShader. Turning it on also passes the sprite's texture, the mask
 * texture and the _pos and _scale vectors to the material; SetMaskInfo resends only the vectors.
 * Each change sends RemoveFromPanel to the sprite's object and ends with MarkAsChanged.
 */
using UnityEngine;

namespace Telreto.ProjectD.Functors
{
	public class SpriteMasker : MonoBehaviour
	{
		[SerializeField]
		private UI2DSprite _targetSprite;

		[SerializeField]
		private Texture _MaskSprite;

		[SerializeField]
		private Shader _targetShader;

		[SerializeField]
		private Shader _effectShader;

		private bool _effectSwitch = false;
		
		[SerializeField, HideInInspector]
		public Vector2 _pos = Vector2.zero;
		
		[SerializeField, HideInInspector]
		public Vector2 _scale = Vector2.one;

		public void OnEffect()
		{
			if ( _effectSwitch )
			{
				return;
			}

			if ( _targetSprite == null )
			{
				return;
			}

			_effectSwitch = true;

			_targetSprite.SendMessage ( "RemoveFromPanel" );

			_targetSprite.material.shader = _effectShader;

			_targetSprite.material.SetTexture ( "_MainTex", _targetSprite.sprite2D.texture );
			
			_targetSprite.material.SetTexture ( "_Mask", _MaskSprite );

			_targetSprite.material.SetVector ( "_pos", _pos );
			
			_targetSprite.material.SetVector ( "_scale", _scale );

			_targetSprite.MarkAsChanged();			
		}

		public void OffEffect()
		{
			if ( _targetSprite == null )
			{
				return;
			}

			_effectSwitch = false;
			
			_targetSprite.SendMessage ( "RemoveFromPanel" );

			_targetSprite.material.shader = _targetShader;
			
			_targetSprite.MarkAsChanged();			
		}
		
		public void SetMaskInfo()
		{
			if ( _targetSprite == null )
			{
				return;
			}
			
			_targetSprite.SendMessage ( "RemoveFromPanel" );

			_targetSprite.material.SetVector ( "_pos", _pos );
			
			_targetSprite.material.SetVector ( "_scale", _scale );

			_targetSprite.MarkAsChanged();
		}
		
		public void SetEffect(bool isActive)
		{
			// OnEffect skips when already on, but OffEffect always reapplies _targetShader;
			// comparing the flag here keeps either one from running again for the same state.
			if ( _effectSwitch == isActive )
			{
				return;
			}
			
			if ( isActive )
			{
				OnEffect ();
			}
			else
			{
				OffEffect ();
			}
		}
	}
}
