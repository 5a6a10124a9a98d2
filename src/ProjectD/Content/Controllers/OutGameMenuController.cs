/*
 * Drives one menu entry on the out-game map: a window that follows a world-space map chunk on
 * screen, shows an enabled or locked look depending on whether the adventurer can enter its
 * content, and reacts to presses on the chunk. BindSettingKey, BindOutMapController and
 * SetMenuChunkTransform supply the content type, map controller and chunk; the name labels are
 * filled from the menu name when start succeeds, so the key needs to be bound before then. Each
 * LateUpdate reprojects the chunk through its camera into the UI camera, while press events tint
 * the chunk and play a lazily created effect.
 */
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
    public class OutGameMenuController : WindowController
    {
        /// <summary>
        /// Content this entry opens; ContentsType.None makes clicks return at once.
        /// </summary>
        private ContentsType _menuContentType;
        private OutGameMapController _outGameMapController;

        /// <summary>
        /// Key suffix for the localized label text, read once in _OnStartSucceeded.
        /// </summary>
        private string _menuName = string.Empty;

        /// <summary>
        /// Pressing effect instance, created on first use and reused afterwards; it stays null
        /// while its prefab fails to load, so each press or release retries the load.
        /// </summary>
        private GameObject _cachedPressingEffect;

        // Prefab Settings
        private OutGameMenuPreset _menuPreset;

        /// <summary>
        /// Highlight's local position from the prefab, captured at start and added back whenever
        /// the label offset moves the highlight.
        /// </summary>
        private Vector3 _highLightOffset;
        /// <summary>
        /// Half width and height of the scaled menu button, used to turn the preset's relative
        /// LabelOffset into local units.
        /// </summary>
        private Vector2 _chunkSize;

        // Transform 들의 참조하는 값
        private Transform _menuChunkTransform;
        /// <summary>
        /// Transform moved to follow the chunk on screen; this controller's own transform once
        /// start succeeds.
        /// </summary>
        private Transform _targetTransform;
        /// <summary>
        /// World-space shift added after projection, taken from the chunk's FitCenter.
        /// </summary>
        private Vector2 _offset;
        /// <summary>
        /// Last LabelOffset applied; it starts at zero, so a preset LabelOffset of zero is never
        /// applied and the labels keep their prefab positions.
        /// </summary>
        private Vector2 _prevLabelOffset;

        // 메뉴명 라벨
        private UILabel _cachedEnableMenuLabel;
        private UILabel _cachedDisableMenuLabel;
        private UIWidget _highlightWidget;

        // Cached References
        private Camera _symbolRenderCamera;

        /// <summary>
        /// Both camera fields are caches filled on demand by the properties below and cleared when
        /// their transform changes.
        /// </summary>
        private Camera _uiRenderCamera;

        /// <summary>
        /// Subscribes to session changes of the adventurer data so the enabled or locked look
        /// updates without a click; _OnDisable removes the same callback.
        /// </summary>
        protected override void _OnEnable()
        {
            ApiManager.RegisterToSession(
                1,
                _OnAdventurerChanged,
                new[] { "adventurer" });
        }

        protected override void _OnDisable()
        {
            ApiManager.UnregisterFromSession(_OnAdventurerChanged);
        }

        protected override void _OnStartSucceeded()
        {
            // Sets this controller as the follower; _IsReady stays false until both transforms are
            // set and both cameras are found.
            _SetTargetTransform(transform);

            _BindButtons();

            var menuName = StringHelper.GetText(string.Format("OutGameMenu.{0}", _menuName));
            // Enable Menu and Disable Menu Name
            if (this.TryFindFirstUIView("_EnableMenuName", out _cachedEnableMenuLabel))
            {
                _cachedEnableMenuLabel.text = menuName;
            }

            if (this.TryFindFirstUIView("_DisableMenuName", out _cachedDisableMenuLabel))
            {
                _cachedDisableMenuLabel.text = menuName;
            }

            if (this.TryFindFirstUIView("_HighlightParent", out _highlightWidget))
            {
                // Kept so _SyncPosition can place the highlight relative to the label offset
                // instead of overwriting its own position.
                _highLightOffset = _highlightWidget.transform.localPosition;
            }
        }

        /// <summary>
        /// Needs to be called before the first click, which reaches the leader through this
        /// controller.
        /// </summary>
        public void BindOutMapController(OutGameMapController outMapController)
        {
            _outGameMapController = outMapController;
        }

        /// <summary>
        /// Changing the key refreshes the enabled and locked groups at once, but the name labels
        /// only take _menuName when start succeeds.
        /// </summary>
        public void BindSettingKey(string menuName, ContentsType contentsType)
        {
            _menuName = menuName;
            _menuContentType = contentsType;

            _RefreshUI();
        }

        ////////////////////////////////////////////////////////////////////////
        #region UI Helper Methods

        private void _BindButtons()
        {
            // Both buttons share the same handlers, so the locked look still tints the chunk and
            // handles clicks.
            BindButtonPressEvent("_EnableMenuButton", this, "_OnPressMenuButton");
            BindButtonPressOutEvent("_EnableMenuButton", this, "_OnPressOutMenuButton");
            BindButtonClickEvent("_EnableMenuButton", this, "OnClickedMenuButton");

            BindButtonPressEvent("_DisableMenuButton", this, "_OnPressMenuButton");
            BindButtonPressOutEvent("_DisableMenuButton", this, "_OnPressOutMenuButton");
            BindButtonClickEvent("_DisableMenuButton", this, "OnClickedMenuButton");
        }

        /// <summary>
        /// Enterable content shows the enabled group, plus the highlight only while the content is
        /// not yet viewed; locked content shows only the disabled group.
        /// </summary>
        private void _RefreshUI()
        {
            // 컨텐츠 개방 확인
            var adventurerModel = ModelManager.Instance.UserModel.AdventurerModel;
            var isEnable = adventurerModel.CanEnterContents(_menuContentType);

            if (isEnable)
            {
                var isShowHighLight = _ShowHighlightByContentType();
                if (isShowHighLight)
                {
                    ShowWidget("_HighlightParent");
                }
                else
                {
                    HideWidget("_HighlightParent");
                }

                ShowWidget("_EnableMenuGroup");
                HideWidget("_DisableMenuGroup");
            }
            else
            {
                HideWidget("_HighlightParent");
                HideWidget("_EnableMenuGroup");
                ShowWidget("_DisableMenuGroup");
            }
        }

        private bool _ShowHighlightByContentType()
        {
            // An unviewed entry is highlighted; OnClickedMenuButton marks it viewed on entry.
            var viewed = UserConfig.GetContentsViewed(_menuContentType);
            if (viewed == false)
            {
                return true;
            }

            return false;
        }

        #endregion

        private void _OnAdventurerChanged(Dictionary<string, object> prevData, Dictionary<string, object> changedData)
        {
            _RefreshUI();
        }

        ////////////////////////////////////////////////////////////////////////
        #region Button Actions

        private void _OnPressMenuButton()
        {
            _SetActiveChunkSelectEffect(true);
        }

        private void _OnPressOutMenuButton()
        {
            _SetActiveChunkSelectEffect(false);
        }

        public void OnClickedMenuButton()
        {
            if (_menuContentType == ContentsType.None)
            {
                // 컨텐츠가 등록안된 경우, 임시 공개 컨텐츠
                return;
            }

            // Ends the pressed tint and effect before the window opens.
            _SetActiveChunkSelectEffect(false);

            var adventurerModel = ModelManager.Instance.UserModel.AdventurerModel;
            var isEnable = adventurerModel.CanEnterContents(_menuContentType);
            var unlockLevel = adventurerModel.GetContentUnlockLevel(_menuContentType);

            if (isEnable)
            {
                // Marking it viewed before the refresh hides the highlight.
                UserConfig.SetContentsViewed(_menuContentType, true);
                _RefreshUI();

                WindowManager.OpenWindowByContentType(_menuContentType);
            }
            else
            {
                // A locked click resets the viewed flag, so the highlight comes back once the
                // content can be entered.
                UserConfig.SetContentsViewed(_menuContentType, false);
            }

            // 리더가 있으면, 클릭한 메뉴로 움직여라!
            if (_outGameMapController.LeaderCharController != null)
            {
                // Only the chunk's local x is passed to the leader's move; this runs for locked
                // content too.
                var destinationX = MenuChunkTransform.localPosition.x;
                _outGameMapController.LeaderCharController.StartMove(destinationX, false);
            }
        }

        #endregion

        private void _SetActiveChunkSelectEffect(bool isActive)
        {
            // The preset comes from SetMenuChunkTransform; without one, press feedback is skipped
            // entirely.
            if (_menuPreset == null)
            {
                return;
            }

            // 타일 Color tint
            var spriteRenderer = _menuChunkTransform.GetComponentInChildren<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                if (isActive)
                {
                    spriteRenderer.color = _menuPreset.PressingColor;
                }
                else
                {
                    spriteRenderer.color = Color.white;
                }
            }

            // The same child SpriteRenderer serves as parent and sorting reference for the effect;
            // without one, the effect hangs off the chunk and keeps the prefab's sorting.
            var targetPressingEffect = _menuChunkTransform.GetComponentInChildren<SpriteRenderer>();
            if (_cachedPressingEffect == null)
            {
                // 이펙트 생성
                GameObject tempPrefab;
                if (ResourceManager.Instance.TryLoadPrefab(_menuPreset.PressingPrefabName, out tempPrefab))
                {
                    _cachedPressingEffect = NsEffectManager.CreateReplayEffect(tempPrefab);
                    if (targetPressingEffect != null)
                    {
                        _cachedPressingEffect.transform.parent = targetPressingEffect.transform;
                    }
                    else
                    {
                        _cachedPressingEffect.transform.parent = _menuChunkTransform;
                    }

                    _AdjustPressingObjectPosition();
                    if (targetPressingEffect != null)
                    {
                        _AdjustPressingSortingOrder(targetPressingEffect.sortingLayerName, targetPressingEffect.sortingOrder);
                    }
                }
            }

            if (_cachedPressingEffect != null)
            {
                if (isActive)
                {
                    NsEffectManager.RunReplayEffect(_cachedPressingEffect, true);
                }
                else
                {
                    NsEffectManager.SetReplayEffect(_cachedPressingEffect);
                }
            }
        }

        private void _AdjustPressingObjectPosition()
        {
            if (_cachedPressingEffect == null)
            {
                return;
            }

            var offset = Vector3.zero;
            if (_menuPreset != null)
            {
                offset = _menuPreset.PressingPrefabOffset;
            }

            _cachedPressingEffect.transform.localPosition = offset;
        }

        private void _AdjustPressingSortingOrder(string baseSortingLayer, int baseSortingOrder)
        {
            if (_cachedPressingEffect == null)
            {
                return;
            }

            var sortingLayer = string.Empty;
            var sortingOrder = 0;
            // Without an adjusting preset the effect copies the sprite's layer and order;
            // otherwise it takes the preset's layer and stacks the preset order on top, e.g. base
            // 10 plus preset 2 gives 12.
            if (_menuPreset == null || !_menuPreset.AdjustSortingOrder)
            {
                sortingLayer = baseSortingLayer;
                sortingOrder = baseSortingOrder;
            }
            else
            {
                sortingLayer = _menuPreset.PressingSortingLayer;
                sortingOrder = baseSortingOrder + _menuPreset.PressingSortingOrder;
            }

            // Only active renderers under the effect are found here, and each gets the same layer
            // and order.
            var renderers = _cachedPressingEffect.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                renderer.sortingLayerName = sortingLayer;
                renderer.sortingOrder = sortingOrder;
            }
        }

        #region Widget Tracing

        private Camera _ChunkRenderCamera
        {
            get
            {
                // A failed lookup leaves the field null, so the search runs again on every access
                // until a matching camera exists.
                if (_symbolRenderCamera == null)
                {
                    _symbolRenderCamera = _GetRenderCamera(_menuChunkTransform);
                }

                return _symbolRenderCamera;
            }
        }

        private Camera _UIRenderCamera
        {
            get
            {
                if (_uiRenderCamera == null)
                {
                    _uiRenderCamera = _GetRenderCamera(_targetTransform);
                }

                return _uiRenderCamera;
            }
        }

        public Transform MenuChunkTransform
        {
            get
            {
                return _menuChunkTransform;
            }
        }

        private bool _IsReady
        {
            get
            {
                // All four must exist before LateUpdate syncs; the camera checks trigger the lazy
                // lookups.
                return _menuChunkTransform != null &&
                    _targetTransform != null &&
                    _ChunkRenderCamera != null &&
                    _UIRenderCamera != null;
            }
        }

        /// <summary>
        /// srcTransform must not be null, since its components are read right away.
        /// </summary>
        public void SetMenuChunkTransform(Transform srcTransform)
        {
            _menuChunkTransform = srcTransform;
            // Forces the chunk camera to be looked up again for the new chunk's layer.
            _symbolRenderCamera = null;

            var landscapeChunk = _menuChunkTransform.GetComponent<LandscapeChunk>();
            if (landscapeChunk != null)
            {
                _offset = landscapeChunk.FitCenter;

                UIWidget widget;
                if (this.TryFindFirstUIView("_EnableMenuButton", out widget))
                {
                    widget.transform.localScale = landscapeChunk.FitSize;
                }

                if (this.TryFindFirstUIView("_DisableMenuButton", out widget))
                {
                    widget.transform.localScale = landscapeChunk.FitSize;
                }

                if (widget != null)
                {
                    // Half extents of the scaled widget: a 200x100 button scaled by (1.5, 1) gives
                    // a chunk size of (150, 50).
                    _chunkSize.x = widget.localSize.x * widget.transform.localScale.x / 2f;
                    _chunkSize.y = widget.localSize.y * widget.transform.localScale.y / 2f;
                }
            }

            // Read last and unconditionally, so a chunk without LandscapeChunk still supplies its
            // preset, and the previous preset is dropped when the new chunk has none.
            _menuPreset = _menuChunkTransform.GetComponent<OutGameMenuPreset>();
        }

        private void _SetTargetTransform(Transform targetTransform)
        {
            _targetTransform = targetTransform;
            _uiRenderCamera = null;
        }

        /// <summary>
        /// LateUpdate runs after all Update calls in the frame, so the chunk's final position for
        /// the frame is tracked.
        /// </summary>
        private void LateUpdate()
        {
            if (_IsReady)
            {
                _SyncPosition();
            }
        }

        private void _SyncPosition()
        {
            // Trace position of symbol chunk
            var basePos = _ChunkRenderCamera.WorldToScreenPoint(_menuChunkTransform.position);
            // The chunk camera's screen point is mapped back into world space through the UI
            // camera; z is then reset to the chunk's so only x and y follow the projection.
            var traced = _UIRenderCamera.ScreenToWorldPoint(basePos);
            traced.z = _menuChunkTransform.position.z;

            // Set offset position
            traced += (Vector3)_offset;

            _targetTransform.position = traced;

            // OutGameMenuPreset이 null이면 아래 처리는 안 함.
            if (_menuPreset == null)
            {
                return;
            }

            // Label and highlight positions are rewritten only when the preset's LabelOffset
            // differs from the last applied one, e.g. chunk size (150, 50) and LabelOffset (0,
            // -1.2) give a local offset of (0, -60).
            if (_prevLabelOffset != _menuPreset.LabelOffset)
            {
                _prevLabelOffset = _menuPreset.LabelOffset;
                var offset = new Vector3();
                offset.x = _chunkSize.x * _prevLabelOffset.x;
                offset.y = _chunkSize.y * _prevLabelOffset.y;

                if (_cachedEnableMenuLabel != null)
                {
                    _cachedEnableMenuLabel.transform.localPosition = offset;
                }

                if (_cachedDisableMenuLabel != null)
                {
                    _cachedDisableMenuLabel.transform.localPosition = offset;
                }

                //FF-33 하이라이트
                if (_highlightWidget != null)
                {
                    _highlightWidget.transform.localPosition = offset + _highLightOffset;
                }
            }
        }
        
        private Camera _GetRenderCamera(Transform transform)
        {
            // Camera.allCameras lists only enabled cameras, and the first whose culling mask
            // includes the transform's layer wins; layer 5 tests bit 1 << 5, which is 32.
            var cameras = Camera.allCameras;

            foreach (var camera in cameras)
            {
                var layerMask = (1 << transform.gameObject.layer);
                if ((camera.cullingMask & layerMask) != 0)
                {
                    return camera;
                }
            }

            // Null when no enabled camera renders that layer, which keeps _IsReady false.
            return null;
        }

        #endregion
    }
}
