/*
 * Drives four overlapping effects on a Spine skeleton, namely flash, inner tint, outline and
 * highlight, through one glitter shader whose properties are kept in two shared dictionaries. Show
 * and Start calls record an effect's order and enable shader flags only if no higher-ranked effect
 * is active. Each Update advances timers, then lets highlight write its values if it outranks the
 * rest, and otherwise outline, then inner or else flash. An effect that applies pushes both
 * dictionaries to the skeleton; with nothing shown, the effect shader is disabled. At equal order,
 * highlight beats the others and inner beats flash.
 */
using System.Collections.Generic;

using UnityEngine;

using Telreto.MRInspector;

using Telreto.ProjectD.Framework.Configs;

namespace Telreto.ProjectD.Functors
{
	public class SpineGlitter : MRBehaviour
	{
		public enum GlitterColorState
		{
			Target,
			Targetable,
			None
		}

		[SerializeField, HideInInspector]
		private Shader _glitterShader;
		
		[SerializeField]
		private SkeletonAnimation _targetSkelAni;

		[SerializeField]
		private float _flashDuration;

		// state
		private float _flashPlayTime;
		
		private float _highlightPlayTime;
		
		private float _outlinePlayTime;
		
		private bool _isShowFlash = false;
		
		private bool _isShowInner = false;
		
		private bool _isShowOutLine = false;
		
		private bool _isShowHighlight = false;

		private int _highlightOrder;

		private int _innerOrder;
		
		private int _flashOrder;

		private int _outLineOrder;
		
		/// <summary>
		/// A negative duration never expires; 0 expires on the first highlight update, because the
		/// timer starts at 0.
		/// </summary>
		private float _highlightDuration = -1f;
		
		/// <summary>
		/// The outline expires only when this is positive, so 0 behaves like a negative value.
		/// </summary>
		private float _outlineDuration = -1f;

		// start value
		[SerializeField]
		private Color _flashColor = Color.white;

		[SerializeField]
		private Color _innerColor = Color.white;

		[SerializeField]
		private bool _innerVivid = true;

		[SerializeField]
		private float _outLineWidth = 2.0f;
		
		[SerializeField]
		private Color _outLineColor = Color.white;
		
		[SerializeField]
		private float _highlightWidth = 4.0f;
		
		[SerializeField]
		private Color _highlightInnerColor = Color.white;
		
		[SerializeField]
		private Color _highlightOutlineColor = Color.white;


		/// <summary>
		/// Property values keyed by the constant names below; entries persist, so a value written
		/// by one effect stays until another overwrites it.
		/// </summary>
		private Dictionary<string, Color32> _colorDict = new Dictionary<string, Color32>();
		
		private Dictionary<string, float> _floatDict = new Dictionary<string, float>();

		private const string OUTLINE_COLOR = "_OutLineColor";
		
		private const string OUTLINE_WIDTH = "_OutLineWidth";
		
		private const string USE_OUTLINE = "_UseOutLine";
		
		private const string INNER_COLOR = "_InnerColor";
		
		private const string USE_INNER = "_UseInner";
		
		private const string USE_VIVID = "_UseVivid";

		public Shader GlitterShader
		{
			get
			{
				if ( _glitterShader == null )
				{
					// Looks the shader up by name only when none is serialized, and caches the
					// result in the field.
					_glitterShader = Shader.Find ( "Sprites/Spine" );
				}
				return _glitterShader;
			}
		}

		// for unity
		public void Awake()
		{
		}

		public void Update()
		{
			_UpdateTime ();

			if ( _UpdateHighLight() )
			{

			}
			else
			{
				_UpdateOutLine ();

				if ( _UpdateInner () )
				{

				}
				else if ( _UpdateFlash () )
				{

				}
				else
				{

				}
			}

            if (!_isShowFlash
                && !_isShowHighlight
                    && !_isShowInner
                        && !_isShowOutLine )
            {
                _targetSkelAni.DisableEffectShader ();
            }
        }

		private void _UpdateTime()
		{
			if ( _isShowFlash )
			{
				// Flash uses unscaled time, so it still ends while Time.timeScale is 0; highlight
				// and outline use scaled time and count only with a positive duration.
				_flashPlayTime += Time.unscaledDeltaTime;
			}

			if ( _isShowHighlight && _highlightDuration > 0.0f )
			{
				_highlightPlayTime += Time.deltaTime;
			}
			
			if ( _isShowOutLine && _outlineDuration > 0.0f )
			{
				_outlinePlayTime += Time.deltaTime;
			}
		}
		
		// for flash
		public void StartFlash(int order)
		{
			// State is recorded even when outranked; while blocked the flash cannot expire, and
			// once the blocker hides, Update applies it and ends it on the first frame its time
			// has passed.
			_flashOrder = order;
			_isShowFlash = true;
			_flashPlayTime = 0f;

			if ( _isShowHighlight && _highlightOrder >= order )
			{
				return;
			}

			
			// 리턴 시켜주기..
			if ( _isShowInner && _innerOrder >= order )
			{
				return;
			}

			_floatDict[ USE_INNER ] = 1;
			
			_UpdateFlash ();
		}

		private void _StopFlash()
		{
			_isShowFlash = false;
			
			if ( !_isShowHighlight && !_isShowInner )
			{
				_floatDict[ USE_INNER ] = 0;
				_colorDict[INNER_COLOR] = Color.clear;
			}
		}
		
		private bool _UpdateFlash()
		{
			if ( !_isShowFlash )
			{
				return false;
			}

			if ( _isShowHighlight  && _highlightOrder >= _flashOrder )
			{
				return false;
			}

			if ( _isShowInner && _innerOrder >= _flashOrder )
			{
				return false;
			}

			_colorDict[INNER_COLOR] = _flashColor; 
			
			_targetSkelAni.SetGlitterEffectShader ( GlitterShader, _colorDict, _floatDict );
			

			// Expiry is checked after the flash color is pushed, so the final frame still shows
			// it.
			if ( _flashPlayTime >= _flashDuration )
			{
				_StopFlash();

				return false;
			}

			return true;
		}
		
		// for outline
		public void ShowOutLine( int order, float duration = -1.0f )
		{
			_outLineOrder = order;
			_isShowOutLine = true;
			_outlinePlayTime = 0f;
			_outlineDuration = duration;

			if ( _isShowHighlight && _highlightOrder >= order )
			{
				return;
			}

			_floatDict[USE_OUTLINE] = 1;
			
			// The inner flag is cleared when neither inner nor flash is active, leaving only the
			// outline flag on.
			if ( !_isShowInner && !_isShowFlash )
			{
				_floatDict[USE_INNER] = 0;
			}

			_UpdateOutLine ();
		}

		public void HideOutLine()
		{
			_isShowOutLine = false;

			// The outline width and color are restored only when highlight is off, since highlight
			// writes its own values into the same keys.
			if ( !_isShowHighlight )
			{
				_floatDict[USE_OUTLINE] = 0;
				_floatDict[OUTLINE_WIDTH] = _outLineWidth;
				_colorDict[OUTLINE_COLOR] = _outLineColor;
			}
			
			if ( _isShowHighlight || _isShowInner || _isShowFlash )
			{
				_floatDict[ USE_INNER ] = 1;
			}
		}

		private bool _UpdateOutLine()
		{
			if ( !_isShowOutLine )
			{
				return false;
			}
			
			if ( _isShowHighlight && _highlightOrder >= _outLineOrder )
			{
				return false;
			}

			_floatDict[OUTLINE_WIDTH] = _outLineWidth;
			_colorDict[OUTLINE_COLOR] = _outLineColor; 
			
			_targetSkelAni.SetGlitterEffectShader ( GlitterShader, _colorDict, _floatDict );
			
			if ( _outlinePlayTime >= _outlineDuration  && _outlineDuration > 0.0f )
			{
				HideOutLine();
				return false;
			}

			return true;
		}
		
		// for inner
		public void ShowInner( int order )
		{
			_innerOrder = order;
			_isShowInner = true;

			if ( _isShowHighlight && _highlightOrder >= order )
			{
				return;
			}

			// Like _UpdateInner, a flash blocks inner only at a strictly higher order.
			if ( _isShowFlash && _flashOrder > order )
			{
				return;
			}

			_floatDict[USE_INNER] = 1;
			
			if ( _innerVivid )
			{
				_floatDict[USE_VIVID] = 1;
			}
			else
			{
				_floatDict[USE_VIVID] = 0;
			}
			_UpdateInner ();
		}

		public void HideInner()
		{
			_isShowInner = false;

			if ( !_isShowHighlight && !_isShowFlash )
			{
				_floatDict[USE_INNER] = 0;
				_floatDict[USE_VIVID] = 0;
				_colorDict[INNER_COLOR] = Color.clear;
			}
		}
		
		private bool _UpdateInner()
		{
			if ( !_isShowInner )
			{
				return false;
			}

			if ( _isShowHighlight &&  _highlightOrder >= _innerOrder )
			{
				return false;
			}

			if ( _isShowFlash && _flashOrder > _innerOrder )
			{
				return false;
			}
			
			_colorDict[INNER_COLOR] = _innerColor;

			_targetSkelAni.SetGlitterEffectShader ( GlitterShader, _colorDict, _floatDict );
			
			return true;
		}

		// for shot
		public void	ShowHighLight( int order, float duration = -1.0f )
		{
			_highlightOrder = order;
			_isShowHighlight = true;
			_highlightDuration = duration;
			_highlightPlayTime = 0f;
		
			// Strict comparisons let highlight win ties; it turns on both flags because it writes
			// both inner and outline values.
			if ( _isShowInner && _innerOrder > order)
			{
				return;
			}
			
			if ( _isShowFlash && _flashOrder > order )
			{
				return;
			}
			
			if ( _isShowOutLine && _outLineOrder > order )
			{
				return;
			}
			
			_floatDict[USE_INNER] = 1;

			_floatDict[USE_OUTLINE] = 1;
	

			_UpdateHighLight ();
			
		}

		public void HideHighLight()
		{
			_isShowHighlight = false;

			if ( !_isShowInner && !_isShowFlash )
			{
				_floatDict[USE_INNER] = 0;
			}

			// Highlight's outline width and color stay in the dictionary; an active outline
			// rewrites them on its next update.
			if ( !_isShowOutLine )
			{
				_floatDict[USE_OUTLINE] = 0;
			}
			
		}

		private bool _UpdateHighLight()
		{
			if ( !_isShowHighlight )
			{
				return false;
			}
			
			if ( _isShowInner && _innerOrder > _highlightOrder )
			{
				return false;
			}
			if ( _isShowFlash && _flashOrder > _highlightOrder )
			{
				return false;
			}

			if ( _isShowOutLine && _outLineOrder > _highlightOrder )
			{
				return false;
			}

			_colorDict[INNER_COLOR] = _highlightInnerColor;
			
			_floatDict[OUTLINE_WIDTH] = _highlightWidth;
			_colorDict[OUTLINE_COLOR] = _highlightOutlineColor;

			_targetSkelAni.SetGlitterEffectShader ( GlitterShader, _colorDict, _floatDict );
			
			// A duration of 0 hides after the first application; a negative duration never hides.
			if ( _highlightDuration >= 0 && _highlightPlayTime >= _highlightDuration )
			{
			
				HideHighLight();

				return false;
			}

			return true;
		}

		public void		InitializeColors( bool isAllyTeam )
		{
			// Overrides the serialized widths with fixed values and takes the outline color from
			// AppConfig by team; the updates read these fields each frame, so a showing effect
			// picks them up on its next update.
			AppConfig appConfig = StaticSingleton<AppConfig>.Instance;
			
			_highlightWidth = 8.0f;
			
			_outLineWidth = 4.0f;
			
			if ( isAllyTeam )
			{
				_outLineColor = appConfig.TargetableAllyOutColor;
			}
			else
			{
				_outLineColor = appConfig.TargetableEnemyOutColor;
			}
		}
		
		public void SetInnerColor( Color innerColor )
		{
			_innerColor = innerColor;
		}
	}
}
