/*
 * A projectile that moves itself along its local x axis each frame and returns itself to an object
 * pool when done. The movement values come from BindAttackProto or from the TryStartMoving
 * arguments, and they are stored so the no-argument TryStartMoving can reuse them. While moving,
 * Update adds up the distance travelled. Once that sum passes the maximum distance, or a
 * non-penetrating bullet is hit, FreeBullet runs. FreeBullet stops the movement, invokes the
 * callback set by SetOnBulletFree, and hands the object to the bound pool, if one was set.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Pools;
using Telreto.ProjectD.Content.Binders;
using Telreto.ProjectD.Content.Protos;

namespace Telreto.ProjectD.Content.Controllers {
	[RequireComponent (typeof(AttackTypeBinder))]
	public class BulletController : BaseBehaviour {

		public const string _BULLET_TAG_ = "HERO_WEAPON";

		private enum BulletState {
			IDLE,
			UPDATE,
			VOID,
		}

		private ObjectPool _objectPool = null;
		private AttackTypeBinder _attackTypeBinder = null;

		/// <summary>
		/// Defaults used when TryStartMoving() runs before BindAttackProto has supplied real
		/// values.
		/// </summary>
		private Vector2 _bulletSpeed = Vector2.right;
		private BulletState _curState = BulletState.IDLE;

		private bool _isPenetrating = true;
		private float _bulletMaxDistance = 1f;
		private float _movingDistance = 0f;

		private System.Action _onBulletFree = null;

		public Vector2 Speed {
			get { return _bulletSpeed; }
		}

		public float MaxDistance {
			get { return _bulletMaxDistance; }
		}

		public float GetRemainDistance() {
			return _bulletMaxDistance - _movingDistance;
		}

		/// <summary>
		/// For example, 2 units moved of a reach of 4 gives 0.5. The value can pass 1 on the frame
		/// the bullet is freed, because Update frees only after the distance is strictly greater
		/// than the maximum.
		/// </summary>
		public float GetCurDistanceRate() {
			return _movingDistance / _bulletMaxDistance;
		}

		protected override void _OnAwake() {
			gameObject.tag = _BULLET_TAG_;
		}

		public void SetOnBulletFree(System.Action onBulletFree) {
			_onBulletFree = onBulletFree;
		}

		public void BindAttackProto(RunnerAttackProto attackProto) {
			_bulletSpeed = new Vector2(attackProto.BulletSpeed, 0f);
			_bulletMaxDistance = attackProto.Reach;
			_isPenetrating = attackProto.IsPenetrating;
		}

		// skill's Proto가 null인 경우, 기본적으로 skill 내 attackInfo의 값을 그대로 사용합니다.
		// Proto가 null이 아닌 경우에는, skill의 attackInfo 정보와 Proto의 정보를 곱연산으로 합성해서 쓰게 됩니다.
		public void BindAttackTypeInfo(AttackInfo attackInfo, RunnerSkillProto skillProto = null) {
			// Fetched on first use rather than in _OnAwake. RequireComponent ensures the component
			// exists on the object.
			if(_attackTypeBinder == null) {
				_attackTypeBinder = GetComponent<AttackTypeBinder>();
			}

			_attackTypeBinder.BindAttackInfo(attackInfo, skillProto);
		}

		public void BindObjectPool(ObjectPool objectPool) {
			_objectPool = objectPool;
		}

		public void BindParentLineRoot(Transform lineTransform) {
			Vector3 thisPos;

			thisPos = this.transform.localPosition;
			// Assigning parent keeps the world position, so the new local x still matches the old
			// world x, while y and z are restored from the old local values below.
			this.transform.parent = lineTransform;
			
			thisPos.x = this.transform.localPosition.x;
			this.transform.localPosition = thisPos;
			
			Quaternion thisRotation;
			
			thisRotation = this.transform.localRotation;
			// Zeroes the rotation relative to the new parent, so local x motion in Update follows
			// that parent's x axis.
			thisRotation.eulerAngles = Vector3.zero;
			this.transform.localRotation = thisRotation;
		}

		public bool TryStartMoving() {
			return TryStartMoving(_bulletSpeed, _bulletMaxDistance, _isPenetrating);
		}

		public bool TryStartMoving(float speed, float dist, bool penetrating) {
			return TryStartMoving(new Vector2(speed, 0f), dist, penetrating);
		}

		public bool TryStartMoving(Vector2 speed, float dist, bool penetrating) {
			_bulletSpeed = speed;
			_bulletMaxDistance = dist;
			_isPenetrating = penetrating;
			
			_curState = BulletState.UPDATE;
			// Resetting the distance lets a pooled bullet start a fresh flight.
			_movingDistance = 0f;

			return true;
		}

		private void Update() {
			// Only the UPDATE state moves the bullet; IDLE before launch and VOID after release
			// leave it still.
			if(_curState.Equals(BulletState.UPDATE)) {
				Vector3 locPos;

				locPos = this.transform.localPosition;

				Vector2 moveSpeed;

				moveSpeed = _bulletSpeed * Time.deltaTime;
				
				locPos.x += moveSpeed.x;

				// A y speed is split across y and z: Cos 60° is 0.5, so y rises by twice
				// moveSpeed.y and z falls by about 0.866 times it. The distance count below still
				// uses only the speed magnitude.
				if (_bulletSpeed.y != 0) {
					// Mathf.Cos and Mathf.Sin take radians: the angle is 60 degrees.
					locPos.y += moveSpeed.y / Mathf.Cos (60f * Mathf.Deg2Rad);
					locPos.z -= moveSpeed.y * Mathf.Sin (60f * Mathf.Deg2Rad);
				}

				// With speed (8, 0) and a deltaTime of 0.125, each frame adds 1. With a reach of
				// 2, the sum is 2 after two frames and is not yet greater, so the bullet is freed
				// on the third frame.
				_movingDistance += moveSpeed.magnitude;
				
				this.transform.localPosition = locPos;

				if(_movingDistance > _bulletMaxDistance) {
					FreeBullet();
				}
			}
		}

		// * 보통 EnemyController에서 아래 메소드를 참조하게 합니다.
		public void HitByEnemy(EnemyController enemyCtrl) {
			// Penetrating bullets ignore hits and fly on until their distance runs out.
			if(!_isPenetrating) {
				FreeBullet();
			}
		}

		public void FreeBullet() {
			// The state is set first so Update stops moving the bullet before the callback and the
			// pool release run.
			_curState = BulletState.VOID;

			if(_onBulletFree != null) {
				_onBulletFree();
			}

			if(_objectPool != null) {
				_objectPool.FreeObject(gameObject);
			}
		}
	}
}
