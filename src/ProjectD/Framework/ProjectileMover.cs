/*
 * Moves a projectile in parent-local space along _targetDir, pacing each frame by the slope of an
 * easing curve over _movingDuration, and snaps to _targetPos once normalized time reaches 1. After
 * CachingLocalTransform picks the first child and SetLocalMoving gives an offset, that child also
 * rises along the offset and returns, peaking mid-flight.
 */
using System;
using UnityEngine;

namespace Telreto.ProjectD.Framework
{
	public class ProjectileMover : BaseMover
	{
		private Transform		_localTransform;
		private Vector3			_localMove = Vector3.zero;
		private Vector3			_localTransformInitPos = Vector3.zero;
		private EasingType		_localMoveEasingType = EasingType.Linear;

		public void	CachingLocalTransform( Vector3 deltaPos )
		{
			// Only the first child is used, and deltaPos, not the child's current position,
			// becomes the base of its offset.
			if ( transform.childCount > 0 )
			{
				_localTransform = transform.GetChild ( 0 ) as Transform;
				
				_localTransformInitPos = deltaPos;
			}
		}
		
		public override void	InitPosition ( Vector3 position)
		{
			Vector3 targetPos = position;

			_SetCurrentPosition ( targetPos );
			
			_NotifyCurrentPositionUpdated ();
		}
		
		public void	SetLocalMoving( Vector3 localMove, EasingType localEasingType )
		{
			_localMove = localMove;
			_localMoveEasingType = localEasingType;
		}

		protected override bool		_TryGetNextFramePos(out Vector3 nextFramePos)
		{
			float deltaTime = Time.deltaTime;	// for stop watch.

			// While deltaTime is zero the projectile stays put and its easing clock does not
			// advance.
			if ( deltaTime == 0 )
			{
				nextFramePos = CurrentPosition;
				return true;
			}

			float oneFrameSpeedBasedOneSecond = 1 / _movingDuration;
			
			float normalTimeBefore = _movingLocalTime * oneFrameSpeedBasedOneSecond;
			
			float normalTimeAfter = normalTimeBefore + deltaTime * oneFrameSpeedBasedOneSecond;
			
			if ( normalTimeAfter < 1.0f )
			{
				EasingHelper.EasingFunction func = EasingHelper.GetEasingFunction( _easingType );

				// code 왔다갔다하는거 줄이기.
				float easingBefore = func( 0, 1, normalTimeBefore );
				float easingAfter = func ( 0, 1, normalTimeAfter );
				
				float nomalTimeDelta = normalTimeAfter - normalTimeBefore;
				float easingDelta = easingAfter - easingBefore;
				
				// Distance is speed × deltaTime × the easing slope over this frame; linear easing
				// has a slope of 1. E.g. duration 2 s, 1 s elapsed and dt 0.1 take normalized time
				// from 0.5 to 0.55.
				float speedScale = easingDelta / nomalTimeDelta;
				
				float maxDeltaMoving = _movingSpeed * deltaTime * speedScale;
				
				Vector3 curPosition = CurrentPosition;

				curPosition += _targetDir * maxDeltaMoving;

				nextFramePos = curPosition;
				
				_movingLocalTime += Time.deltaTime;

				if ( !_localMove.Equals ( Vector3.zero ) && _localTransform != null )
				{
					EasingHelper.EasingFunction localfunc = EasingHelper.GetEasingFunction( _localMoveEasingType );
					
					float localEasingScale = 0.0f;
					
					// Both halves feed the local easing an input that climbs 0→1 and falls back,
					// so t = 0.25 and t = 0.75 give the same offset.
					if ( normalTimeAfter < 0.5f )
					{
						localEasingScale = localfunc ( 0, 1, normalTimeAfter * 2 );
					}
					else
					{
						localEasingScale = localfunc ( 0, 1, (1.0f - normalTimeAfter ) * 2 );
					}
					
					Vector3 newLocalPos = _localTransformInitPos + _localMove * localEasingScale;
					
					_localTransform.localPosition = newLocalPos;
				}
			}
			else
			{
				// The frame that would reach the end stops movement and returns the exact target
				// instead of overshooting it.
				StopMoving ();
				nextFramePos = _targetPos;
			}

			return true;
		}

		protected override void _SetCurrentPosition(Vector3 pos)
		{
			CachedTransform.localPosition = pos;
		}
	}
}
