/*
 * A dropped pickup that lands a random distance ahead of its spawn point. StartDrop stores the
 * possession and resets the timers. It picks a target x from a fixed offset plus runnerSpeed times
 * a random factor, and gives the RunnerJumper a random jump force. Each frame, Update copies the
 * jumper's height into the collider centre and the MoneyView, eases x toward the target, and
 * counts down the removal and invincibility timers. A HERO_BODY trigger plays a sound and sets the
 * flags. The component never removes itself: it only exposes WaitForRemove and RemovedByRunner.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Structures;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Views;

namespace Telreto.ProjectD.Content.Controllers {
	[RequireComponent(typeof(MoneyView))]
	[RequireComponent(typeof(BoxCollider))]
	[RequireComponent(typeof(RunnerJumper))]
	public class DropController : BaseBehaviour {

		private const float DROP_MIN_X = 3f;
		private const float TEMP_REMOVAL_DELAY = 10f;
		private const float INVINCIBLE_TIME = 0.5f;

		private DropPossession _possession;
		private MoneyView _moneyView;
		private RunnerJumper _jumper;
		private BoxCollider _collider;

		private Rangef DROP_RANGE_X = new Rangef(0.6f, 2f);
		private Rangef JUMP_FORCE_RANGE = new Rangef(5f, 15f);

		private EasingType _easingType = EasingType.QuadEaseOut;

		private float _moveDuration = 0f;
		private float _moveTime = 0f;
		
		private bool _startMove = false;

		private Vector3 _startPos = Vector3.zero;
		private Vector3 _targetPos = Vector3.zero;

		private bool _removedByRunner = false;
		private float _removeTime = 0f;

		private float _remainCollisionIgnoreTime = 0f;

		public bool WaitForRemove {
			// True after a pickup, which sets -1. It also usually becomes true about 10 seconds
			// after StartDrop, when the countdown steps below zero.
			get { return _removeTime < 0f; }
		}

		public bool RemovedByRunner {
			get { return _removedByRunner; }
		}

		public int Money {
			get {
				// Returns 0 before any StartDrop has supplied a possession.
				if(_possession == null)
					return 0;

				return _possession.Money;
			}
		}

		protected override void _OnAwake() {
			_moneyView = gameObject.GetComponent<MoneyView>();
			_jumper = gameObject.GetComponent<RunnerJumper>();
			_collider = gameObject.GetComponent<BoxCollider>();
		}

		public void StartDropMoney(Vector3 genLocalPos, float runnerSpeed, int money, bool isRuby) {
			if(_moneyView != null) {
				_moneyView.SetType(isRuby);
			}

			StartDrop(genLocalPos, runnerSpeed, new DropPossession(money));
		}

		public void StartDrop(Vector3 genLocalPos, float runnerSpeed, DropPossession possession) {
			_possession = possession;
			
			_removedByRunner = false;
			// Resetting both flags here lets the same object be dropped again.
			_removeTime = TEMP_REMOVAL_DELAY;

			_remainCollisionIgnoreTime = INVINCIBLE_TIME;
			
			this.transform.localPosition = genLocalPos;
			
			_startPos = genLocalPos;
			_targetPos = genLocalPos;
			
			_targetPos.x += DROP_MIN_X;
			// For example, with runnerSpeed 5 and a random factor of 1, the target is 3 + 5 = 8
			// units ahead of the start.
			_targetPos.x += runnerSpeed * DROP_RANGE_X.GetRandomValue();
			
			float distMove;
			
			distMove = Mathf.Abs(_startPos.x - _targetPos.x);
			
			float beJumpForce;
			
			beJumpForce = JUMP_FORCE_RANGE.GetRandomValue();
			
			_jumper.SetJumpForce(beJumpForce);
			
			// Each unit of distance adds 0.1 seconds, so the 8-unit example eases over 0.8
			// seconds.
			_moveDuration = distMove * 0.1f;
			_moveTime = 0f;
			
			_startMove = true;
		}

		private void Update() {
			// RunnerJumper를 적용한 높이 조정.
			if(_collider != null && _jumper != null) {
				Vector3 boundCenter;
				
				boundCenter = _collider.center;
				// The collider's centre follows the jump height, so the trigger area rises and
				// falls with the visible drop.
				boundCenter.y = _jumper.CurJumpPosY;
				
				_collider.center = boundCenter;
			}

			if(_moneyView != null && _jumper != null) {
				_moneyView.SetJumpHeight(_jumper.CurJumpPosY);
			}

			if(_jumper != null && _jumper.IsLanding) {
				_jumper.SetBound(0.5f);
			}

			// 이징 함수로 이동하는 Update 함수.
			if(_moveDuration > _moveTime) {
				_moveTime += Time.deltaTime;
				
				EasingHelper.EasingFunction fLerp;
				
				fLerp = EasingHelper.GetEasingFunction(_easingType);
				
				float dTime;
				
				dTime = _moveTime / _moveDuration;
				
				float pX;
				
				pX = fLerp(_startPos.x, _targetPos.x, dTime);
				
				Vector3 thisPos;
				
				thisPos = this.transform.localPosition;
				thisPos.x = pX;
				
				this.transform.localPosition = thisPos;
			}

			// Both timers only tick while the removal time is positive. After a pickup sets it to
			// -1, both stop.
			if(_removeTime > 0f) {
				_removeTime -= Time.deltaTime;
				_remainCollisionIgnoreTime -= Time.deltaTime;
			}
		}

		private void OnTriggerEnter(Collider coll) {
			// 무적시간
			if(_remainCollisionIgnoreTime > 0f)
				return;
			
			if(coll.CompareTag("HERO_BODY")) {
				SoundPlayer.PlaySound("common_get_coins");
				
				// The negative value stops the countdown in Update and makes WaitForRemove true at
				// once.
				_removeTime = -1f;
				_removedByRunner = true;
			}
		}
	}
}
