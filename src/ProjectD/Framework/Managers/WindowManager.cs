/*
 * Loads, caches, opens and stacks UI windows, and keeps their panel depths, visibility and the
 * out-game HUD in step. Windows open either by prefab path and controller type through
 * _TryLoadWindow, or from a window meta model through _OpenWindowByMetaModel, which first runs the
 * meta's optional API call. Both reuse controllers cached under a path-and-type key. Opened
 * windows go through _PushWindow onto a stack, and every push or removal calls
 * RefreshStackWindowDepth to recompute alpha and depth for the whole stack. The HUD's close button
 * and the Escape key share one back handler, which closes the top window or opens an exit popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Managers {
    public class WindowManager : BaseManager {
        /// <summary>
        /// Invoked at the end of every RefreshStackWindowDepth call, after depths and alpha are
        /// updated.
        /// </summary>
        public Action OnChangeWindowDepth;

        private ExitPopupController _exitPopup;
        /// <summary>
        /// Set whenever a window of type OUTGAME_HUD is loaded. Until then it is null, and every
        /// HUD placement and refresh step is skipped.
        /// </summary>
        private OutGameHUDController _cachedHud;
        /// <summary>
        /// Set when an OutGameInfoPopupController is loaded. It is shown only while HasOpenWindow
        /// reports no other open window.
        /// </summary>
        private OutGameInfoPopupController _cachedInfoPopup;

        /// <summary>
        /// Every controller loaded so far, keyed by prefab path and controller type. This class
        /// never removes entries, so closed windows stay cached for reuse.
        /// </summary>
        protected Dictionary<WindowCachingKey, WindowController> _windowControllerDict = new Dictionary<WindowCachingKey, WindowController>();
        /// <summary>
        /// Open stack windows from bottom (index 0) to top. Only windows whose IsStackWindow is
        /// true are added.
        /// </summary>
        protected List<WindowController> _ctrlStack = new List<WindowController>(); // Controller의 스택

        public WindowManager() { }

        protected override void _RegisterEvents() { }

        protected override void _UnregisterEvents() { }


        /// <summary>
        /// Opens the content's popup as its window meta describes it; content types with no popup
        /// do nothing.
        /// </summary>
        public void OpenWindowByContentType(ContentsType contentType) {
            // Store goes through TryOpenWindow with a fixed prefab path so that SetStoreInfo can
            // be called on the typed controller right after it opens. The other cases build meta
            // models, which open only after their API call when an ApiName is set.
            switch (contentType) {
                case ContentsType.Character:
                    _OpenWindowByMetaModel(new WindowMetaModel { Type = typeof(CharactersPopupController) });
                    break;
                case ContentsType.Inventory:
                    _OpenWindowByMetaModel(new WindowMetaModel { Type = typeof(ItemInvenPopupController) });
                    break;
                case ContentsType.Store:
                    if (TryOpenWindow("UI/Popups/StorePopup", out StorePopupController store)) {
                        store.SetStoreInfo(StoreType.normal);
                    }
                    break;
                case ContentsType.Search:
                    _OpenWindowByMetaModel(new WindowMetaModel { Type = typeof(SearchPopupController) });
                    break;
                case ContentsType.Quest:
                    _OpenWindowByMetaModel(new WindowMetaModel { Type = typeof(OutGameQuestPopupController) });
                    break;
                case ContentsType.Campaign:
                    // The world map opens at the user's current normal campaign progress.
                    _OpenWindowByMetaModel(new WorldWindowMetaModel {
                        Type = typeof(WorldMapPopupController),
                        BattleType = BattleType.NORMAL,
                        WorldMapIndex = BehaviourSingleton<ModelManager>.Instance.UserModel.NormalCampaignModel.WorldMapProgress
                    });
                    break;
                case ContentsType.RuinsAssault:
                case ContentsType.ColonyAssault:
                    // Both assault types share one popup controller and differ only in BattleType.
                    _OpenWindowByMetaModel(new AssaultWindowMetaModel {
                        Type = typeof(AssaultPopupController),
                        BattleType = contentType == ContentsType.RuinsAssault ? BattleType.RUINS : BattleType.COLONY
                    });
                    break;
                case ContentsType.ParallelExpedition:
                    _OpenWindowByMetaModel(new WindowMetaModel { Type = typeof(ParallelExpeditionPopupController), ApiName = "parallel_expedition.load" });
                    break;
            }
        }

        /// <summary>
        /// Loads or reuses the window but leaves it inactive and off the stack.
        /// </summary>
        public bool TryLoadWindow<T>(string windowPrefabPath, out T outWindowController)
            where T : WindowController {
            bool active = false;
            return _TryLoadWindow<T>(active, windowPrefabPath, out outWindowController);
        }

        public bool TryOpenWindow<T>(string windowPrefabPath, out T outWindowController)
           where T : WindowController {
            bool active = true;
            return _TryLoadWindow<T>(active, windowPrefabPath, out outWindowController);
        }

        /// <summary>
        /// Returns false only when the prefab cannot be loaded on a cache miss. On a miss, a new
        /// instance is cloned under this manager's transform, deactivated, given a T component if
        /// the prefab lacks one, cached and bound to this manager. On a hit, the cached controller
        /// is reused without being bound again.
        /// </summary>
        protected virtual bool _TryLoadWindow<T>(bool isActive, string windowPrefabPath, out T outWindowController)
            where T : WindowController {

            WindowCachingKey cacheKey = new WindowCachingKey(windowPrefabPath, typeof(T));
            if (_windowControllerDict.ContainsKey(cacheKey)) {
                outWindowController = _windowControllerDict[cacheKey] as T;
            }
            else {
                var resMan = BehaviourSingleton<ResourceManager>.Instance;
                if (!resMan.TryLoadPrefab(windowPrefabPath, out GameObject windowPrefab)) {
                    outWindowController = null;
                    return false;
                }

                var windowTrans = CloningHelper.Clone(CachedTransform, windowPrefab.transform);
                var windowObj = windowTrans.gameObject;
                // Kept inactive until OpenWindow or the explicit deactivation below settles its
                // state.
                windowObj.SetActive(false);
                outWindowController = windowObj.GetComponent<T>();
                if (outWindowController == null) {
                    outWindowController = windowObj.AddComponent<T>();
                }

                _windowControllerDict.Add(cacheKey, outWindowController);

                outWindowController.BindWindowManager(this);
            }


            if (isActive) {
                outWindowController.OpenWindow();
            }
            else {
                outWindowController.gameObject.SetActive(false);
            }

            // Runs on every call, cache hit or not, so each load of a HUD window replaces
            // _cachedHud and binds its _Close button to the back handler again.
            if (outWindowController.IsWindowType(WindowType.OUTGAME_HUD)) {
                _cachedHud = outWindowController as OutGameHUDController;
                _cachedHud.BindButtonClickEvent("_Close", _OnClickedBackButton);
            }

            // This is an exact type match, so subclasses of the info popup are not cached here.
            if (outWindowController.GetType() == typeof(OutGameInfoPopupController)) {
                _cachedInfoPopup = outWindowController as OutGameInfoPopupController;
            }


            if (_cachedHud != null) {
                _cachedHud.RefreshHUD();
            }

            // Only opened windows are pushed. _PushWindow would ignore an inactive controller
            // anyway.
            if (isActive) {
                _PushWindow(outWindowController);
            }

            return true;
        }

        /// <summary>
        /// Opens each saved meta in list order, which for a list from MakeStackWindowMetas is
        /// bottom to top. A window whose meta has an ApiName opens only after its API call
        /// succeeds.
        /// </summary>
        public void RestoreWindows(List<WindowMetaModel> windowMetaStack) {
            foreach (var windowMeta in windowMetaStack) {
                _OpenWindowByMetaModel(windowMeta);
            }

            if (_cachedHud != null) {
                _cachedHud.RefreshHUD();
            }
        }

        /// <summary>
        /// Walks the stack from bottom to top. It keeps only windows that implement
        /// IRestorableWindow and return a non-null meta, so the result can be passed back to
        /// RestoreWindows.
        /// </summary>
        public List<WindowMetaModel> MakeStackWindowMetas() {
            var metas = new List<WindowMetaModel>();
            foreach (var win in _ctrlStack) {
                if (win is IRestorableWindow) {
                    var iWin = (win as IRestorableWindow);
                    var meta = iWin.MakeWindowMeta();
                    if (meta != null) {
                        metas.Add(meta);
                    }
                }
            }
            return metas;
        }

        /// <summary>
        /// With no ApiName the callback runs at once. Otherwise it runs only from the API success
        /// callback, and the failure callback drops the error, so a failed call leaves the window
        /// unopened.
        /// </summary>
        private void _CallWindowMetaModelApi(WindowMetaModel metaModel, Action onSuccess) {
            if (string.IsNullOrEmpty(metaModel.ApiName)) {
                onSuccess?.Invoke();
                return;
            }

            BehaviourSingleton<ApiManager>.Instance.CallApi(
                metaModel.ApiName, metaModel.ApiRequest,
                (data) => {
                    onSuccess?.Invoke();
                },
                (code, msg, param) => { }
                );
        }

        /// <summary>
        /// Meta-driven counterpart of _TryLoadWindow. Its cache key is the meta's PrefabPath and
        /// Type, so a window opened here and one loaded through TryOpenWindow with the same path
        /// and type share one controller. Unlike _TryLoadWindow, it binds the manager on every
        /// open, and it hands restorable windows their meta after OpenWindow and before the push.
        /// </summary>
        private void _OpenWindowByMetaModel(WindowMetaModel metaModel) {
            _CallWindowMetaModelApi(metaModel, () => {
                WindowCachingKey cacheKey = new WindowCachingKey(metaModel.PrefabPath, metaModel.Type);
                WindowController outWindowController;
                if (_windowControllerDict.TryGetValue(cacheKey, out outWindowController)) {
                    outWindowController.OpenWindow();
                }
                else {
                    var resMan = BehaviourSingleton<ResourceManager>.Instance;
                    if (!resMan.TryLoadPrefab(metaModel.PrefabPath, out GameObject windowPrefab)) {
                        // If the prefab cannot be loaded the callback just returns, and nothing is
                        // opened or pushed.
                        return;
                    }

                    var windowTrans = CloningHelper.Clone(CachedTransform, windowPrefab.transform);
                    var windowObj = windowTrans.gameObject;
                    windowObj.SetActive(false);
                    // Looks the component up by the type's short name, then adds one of
                    // metaModel.Type when none is found.
                    outWindowController = windowObj.GetComponent(metaModel.Type.Name) as WindowController;
                    if (outWindowController == null) {
                        outWindowController = windowObj.AddComponent(metaModel.Type) as WindowController;
                    }

                    _windowControllerDict.Add(cacheKey, outWindowController);
                }

                outWindowController.BindWindowManager(this);
                outWindowController.OpenWindow();

                if (outWindowController is IRestorableWindow) {
                    var iwin = outWindowController as IRestorableWindow;
                    iwin.BindWindowMeta(metaModel);
                }
                _PushWindow(outWindowController);
            });
        }

        /// <summary>
        /// Cache lookup only: it never loads a prefab, and it returns false for any path and type
        /// pair that has not been loaded before.
        /// </summary>
        public bool TryFindLoadPopupController<T>(string path,out T outWindowController) where T : WindowController {
            WindowCachingKey cacheKey = new WindowCachingKey(path, typeof(T));

            outWindowController = null;
            if (_windowControllerDict.ContainsKey(cacheKey)) {
                outWindowController = _windowControllerDict[cacheKey] as T;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans every cached controller, not just the stack, so windows that are not stacked count
        /// too. Any active one counts except the HUD, the info popup and the instant popup, which
        /// are matched by exact type.
        /// </summary>
        public bool HasOpenWindow() {
            foreach (var windowController in _windowControllerDict) {
                var ctrl = windowController.Value;
                var ctrlType = ctrl.GetType();

                if (typeof(OutGameHUDController) == ctrlType) {
                    continue;
                }

                if (typeof(OutGameInfoPopupController) == ctrlType) {
                    continue;
                }

                if (typeof(InstantPopupController) == ctrlType) {
                    continue;
                }

                if (ctrl.gameObject.activeInHierarchy) {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Same scan as HasOpenWindow, but only an active window of type FULLSIZE counts.
        /// </summary>
        public bool HasOpenFullSizeWindow() {
            foreach (var windowController in _windowControllerDict) {
                var ctrl = windowController.Value;
                var ctrlType = ctrl.GetType();

                if (typeof(OutGameHUDController) == ctrlType) {
                    continue;
                }

                if (typeof(OutGameInfoPopupController) == ctrlType) {
                    continue;
                }

                if (typeof(InstantPopupController) == ctrlType) {
                    continue;
                }

                if (ctrl.gameObject.activeInHierarchy && ctrl.IsWindowType(WindowType.FULLSIZE)) {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Ignores null or inactive controllers and a repeat push of the current top. A full-size
        /// window already in the stack is removed first, so it moves to the top instead of
        /// appearing twice. Windows that are not stack windows are never added, but they still
        /// trigger a depth refresh.
        /// </summary>
        private void _PushWindow(WindowController winCtrl) {
            if (winCtrl == null) {
                return;
            }

            if (!winCtrl.isActiveAndEnabled) {
                return;
            }

            var topWin = _PeekWindow();
            if (topWin == winCtrl) {
                return; // 같은 window 연속으로 오픈 시 return
            }
            if (winCtrl.IsWindowType(WindowType.FULLSIZE)
                && _ctrlStack.Contains(winCtrl)) {
                RemoveWindow(winCtrl);
            }

            if (winCtrl.IsStackWindow()) {
                _ctrlStack.Add(winCtrl);
            }

            //이제 모든 윈도우의 depth를 계산해줌

            RefreshStackWindowDepth();

            // A window of type NONE is then placed relative to the window that was on top before
            // this push, or relative to nothing when the stack was empty.
            if (winCtrl.IsWindowType(WindowType.NONE)) {
                winCtrl.AdjustPanelDepth(topWin);
            }
        }

        /// <summary>
        /// Removing a controller that is not in the stack still triggers a full depth refresh.
        /// </summary>
        public void RemoveWindow(WindowController winCtrl) {
            if (winCtrl == null) {
                return;
            }

            _ctrlStack.Remove(winCtrl);
            RefreshStackWindowDepth();
        }

        /// <summary>
        /// Returns the top of the stack, or null when it is empty.
        /// </summary>
        private WindowController _PeekWindow() {
            int lastIndex = _ctrlStack.Count - 1;
            if (lastIndex >= 0) {
                return _ctrlStack[lastIndex];
            }
            return null;
        }

        [ContextMenu("RefreshStackWindowDepth")]
        public void RefreshStackWindowDepth() {
            int lastFullSizeIndex = _ctrlStack.FindLastIndex((WindowController winCtrl) => {
                return winCtrl.IsWindowType(WindowType.FULLSIZE);
            });

            SetOutGameHudDepth(null, true); // 아웃게임 hud는 윈도우 스택 깊이 고려하지 않고 최상단에 표기
            for (int i = 0; i < _ctrlStack.Count; i++) {
                var winCtrl = _ctrlStack[i];
                UIPanel currPanel = winCtrl.gameObject.GetComponent<UIPanel>();
                if (lastFullSizeIndex > i) {
                    winCtrl.AdjustPanelAlpha(0);
                }
                else {
                    winCtrl.AdjustPanelAlpha(1);

                    if (i == 0) {
                        winCtrl.AdjustPanelDepth(null);
                    }
                    else {
                        WindowController prevController = _ctrlStack[i - 1];
                        winCtrl.AdjustPanelDepth(prevController);
                    }
                }

                // Each full-size window places the HUD relative to itself, so the HUD ends up
                // adjusted against the highest full-size window in the stack.
                if (winCtrl.IsWindowType(WindowType.FULLSIZE)) {
                    SetOutGameHudDepth(winCtrl, true); // 아웃게임 hud는 윈도우 스택 깊이 고려하지 않고 최상단에 표기
                }
                //LevelProgressPopup 보고있는 도중에 InstantPopup이 열렸다가 닫혔을때 LevelProgressPopup의 depth가 InstantPopup 보다 뒤로감.
                //따라서 뒤로가버린 LevelProgressPopup의 depth를 다시 HUD보다 아래로 조정해줌
                else if (winCtrl.IsWindowType(WindowType.NORMAL) && _cachedHud != null
                    && winCtrl.CalcMaxSortingOrder() < _cachedHud.CalcMaxSortingOrder()) {
                    winCtrl.AdjustPanelDepth(_cachedHud);
                }

            }
            if (_cachedInfoPopup != null) {
                // The info popup is visible only while no other counted window is open.
                _cachedInfoPopup.gameObject.SetActive(!HasOpenWindow());
            }

            if (OnChangeWindowDepth != null) {
                OnChangeWindowDepth();
            }
            // The HUD shows its close button while a full-size window is open.
            if (_cachedHud != null) {
                _cachedHud.RefreshHUD();
            }
        }

        /// <summary>
        /// Places the HUD relative to ctrl, where null means no reference window. When belowWindow
        /// is false, ctrl is then placed relative to the HUD, so ctrl must not be null in that
        /// case.
        /// </summary>
        public void SetOutGameHudDepth(WindowController ctrl, bool belowWindow) {
            if (_cachedHud == null) {
                return;
            }
            _cachedHud.AdjustPanelDepth(ctrl);
            if (!belowWindow) {
                ctrl.AdjustPanelDepth(_cachedHud);
            }
        }

        private void _OnClickedBackButton() {
            // The bottom window is closed by the back key only when it is full-size (a lobby
            // popup); with no such window to close, the exit popup opens instead.
            if (_ctrlStack.Count > 1 || (_ctrlStack.Count == 1 && _ctrlStack[0].IsWindowType(WindowType.FULLSIZE))) {
                // Example: a stack of two windows closes the top one whatever its type, while a
                // single normal window leads to the exit popup below.
                _ctrlStack[_ctrlStack.Count - 1].CloseWindow();
                RefreshStackWindowDepth();
                if (_cachedHud != null) {
                    _cachedHud.RefreshHUD();
                }
            }
            else {
                    // Goes through TryOpenWindow, so the exit popup is cached and pushed like
                    // other windows. A press while it is already on top does not push it again.
                    TryOpenWindow("RunGame/UI/Popups/ExitPopup", out ExitPopupController exitPopup);
            }

        }

        /// <summary>
        /// Unity calls this each frame. The Escape key takes the same path as the HUD's _Close
        /// button.
        /// </summary>
        private void Update() {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                _OnClickedBackButton();
            }
        }

        /// <summary>
        /// Cache key that pairs a prefab path with a controller type. It overrides Equals(object)
        /// and GetHashCode but does not implement IEquatable, so Dictionary uses Equals(object),
        /// and two keys built from the same path and type find the same entry.
        /// </summary>
        protected class WindowCachingKey {
            public String Path;
            public Type Type;

            public WindowCachingKey(string path, Type type) {
                this.Path = path;
                this.Type = type;
            }

            public override bool Equals(System.Object obj) {
                if (obj == null) {
                    return false;
                }


                WindowCachingKey k = obj as WindowCachingKey;
                if ((object)k == null) {
                    return false;
                }
                return this.Path.Equals(k.Path) && this.Type.Equals(k.Type);
            }

            public bool Equals(WindowCachingKey k) {
                if ((object)k == null) {
                    return false;
                }
                return this.Path.Equals(k.Path) && this.Type.Equals(k.Type);
            }

            public override int GetHashCode() {
                // XOR of both hashes, so equal keys give equal hashes as Equals requires.
                return Path.GetHashCode() ^ Type.GetHashCode();

            }


            /// <summary>
            /// Compares references first, so two nulls are equal and a single null is not.
            /// </summary>
            public static bool operator ==(WindowCachingKey a, WindowCachingKey b) {
                if (System.Object.ReferenceEquals(a, b)) {
                    return true;
                }
                if ((object)a == null || (object)b == null) {
                    return false;
                }
                return a.Path == b.Path && a.Type == b.Type;
            }

            public static bool operator !=(WindowCachingKey a, WindowCachingKey b) {
                return !(a == b);
            }


        }
    }
}
