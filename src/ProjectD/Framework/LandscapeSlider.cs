/*
 * Keeps a stack of landscape layers scrolling in parallax with a bound camera. Each Update
 * refreshes the world center of the bounds and drifts any auto-moving layers along world x. It
 * then measures how far the camera's local position moved since the last frame, shifts every layer
 * the opposite way scaled by its MovementRatio and _movScale, and moves this root by the camera's
 * own delta so the stack travels with the camera. Until BindCamera runs, the delta stays zero.
 * Start first renumbers renderer sorting orders by list order, then registers the auto-moving
 * layers.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

using Telreto.ProjectD.Framework.Configs;

namespace Telreto.ProjectD.Framework
{
	public class LandscapeSlider : MonoBehaviour
	{
		public List<LayerWithInfo>	Layers{	get{return _layers;} }
		public string				SortingLayerName{get{return _sortingLayerName;}}
		public Vector2				ScrolledPixel{ get{ return _scrolledPixel; } }
		public Bounds				Bounds{ get{ return _bounds; } }
		public Bounds 				GlobalBounds{ get{ return _globalBounds;}}
		public Vector2				CanvasSize{get{return _canvasSize;}}
		public Vector2				SubCanvasSize{get{return _subCanvasSize;}}
		
		/// <summary>
		/// Inspector-editable pairing of a layer with its parallax factor and a constant horizontal
		/// drift; the constructor leaves AutoMovement at zero, so such a layer does not drift.
		/// </summary>
		[Serializable]
		public class LayerWithInfo
		{
			public LandscapeLayer Layer;
			/// <summary>
			/// Multiplier on each scroll step for this layer: 0 leaves its local position alone, so
			/// it rides along with the root and the camera.
			/// </summary>
			public float MovementRatio;
			/// <summary>
			/// World x speed per second used by _UpdateAutoMovement; only layers that are nonzero
			/// when _InitLayers runs at Start get drift.
			/// </summary>
			public float AutoMovement;
			
			public LayerWithInfo(LandscapeLayer layer, float movementRatio)
			{
				this.Layer = layer;
				this.MovementRatio = movementRatio;
				AutoMovement = 0;
			}
		}
		
		[SerializeField]
		private List<LayerWithInfo>	_layers = new List<LayerWithInfo>();
		
		private List<LayerWithInfo>	_autoMovementLayers = new List<LayerWithInfo>();
		
		[SerializeField]
		private string	_sortingLayerName;
		
		/// <summary>
		/// Running total of every delta passed to ScrollBy, taken before _movScale and the ratio
		/// conversion.
		/// </summary>
		[SerializeField]
		private Vector2	_scrolledPixel;
		
		[SerializeField]
		private Bounds	_bounds;
		
		private Bounds	_globalBounds = new Bounds ();
		
		[SerializeField]
		private Vector2	_canvasSize;
		
		[SerializeField]
		private Vector2	_subCanvasSize;
		
		
		private Camera	_camera;
		
		private Transform	_cameraTransform;			// camera alpha movement

		private Transform	_cachedTransform;
		
		private Vector3		_prevCameraPosition;		// camera alpha movement
		
		private Vector3		_cameraDelta = Vector3.zero;
		
		private float		_prevOrthographicSize = 0;	// bounds 재계산을 위해..
		
		private float		_prevAspect = 0;
		
		[SerializeField]
		private float _movScale = 0.6f;

		public void		BindCamera( Camera camera )
		{
			BindCamera( camera, camera.transform.localPosition );
		}
		
		/// <summary>
		/// Stores the camera and the position the first frame's delta is measured from, applies the
		/// current _cameraDelta to this root, and rebuilds bounds if size or aspect changed. The
		/// one-argument overload passes the camera's present local position, so the first Update
		/// sees no movement.
		/// </summary>
		public void		BindCamera( Camera camera, Vector3 prevCameraPosition )
		{
			_camera = camera;
			_cameraTransform = camera.transform;

			_prevCameraPosition = prevCameraPosition;
			
			_SyncCameraPosition ();
			_SyncBounds ();
		}
		
		public void		Awake()
		{
			_cachedTransform = transform;
		}
		
		public void		Start()
		{
			_RefreshZOrder();
			
			_InitLayers();
		}
		
		public void		Update()
		{
			// world position 에서 global bounds center 를 update 한다.
			Vector3 worldPos = _bounds.center + transform.position;
			_globalBounds.center = worldPos;

			// Drift runs first; _SyncPosition then relies on the delta that _UpdateDelta has just
			// computed.
			_UpdateAutoMovement ();
			
			_UpdateDelta ();
			
			_SyncPosition ();
		}
		
		private void	_UpdateDelta()
		{
			if ( _cameraTransform == null )
			{
				return;
			}

			Vector3 cameraPos = _cameraTransform.localPosition;

			_cameraDelta = cameraPos - _prevCameraPosition;
			_prevCameraPosition = cameraPos;			
		}
		
		private void	_SyncPosition()
		{
			// The camera's world delta becomes pixels and is negated so layers slide against the
			// camera's movement; ScrollBy takes a Vector2, so the z part is dropped.
			Vector3 deltaPixel = -_cameraDelta * LandscapeConfig.PixelToWorldRatio;

			ScrollBy ( deltaPixel );
			
			_SyncCameraPosition ();
		}
		
		private void	_SyncCameraPosition()
		{
			Vector3 localPos = _cachedTransform.localPosition;
			localPos += _cameraDelta;
			_cachedTransform.localPosition = localPos;
		}
		
		private void	_SyncBounds()
		{
			float orthographicSize = _camera.orthographicSize;
			float aspect = _camera.aspect;
			
			// Bounds come only from CanvasSize, yet they are rebuilt only when orthographic size
			// or aspect changes, so changing CanvasSize alone does not rebuild them.
			if ( _prevOrthographicSize == orthographicSize &&
				_prevAspect == aspect )
			{
				return;
			}

			float realCanvasHeight = CanvasSize.y * LandscapeConfig.WorldToPixelRatio;
			float realCanvasWidth = CanvasSize.x * LandscapeConfig.WorldToPixelRatio;

			Bounds boundsResult = new Bounds(
				new Vector3 ( 0, 0, 0 ),
				new Vector3 (realCanvasWidth, realCanvasHeight));
			
			SetBounds ( boundsResult );

			_prevOrthographicSize = orthographicSize;
			_prevAspect = aspect;
			
			Vector3 lossyScale = transform.lossyScale;
			// Size takes the full lossy scale, but the local center is added to the world position
			// unscaled.
			var globalBoundsSize = Vector3.Scale (_bounds.size , lossyScale );
			var globalBoundsCenter = _bounds.center + transform.position;

			_globalBounds.size = globalBoundsSize;
			_globalBounds.center = globalBoundsCenter;
		}

		// editor mode..
		[ContextMenu("Sync Bound")]
		private void	_EditorSyncBound()
		{
			// Looks up the first camera under this object's parent, rebuilds the bounds, and for a
			// perspective camera rescales this object; _globalBounds is left unchanged.
			_camera = transform.parent.GetComponentInChildren<Camera> ();

			float orthographicSize = _camera.orthographicSize;
			float aspect = _camera.aspect;
			
			if ( _prevOrthographicSize == orthographicSize &&
			    _prevAspect == aspect )
			{
				return;
			}
			
			float realCanvasHeight = CanvasSize.y * LandscapeConfig.WorldToPixelRatio;
			float realCanvasWidth = CanvasSize.x * LandscapeConfig.WorldToPixelRatio;
			
			Bounds boundsResult = new Bounds(
				new Vector3 ( 0, 0, 0 ),
				new Vector3 (realCanvasWidth, realCanvasHeight));
			
			SetBounds ( boundsResult );

			// 3D 라서 지형을 perspective 기준으로 위에서 봐서 그렇다. 바닥에 있어서는 안된다.
			if ( !_camera.orthographic )
			{
				float distance = Vector3.Distance ( _camera.transform.position, transform.position );

				// 2·tan(fov/2)·distance is the frustum height at the slider's distance; times
				// aspect gives the visible width, and dividing by the canvas width makes the
				// canvas fill it. E.g. fov 60, distance 10: height ≈ 11.55, aspect 1.5 gives width
				// ≈ 17.32, and a canvas width of 10 gives a scale of about 1.73.
				float targetPixel = 2;
				float fovValue = _camera.fieldOfView;
				targetPixel *= Mathf.Tan ( Mathf.PI * fovValue / 360.0f );
				targetPixel *= distance;

				float width = targetPixel * aspect;

				float scale = width / realCanvasWidth;
				
				Vector3 localScale = new Vector3 ( scale, scale, 1 );
				transform.localScale = localScale;
			}
			_prevOrthographicSize = orthographicSize;
			_prevAspect = aspect;
		}
		
		public void ScrollBy( Vector2 deltaPixel )
		{
			_scrolledPixel += deltaPixel;
			
			// Each layer moves in local space by deltaPixel × _movScale × WorldToPixelRatio × its
			// MovementRatio; with _movScale 0.6 and a ratio of 0.5, a layer moves 0.3 of the
			// converted step.
			Vector2 mov = deltaPixel * _movScale * LandscapeConfig.WorldToPixelRatio;

			for ( int i = 0; i < _layers.Count ; ++ i )
			{
				LandscapeLayer layer = _layers[i].Layer;
				float ratio = _layers[i].MovementRatio;
			
				Vector3 localPos = layer.transform.localPosition;
				Vector3 delta = mov * ratio;
				Vector3 newPos = localPos + delta;
				layer.transform.localPosition = newPos;
			}
		}
		
		public void		SetSortingLayer( string name )
		{
			_sortingLayerName = name;
		}

		public void		SetCanvasSize( Vector2 defCanvasSize, Vector2 maxCanvasSize )
		{
			_canvasSize = defCanvasSize;
			_subCanvasSize = maxCanvasSize;
		}

		public void		SetBounds( Bounds bounds )
		{
			_bounds = bounds;
		}

		/// <summary>
		/// Sets the movement scale.
		/// </summary>
		/// <param name="movScale">Effect to all movements.</param>
		public void		SetMovementScale( float movScale )
		{
			_movScale = movScale;
		}
		
		public float	MovementScale{ get{ return _movScale; } }
		
		private void	_UpdateAutoMovement()
		{
			if ( _autoMovementLayers.Count == 0 )
				return;
		
			float deltaTime = Time.deltaTime;
	
			for ( int i = 0; i < _autoMovementLayers.Count; ++ i )
			{
				LandscapeLayer layer = _autoMovementLayers[i].Layer;
				Vector3 pos = layer.transform.position;
				pos.x += _autoMovementLayers[i].AutoMovement * deltaTime;
				layer.transform.position = pos;
			}
		}
		
		private void		_InitLayers()
		{
			// Cleared first so that a repeated call does not list a layer twice.
			_autoMovementLayers.Clear();
			
			for ( int i = 0; i < _layers.Count; ++ i )
			{
				_layers[i].Layer.InitLayer ( this );
				
				if ( _layers[i].AutoMovement != 0 )
				{
					_autoMovementLayers.Add ( _layers[i] );
				}
			}
		}
		
		private void	_RefreshZOrder()
		{ 
			// Walks a copy of the list and gives every renderer under each layer the next value of
			// one shared counter, keeping each layer's existing relative order. E.g. layer 0 with
			// orders {5, 2} becomes {1, 0}, and a single renderer on layer 1 becomes 2, so earlier
			// entries sort below later ones. Null layers are skipped.
			List<LayerWithInfo> clonedlayers = new List<LayerWithInfo>(_layers);
			
			int order = 0;
            for (int i = 0; i < clonedlayers.Count; i++)
			{
				LayerWithInfo li = clonedlayers[i];
				
		        LandscapeLayer l = li.Layer;
                if (l == null) continue;

		        Renderer[] renderers = l.GetComponentsInChildren<Renderer>();
                Array.Sort(renderers, (item1, item2) =>
                {
                    return item1.sortingOrder.CompareTo(item2.sortingOrder );
                });

		        for (int k = 0; k < renderers.Length; k++)
		        {
		            Renderer renderer = renderers[k];
		            renderer.sortingLayerName = SortingLayerName;
		            renderer.sortingOrder = order++;
		        }
			}
		}
		
		private void 	_UpdateOnEditorMode()
		{
			_RefreshZOrder ();
		}
	}
}
