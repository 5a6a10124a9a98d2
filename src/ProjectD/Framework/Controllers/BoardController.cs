/*
 * Drives a character's floating HUD board. It keeps widgets attached to the character's
 * transforms, animates the HP gauge, and hides the board when its character dies or a team is
 * defeated. It also reorders widget depth by grid row and places an edge-of-screen indicator when
 * the character leaves the view. Setup runs through the Bind calls: BindCharacterModel comes
 * first, and BindTopTransform must run before BindWidgets, because BindWidgets reads the HUDBinder
 * that BindTopTransform adds to the HP gauge. Window events reach every board, so handlers first
 * check that the event concerns their own character model.
 */
#region

using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.Tools;
using Telreto.UI;
using UnityEngine;

#endregion

namespace Telreto.ProjectD.Framework.Controllers
{
    public class BoardController : WindowController
    {
        /// <summary>
        /// These two constants feed _AdjustWidgetDepthByCoord: each grid row shifts depth by 10
        /// from a base of 100, and the ones digit is left for the widget's own order.
        /// </summary>
        private const int _baseDepth = 100;
        private const int _depthInterval = 10;
        /// <summary>
        /// These are the arrow tints chosen in SyncOutScreenIndicator: green for human-side
        /// characters and red otherwise.
        /// </summary>
        private Color _humanColor = Color.green;
        private Color _enemyColor = Color.red;

        protected CharacterModel _charModel;
        private UIProgressBar _hpGauge;

        /// <summary>
        /// This is filled once, on the first depth adjustment, and includes inactive children.
        /// Widgets added afterward are not reordered.
        /// </summary>
        private UIWidget[] _cachedWidgets;
        /// <summary>
        /// Backing field for _renderCamera; it stays null until a camera whose culling mask
        /// includes this object's layer is found.
        /// </summary>
        private Camera _cachedRenderCamera;

        private UIWidget _outScreenIndicator;
        private UIWidget _outScreenIndicatorArrow;
        /// <summary>
        /// Created lazily by _HideBoard; a non-null value also marks that the hide fade has already
        /// started.
        /// </summary>
        private MRTweener _hideTweener;
        private MRTweener _progressTweener;

        #region Represent

        /// <summary>
        /// Builds debug text: it falls back to the base description until a character model is
        /// bound, then reports that model's object ID.
        /// </summary>
        protected override string _OnRepresent()
        {
            if (_charModel == null)
            {
                return base._OnRepresent();
            }

            return string.Join("\n",
                new string[] {
                    "* actor_id:" + _charModel.ObjectID
                });
        }

        #endregion

        #region Binder

        /// <summary>
        /// Handlers are registered at awake and removed at destroy, so a disabled board still
        /// receives events; _HideBoard then returns early.
        /// </summary>
        protected override void _OnAwake()
        {
            _RegisterEvents();
        }

        protected override void _OnDestroy()
        {
            _UnregisterEvents();
        }


        protected virtual void _RegisterEvents()
        {
            WindowEventManager.RegisterEvent<HPGaugeChangedWindowEvent>(_OnHPGaugeChanged);
            WindowEventManager.RegisterEvent<CharacterDiedWindowEvent>(_OnCharacterDied);
            WindowEventManager.RegisterEvent<TeamDefeatedWindowEvent>(_OnTeamDefeated);
        }

        protected virtual void _UnregisterEvents()
        {
            WindowEventManager.UnregisterEvent<HPGaugeChangedWindowEvent>(_OnHPGaugeChanged);
            WindowEventManager.UnregisterEvent<CharacterDiedWindowEvent>(_OnCharacterDied);
            WindowEventManager.UnregisterEvent<TeamDefeatedWindowEvent>(_OnTeamDefeated);
        }

        private void _OnHPGaugeChanged(HPGaugeChangedWindowEvent changedEvent)
        {
            // This is a reference comparison, so only the board bound to the event's actor model
            // animates its gauge.
            if (_charModel == changedEvent.ActorModel)
            {
                _StartProgressTween(changedEvent.ChangedValue);
            }
        }

        private void _OnCharacterDied(CharacterDiedWindowEvent ev)
        {
            if (_charModel != ev.CharacterModel)
            {
                return;
            }

            _HideBoard();
        }

        private void _OnTeamDefeated(TeamDefeatedWindowEvent ev)
        {
            // Every board hides when the human team is defeated. For another team, a board hides
            // only once IsAllyTeamAllDefeated holds, and the board's own team is not checked.
            if (ev.TeamModel.IsHumanTeam)
            {
                _HideBoard();
                return;
            }

            if (ev.TeamModel.IsAllyTeamAllDefeated())
            {
                _HideBoard();
            }
        }

        public void BindCharacterModel(CharacterModel charModel)
        {
            _charModel = charModel;
        }

        public void BindBodyTransform(Transform bodyTransform)
        {
            UIWidget bodyAnchorWidget;
            // Each call adds a new HUDBinder that makes the BodyAnchor widget follow
            // bodyTransform, then resets and recomputes the widget's anchors.
            if (TryFindFirstUIView("BodyAnchor", out bodyAnchorWidget))
            {
                var hudBinder = bodyAnchorWidget.gameObject.AddComponent<HUDBinder>();
                hudBinder.SetSrcTransform(bodyTransform);
                hudBinder.SetTargetTransform(bodyAnchorWidget.transform);

                bodyAnchorWidget.ResetAnchors();
                bodyAnchorWidget.UpdateAnchors();
            }
        }

        public void BindActorTransform(Transform actorTransform)
        {
            // Reuses this board's HUDBinder if one exists, so the whole board follows the actor.
            var hudBinder = GetOrAddComponent<HUDBinder>();
            hudBinder.SetSrcTransform(actorTransform);
            hudBinder.SetTargetTransform(transform);

            // The actor must carry a CharacterController with a Mover. Each time that mover stops,
            // widget depth is recomputed from the new row.
            CharacterController charController = actorTransform.GetComponent<CharacterController>();
            charController.Mover.OnStopped += _AdjustWidgetDepthByCoord;
        }

        public virtual void BindTopTransform(Transform topTransform)
        {
            UIWidget attachWidget;

            // The HP gauge gets a freshly added HUDBinder tracking topTransform; BindWidgets later
            // overwrites its offset.
            if (TryFindFirstUIView("Tween", "HPGauge", out attachWidget))
            {
                var hudBinder = attachWidget.gameObject.AddComponent<HUDBinder>();
                hudBinder.SetSrcTransform(topTransform);
                hudBinder.SetTargetTransform(attachWidget.transform);

                attachWidget.ResetAnchors();
                attachWidget.UpdateAnchors();
            }

            if (TryFindFirstUIView("Actor", "SkillWaiting", out attachWidget))
            {
                // SkillWaiting reuses any existing binder. The 0.25-unit upward offset is set only
                // when the binder is first added, so an existing binder keeps its offset.
                HUDBinder hudBinder = attachWidget.gameObject.GetComponent<HUDBinder>();
                if (hudBinder == null)
                {
                    hudBinder = attachWidget.gameObject.AddComponent<HUDBinder>();
                    hudBinder.Offset = Vector2.up * 0.25f;
                }

                hudBinder.SetSrcTransform(topTransform);
                hudBinder.SetTargetTransform(attachWidget.transform);

                attachWidget.ResetAnchors();
                attachWidget.UpdateAnchors();
            }

            // The indicator starts hidden and is moved under this board's parent, so it no longer
            // moves with this board's transform.
            if (TryFindFirstUIView("_OutScreenIndicator", out _outScreenIndicator))
            {
                _outScreenIndicator.gameObject.SetActive(false);
                _outScreenIndicator.transform.parent = transform.parent;
            }

            // SyncOutScreenIndicator tints this arrow on every call, so it expects the arrow to be
            // found here.
            TryFindFirstUIView("_Arrow", out _outScreenIndicatorArrow);
        }

        public virtual void BindWidgets()
        {
            // This needs the bound character model and the HUDBinder added by BindTopTransform.
            // The model's HpBarOffset replaces that binder's offset.
            if (TryFindFirstUIView("Tween", "HPGauge", out _hpGauge))
            {
                Vector3 offset = _charModel.HpBarOffset;
                var hudBinder = _hpGauge.gameObject.GetComponent<HUDBinder>();
                hudBinder.Offset = offset;
            }

            _BindProgressTweener();
        }

        /// <summary>
        /// For boss characters, hides the regular HP gauge, the real HP gauge, the skill points and
        /// the skill-waiting widget.
        /// </summary>
        public void SetBossWidgets()
        {
            UIWidget attachWidget;

            if (TryFindFirstUIView("Tween", "HPGauge", out attachWidget))
            {
                attachWidget.gameObject.SetActive(false);
            }

            if (TryFindFirstUIView("Actor", "RealHPGauge", out attachWidget))
            {
                attachWidget.gameObject.SetActive(false);
            }

            if (TryFindFirstUIView("_SkillPoints", out attachWidget))
            {
                attachWidget.gameObject.SetActive(false);
            }

            if (TryFindFirstUIView("Actor", "SkillWaiting", out attachWidget))
            {
                attachWidget.gameObject.SetActive(false);
            }
        }


        #endregion

        #region Adjust Depth

        /// <summary>
        /// Sets each widget's depth to 100 minus row times 10, plus its old ones digit. For
        /// example, a widget at depth 74 on row 3 stays at 70 + 4 = 74; after the character stops
        /// on row 2 it becomes 80 + 4 = 84. Lower rows therefore get higher depth, while the ones
        /// digit keeps each widget's order within the board.
        /// </summary>
        private void _AdjustWidgetDepthByCoord()
        {
            if (_cachedWidgets == null)
            {
                _cachedWidgets = transform.GetComponentsInChildren<UIWidget>(true);
            }

            foreach (var w in _cachedWidgets)
            {
                var y = _charModel.CurrentCoord.Y;
                var coordDepth = _baseDepth - y * _depthInterval;
                w.depth = coordDepth + (w.depth % _depthInterval);
            }
        }

        #endregion

        /// <summary>
        /// The indicator shows only when viewport x passes 1.1 or falls below -0.1. Past 1.1 it is
        /// pinned to the right edge at x = 1; below -0.1 it is pinned to the left edge at x = 0 and
        /// mirrored with a -1 x scale. Between the two limits it is hidden. Viewport y is kept, z
        /// is set to 0 before the world conversion, and heightOffset is then added to world y. For
        /// example, x = 1.3 and y = 0.4 place it at viewport (1, 0.4).
        /// </summary>
        public void SyncOutScreenIndicator(Vector3 viewPortPosition, bool isHuman = true, float heightOffset = 0)
        {
            // Nothing changes until a rendering camera is found.
            if (_renderCamera == null)
            {
                return;
            }

            _outScreenIndicatorArrow.color = isHuman ? _humanColor : _enemyColor;

            if (viewPortPosition.x > 1.1f)
            {
                var temp = viewPortPosition;
                temp.x = 1;
                temp.z = 0;

                Vector3 pos = _renderCamera.ViewportToWorldPoint(temp);
                pos.y += heightOffset;

                _outScreenIndicator.transform.localScale = Vector3.one;
                _outScreenIndicator.transform.position = pos;
                _outScreenIndicator.gameObject.SetActive(true);
            }
            else if (viewPortPosition.x < -0.1f)
            {
                var temp = viewPortPosition;
                temp.x = 0;
                temp.z = 0;

                Vector3 pos = _renderCamera.ViewportToWorldPoint(temp);
                pos.y += heightOffset;

                _outScreenIndicator.transform.localScale = new Vector3(-1, 1, 1);
                _outScreenIndicator.transform.position = pos;
                _outScreenIndicator.gameObject.SetActive(true);
            }
            else
            {
                _outScreenIndicator.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Finds the camera lazily. The loop does not stop at the first match, so the last camera
        /// in Camera.allCameras whose culling mask contains this object's layer wins. If none
        /// matches, the search repeats on every access.
        /// </summary>
        private Camera _renderCamera
        {
            get
            {
                // NOTE: Camera 캐싱
                if (_cachedRenderCamera == null)
                {
                    foreach (Camera camera in Camera.allCameras)
                    {
                        int mask = 1 << transform.gameObject.layer;
                        if ((camera.cullingMask & mask) != 0)
                        {
                            _cachedRenderCamera = camera;
                        }
                    }
                }

                return _cachedRenderCamera;
            }
        }

        #region Progress Tweener

        /// <summary>
        /// Tweens from the gauge's current value to the target. ResetToBeginning runs first, so a
        /// new change restarts from the current value even while an earlier tween is running.
        /// </summary>
        protected virtual void _StartProgressTween(float targetValue)
        {
            if (_progressTweener == null)
            {
                return;
            }

            _progressTweener.SetTweenProgressBar(_hpGauge.value, targetValue);
            _progressTweener.ResetToBeginning();
            _progressTweener.PlayForward();
        }

        protected virtual void _BindProgressTweener()
        {
            // This reads _hpGauge found in BindWidgets. Without an MRTweener there,
            // _progressTweener stays null and _StartProgressTween does nothing.
            _progressTweener = _hpGauge.GetComponent<MRTweener>();
            if (_progressTweener == null)
            {
                return;
            }

            _progressTweener.enabled = true;
        }

        #endregion

        // Hide

        private void _HideBoard()
        {
            // A disabled board skips hiding.
            if (!enabled)
            {
                return;
            }

            // The fade is built once; later hide requests are ignored. It fades alpha from 1 to 0
            // over AppConfig's InGameBoardHideDuration.
            if (_hideTweener == null)
            {
                _hideTweener = gameObject.AddComponent<MRTweener>();
                _hideTweener.SetTweenAlpha(1f, 0f);
                _hideTweener.duration = StaticSingleton<AppConfig>.Instance.InGameBoardHideDuration;
                _hideTweener.ResetToBeginning();
                _hideTweener.PlayForward();
            }
        }
    }
}
