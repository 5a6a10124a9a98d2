/*
 * Shows one balloon from a BalloonModel. It picks the child widget container named after the
 * balloon type and takes its lifetime from the longest MRTweener duration. It counts that lifetime
 * down each frame and, for CharChat balloons, drives the sequence text by the elapsed fraction.
 * BindBalloonModel must come before BindWidgets, which reads the model. The depth helpers order
 * balloons by actor row and keep the stacking order inside each balloon.
 */
using UnityEngine;

using Telreto.ProjectD.Framework.Configs;

using Telreto.ProjectD.Framework.Views;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;

using Telreto.UI;

using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Managers;

namespace Telreto.ProjectD.Framework.Controllers {
	public class BalloonController : WindowController {
		private UIWidgetContainer _curBalloon;
		private BalloonModel _balloonModel;

		private MRTweener[] _tweeners;

		private Transform _anchorTransform;
		private float _expireFullTime;
		private float _expireTimer;

		public void BindWidgets() {
			// Returns silently when no container matches the type name, leaving _tweeners unset.
			if(this.TryFindFirstUIView<UIWidgetContainer>(_balloonModel.BalloonType.ToString(), out _curBalloon) == false) {
				return;
			}

            // CharChat balloons with sequence text get every tween set to the model's sequence
            // duration before the lifetime is computed from them.
            if (_balloonModel.BalloonType == BalloonType.CharChat && string.IsNullOrEmpty(_balloonModel.SequenceBalloonText) == false) {
                foreach (MRTweener tween in _curBalloon.GetComponentsInChildren<MRTweener>()) {
                    tween.duration = _balloonModel.SequenceBalloonDuration;
                }
            }
            _BindMRTweeners(_curBalloon.GetComponentsInChildren<MRTweener>());




        }

		public void BindBalloonModel(BalloonModel balloonModel) {
			_balloonModel = balloonModel;
		}

		public BalloonModel BalloonModel { get { return _balloonModel; } }

		/// <summary>
		/// The lifetime equals the longest tween: tweens of 0.5 and 2.0 seconds give 2.0, and no
		/// tweens give 0.
		/// </summary>
		private void _BindMRTweeners(MRTweener[] tweeners) {
			_tweeners = tweeners;

			float reservedExpireTime = 0.0f;
			foreach (var tweener in _tweeners) {
				reservedExpireTime = Mathf.Max(tweener.duration, reservedExpireTime);
			}
			_ReserveBalloonExpireTime(reservedExpireTime);

		}

		public void ResetAndStartMRTweener() {
			foreach (var tweener in _tweeners) {
				tweener.ResetToBeginning();
				tweener.PlayForward();
			}
		}

		public void SetAnchorTransform(Transform transform) {
			_anchorTransform = transform;
		}

		private void _ReserveBalloonExpireTime(float reservedExpireTime) {
			_expireTimer = reservedExpireTime;
			_expireFullTime = reservedExpireTime;
		}

		/// <summary>
		/// Strictly negative, so a timer of exactly 0 is not yet expired.
		/// </summary>
		public bool IsExpired { get { return _expireTimer < 0.0f; } }

		private void _UpdateExpireTimer(float timeDelta) {
			_expireTimer -= timeDelta;

			// 시퀀스 보간
			if (_balloonModel.BalloonType == BalloonType.CharChat) {
				// Passes the elapsed fraction: a full time of 2.0 with 0.5 left gives 0.75.
				_balloonModel.SyncSequenceText(1.0f - (_expireTimer / _expireFullTime));

			}
		}
		public void AdjustWidgetsDepth(int baseDepth) {
			foreach (UIWidget widget in transform.GetComponentsInChildren<UIWidget>()) {
				// Keeps only the last digit of each widget's own depth as its local order; base
				// 5000 and depth 23 give 5003.
				widget.depth = baseDepth + (widget.depth % 10);
			}
		}

		public void AdjustDepthByActorCoord(int yCoord) {
			// Lower rows draw above higher ones: y 2 gives 8000 and y 7 gives 3000.
			int depth = (10 - yCoord) * 1000;
		

			// 아래 타입의 풍선은 깊이를 추가로 조정함. 캐릭터 초상화와 같이 위치하는 풍선을 챙겨주는 역할
			if (_balloonModel.IsBalloonTypes(new BalloonType[] { BalloonType.Emotion, BalloonType.CharChat, BalloonType.CharShout, BalloonType.CharTrait })) {
				depth += 100;
			}

			AdjustWidgetsDepth(depth);
		}

		public void Update() {
			if (IsExpired == false) {
				_UpdateExpireTimer(Time.deltaTime);

				// Follows the anchor in x and y only and keeps its own z.
				if (_anchorTransform != null && _balloonModel.IsSyncAnchorPosition) {
					gameObject.transform.position =
						new Vector3(_anchorTransform.position.x, _anchorTransform.position.y, gameObject.transform.position.z);
				}
			}
		}
	}
}
