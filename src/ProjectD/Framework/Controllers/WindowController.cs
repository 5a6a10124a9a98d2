/*
 * Gives a UI window its behaviour on top of NGUI: it groups the named child views, binds them to
 * documents, and sets window depth, opening and closing. On Awake, or on the first document bind
 * if that comes sooner, every child UIView whose name WidgetNameParser accepts becomes a Binding
 * and is filed under its parsed model name. Almost every widget helper here finds its view through
 * those groups, by group name plus an optional widget type or attribute name, and does nothing
 * when no view matches. Scroll views and cell managers found this way are cached by name on first
 * use. Stacking comes from AdjustPanelDepth, which reads the maximum depth and sorting order of
 * the window below and then calls SetPanelDepth; CloseWindow hides the window before it removes it
 * from its WindowManager.
 */
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using Telreto.UI;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Parsers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Tables;

namespace Telreto.ProjectD.Framework.Controllers
{
    public class WindowController : BaseBehaviour
    {
        /// <summary>
        /// Gap between a window and the one below it. It is added twice on the way up: once in
        /// AdjustPanelDepth and once in SetPanelDepth. Example: the window below has a maximum
        /// depth of 5, so AdjustPanelDepth passes 15, SetPanelDepth adds 10, and a panel with
        /// default depth 2 ends at 27.
        /// </summary>
        private const       int         POPUP_INTERVAL          = 10;

        /// <summary>
        /// Becomes true once the binding groups are built, by Awake or by the first
        /// _TryBindDocument, whichever runs first. _MakeGroupDict appends to existing groups, so a
        /// second build would file every view twice.
        /// </summary>
        private             bool                                            _prepared               = false;

        /// <summary>
        /// Original sorting order of each child panel and SortingLayerSetter, keyed by GameObject
        /// name and recorded the first time SetPanelDepth meets that name. Because later calls add
        /// offsets to these originals, repeated calls do not pile up. Objects that share a name
        /// share the first value recorded for it.
        /// </summary>
        private             Dictionary<string, int>                         _defaultSortingOrders   = new Dictionary<string, int>();
        /// <summary>
        /// Original depth of each panel instance, recorded once, so each SetPanelDepth call works
        /// from the unshifted values.
        /// </summary>
        private             Dictionary<UIPanel, int>                        _defaultPanelDepth      = new Dictionary<UIPanel, int>();
        /// <summary>
        /// Filled by _CacheComponents. Maximize reads this and the widget below, so it needs Awake
        /// or a bind to have run first.
        /// </summary>
        private             Transform                                       _cachedTransform;
        private             UIWidget                                        _cachedWidget;

        /// <summary>
        /// Scroll views keyed by the group name of their panel. Only successful lookups are stored,
        /// so a failed lookup is tried again on the next call.
        /// </summary>
        private             Dictionary<string, UIScrollView>                _cachedScrollViewDict   = new Dictionary<string, UIScrollView>();
        /// <summary>
        /// Cell managers keyed by container group name. The first lookup sets one up and clears its
        /// cells; later lookups return it unchanged.
        /// </summary>
        private             Dictionary<string, CellManager>                 _cachedCellManagerDict  = new Dictionary<string, CellManager>();

        // { [doc_name], { self.Binding } }
        private             Dictionary<string, List<Binding>>               _docNameBindingGroupDict  = new Dictionary<string, List<Binding>>();

        // MaxDepth(способ 1)
        public int CalcMaxPanelDepth()  // depth = -1 ~ 200
        {
            // Starts from 0, so the result never goes below 0: depths -1 and 3 give 3, and no
            // panels at all gives 0. Only active children are counted, because the argument is
            // false.
            int maxDepth = 0;
            UIPanel[] panels = gameObject.GetComponentsInChildren<UIPanel>(false);

            // Panel 기준으로 맥스 Depth 구하기
            foreach (UIPanel panel in panels)
            {
                if (maxDepth < panel.depth)
                    maxDepth = panel.depth;
            }

            return maxDepth;
        }

        // MaxDepth(способ 2)
        public int CalcMaxSortingOrder()    // sortingOrder = -32767 ~ 32767
        {
            // Floor of 0 as in CalcMaxPanelDepth. The result is the highest order across both the
            // panels and the SortingLayerSetters, counting only active children.
            int maxSortingOrder = 0;
            UIPanel[] panels = gameObject.GetComponentsInChildren<UIPanel>(false);

            // Panel 기준으로 맥스 Depth 구하기
            foreach (UIPanel panel in panels)
            {
                if (maxSortingOrder < panel.sortingOrder)
                    maxSortingOrder = panel.sortingOrder;
            }

            SortingLayerSetter[] sortingLayers = gameObject.GetComponentsInChildren<SortingLayerSetter>(false);

            // SortingLayer 기준으로 맥스 Depth 구하기
            foreach (SortingLayerSetter setter in sortingLayers)
            {
                if (maxSortingOrder < setter.SortingOrder)
                    maxSortingOrder = setter.SortingOrder;
            }

            return maxSortingOrder;
        }

        // для установки глубины панели
        public void SetPanelDepth(int depth, int sortingOrder)
        {
            // Cочетание
            depth += POPUP_INTERVAL;
            // Both values get the interval before they are used, so even a window with nothing
            // below it starts at 10 plus its defaults.
            sortingOrder += POPUP_INTERVAL;

            // 1) Depth 조정 전 초기화(!важно)
            UIPanel[] panels = GetComponentsInChildren<UIPanel>(true);

            // Initialize Panel
            foreach (UIPanel element in panels)
            {
                // Inactive panels are included, because the argument is true, so panels turned on
                // later also get their originals recorded. Example: a panel with default depth 2
                // gets 12 from a call with depth 0, and 42 from a later call with depth 30, not
                // 52.
                if (!_defaultPanelDepth.ContainsKey(element))
                    _defaultPanelDepth.Add(element, element.depth);
                
                GameObject widget = element.gameObject;
                // Panels and SortingLayerSetters share this name-keyed dictionary. If a setter's
                // GameObject has the same name as a panel's, it reuses whichever value was
                // recorded first.
                if (!_defaultSortingOrders.ContainsKey(widget.name))
                    _defaultSortingOrders.Add(widget.name, element.sortingOrder);
            }

            // Initialize the Sprite storage 
            SortingLayerSetter[] sprites = GetComponentsInChildren<SortingLayerSetter>(true);
            // This array is reused in step 3, so the setters recorded here are the ones that get
            // adjusted.
            foreach (SortingLayerSetter sprite in sprites)
            {
                GameObject widget = sprite.gameObject;
                if (!_defaultSortingOrders.ContainsKey(widget.name))
                    _defaultSortingOrders.Add(widget.name, sprite.SortingOrder);
            }

            // 2) Panel Depth 조정 (depth init → depth set)
            foreach (UIPanel element in GetComponentsInChildren<UIPanel>(true))
            {
                // Both dictionary lookups succeed because step 1 recorded every panel that this
                // same query returns.
                GameObject widget = element.gameObject;

                // Adjusting the order of the SortingOrder
                element.sortingOrder = sortingOrder + _defaultSortingOrders[widget.name];

                // Adjusting the sequence of the Panel Depth
                element.depth = depth + _defaultPanelDepth[element];
            }

            // 3) Sprite Depth 조정
            foreach (SortingLayerSetter element in sprites)
            {
                // SortingLayerSetters get only a sorting order; they have no depth to shift.
                GameObject widget = element.gameObject;

                // Adjusting the order of the SortingOrder
                element.SortingOrder = sortingOrder + _defaultSortingOrders[widget.name];
            }
        }

        // Adjust to according to the order Window
        public void AdjustPanelDepth(WindowController belowWindow)
        {
            // With no window below, SetPanelDepth receives 0 and 0. With one below whose maximum
            // depth is 8 and maximum order is 100, it receives 18 and 110, and panels end at 28
            // and 120 plus their own defaults.
            int depth = 0;
            int sortingOrder = 0;

            if (belowWindow != null)
            {
                // Managed by the Panel
                depth = belowWindow.CalcMaxPanelDepth();

                sortingOrder = belowWindow.CalcMaxSortingOrder();

                // Interval
                depth += POPUP_INTERVAL;
                sortingOrder += POPUP_INTERVAL;
            }

            // Adjust your Panel, SortingOrder
            SetPanelDepth(depth, sortingOrder);
        }

        // Panel 투명도 Adjust (배경 제외)
        public void AdjustPanelAlpha(float alpha)
        {
            // 레벨디자인에 통제되지 않도록 일단 배경 패널은 제한 
            UIPanel selfPanel = GetComponent<UIPanel>();

            // Only the panel on this GameObject is changed; child panels keep their own alpha.
            if (selfPanel != null)
                selfPanel.alpha = alpha;
        }

        public void ChangeAllWidgetUpdateState(UIRect.AnchorUpdate from, UIRect.AnchorUpdate to)
        {
            UIWidget[] gameObjects = gameObject.GetComponentsInChildren<UIWidget>(true);
            foreach (UIWidget widget in gameObjects)
            {
                // Only widgets whose anchor update mode equals from are switched, inactive ones
                // included, and every other mode is left as it is.
                if (widget.updateAnchors.Equals(from))
                    widget.updateAnchors = to;
            }
        }

        /// <summary>
        /// Activation comes first so the tweener check and the sound event see an active window.
        /// The subclass hook runs last, after the tween has been reset.
        /// </summary>
        public void OpenWindow()
        {
            gameObject.SetActive(true);

            // 사운드
            _OnOpenWindowSound();

            // 윈도우 Tween 
            _OnOpenWindowTween();

            // 자식 Class 확장 설정 전용
            _OnOpenWindow();
        }

        /// <summary>
        /// Extension point that runs at the end of OpenWindow; the base class does nothing here.
        /// </summary>
        protected virtual void _OnOpenWindow() 
        {
        }

        private void _OnOpenWindowTween()
        {
            MRTweener tweener = gameObject.GetComponent<MRTweener>();
            if (tweener != null)
            {
                // After activation, a tweener whose component is enabled counts as active, and it
                // is left alone. Only a disabled tweener is rewound and, when PlayOnStart is set,
                // played forward.
                if (tweener.isActiveAndEnabled)
                    return;

                tweener.ResetToBeginning();
                if (tweener.PlayOnStart == true)
                    tweener.PlayForward();
            }
        }

        private void _OnOpenWindowSound()
        {
            // A subclass that returns an empty name from OpenningSoundName opens without raising a
            // sound event.
            if (OpenningSoundName == string.Empty)
                return;

            ObjectEventManager.RaiseEvent(new SoundPlayObjectEvent(OpenningSoundName, 0f));
        }

        // OpenningSound 해당 이름을 가져옵니다
        protected virtual string OpenningSoundName
        {
            // Default opening sound, taken from AppConfig; subclasses may override the property.
            get { return StaticSingleton<AppConfig>.Instance.CommonWindowOpenSound; }
        }

        // Window Close
        public virtual void CloseWindow()
        {
            // The window is hidden before it leaves the manager's stack, so what the stack change
            // refreshes (the lobby's menu tiles) no longer counts it open. A window that was never
            // bound to a manager is only hidden.
            gameObject.SetActive(false);
            if (WindowManager != null)
            {
                WindowManager.RemoveWindow(this);
            }
        }

        /// <summary>
        /// Finds the first SpriteNumLabel in the group named widgetName and does nothing if there
        /// is none. withTween animates toward the number; otherwise the number is set at once.
        /// </summary>
        public void SetImageLabel(string widgetName, int number, bool withTween = false)
        {
            SpriteNumLabel label;
            if (!TryFindFirstUIView<SpriteNumLabel>(widgetName, out label))
                return;

            if (null == label)
                return;

            if (withTween)
                label.SetTweenNumber(number);
            else
                label.SetNumber(number);
        }

        /// <summary>
        /// Same as the overload above, but it takes the first SpriteNumLabel whose binding
        /// attribute name equals widgetName in the docName group.
        /// </summary>
        public void SetImageLabel(string docName, string widgetName, int number, bool withTween = false)
        {
            SpriteNumLabel label;
            if (!TryFindFirstUIView<SpriteNumLabel>(docName, widgetName, out label))
                return;

            if (null == label)
                return;

            if (withTween)
                label.SetTweenNumber(number);
            else
                label.SetNumber(number);
        }

        /// <summary>
        /// Blanks the first SpriteNumLabel in the group; a missing label is ignored.
        /// </summary>
        public void ClearImageLabel(string widgetName)
        {
            SpriteNumLabel label;
            if (!TryFindFirstUIView<SpriteNumLabel>(widgetName, out label))
                return;

            label.SetEmpty();
        }

        /// <summary>
        /// Attribute-name variant of ClearImageLabel within the docName group.
        /// </summary>
        public void ClearImageLabel(string docName, string widgetName)
        {
            SpriteNumLabel label;
            if (!TryFindFirstUIView<SpriteNumLabel>(docName, widgetName, out label))
                return;

            label.SetEmpty();
        }

        // setting UILabel text
        public void SetLabel(string docName, string widgetName, string text)
        {
            UILabel label;
            if (!TryFindFirstUIView<UILabel>(docName, widgetName, out label))
                return;

            label.text = text;
        }

        /// <summary>
        /// Here widgetName is the group key itself, and the first UILabel in that group gets the
        /// text.
        /// </summary>
        public void SetLabel(string widgetName, string text)
        {
            UILabel label;
            if (!TryFindFirstUIView<UILabel>(widgetName, out label))
                return;

            label.text = text;
        }

        public void SetLabelWithTextKey(string widgetName, string textKey)
        {
            // Passes null explicitly, which is the only way to reach the no-format branch below. A
            // params call with no extra arguments gets an empty array and still goes through
            // string.Format.
            SetLabelWithTextKey(widgetName, textKey, null);
        }

        /// <summary>
        /// A key missing from the text table is shown as the key itself. Example: key "HI {0}" is
        /// not in the table and vargs is {3}, so the label reads "HI 3".
        /// </summary>
        public void SetLabelWithTextKey(string widgetName, string textKey, params object[] vargs)
        {
            var runGameTextTable = StaticSingleton<RunGameTableManager>.Instance.RunGameTextTable;
            string message = string.Empty;

            if (!runGameTextTable.TryGetText(textKey, out message))
                message = textKey;

            if (null == vargs)
                SetLabel(widgetName, message);
            else
                SetLabel(widgetName, string.Format(message, vargs));
        }

        /// <summary>
        /// Uses the label's MRTweener, adding one if the label has none. The tweener is rewound
        /// before the new duration and range are set, then counts from from to to, writing each
        /// value through format.
        /// </summary>
        public void SetTweenLabel(string docName, int from, int to, float duration, string format)
        {
            UILabel label;
            if (!TryFindFirstUIView<UILabel>(docName, out label))
                return;

            MRTweener tweener = label.gameObject.GetComponent<MRTweener>();
            if (null == tweener)
                tweener = label.gameObject.AddComponent<MRTweener>();

            tweener.ResetToBeginning();
            tweener.duration = duration;
            tweener.SetTweenLabel(from, to, format);
            tweener.PlayForward();
        }

        /// <summary>
        /// MakePixelPerfect resizes the widget to the new sprite's native size, so the sprite is
        /// not stretched to the old dimensions.
        /// </summary>
        public void SetSprite(string docName, string spriteName)
        {
            UISprite sprite;
            if (!TryFindFirstUIView<UISprite>(docName, out sprite))
                return;

            sprite.spriteName = spriteName;
            sprite.MakePixelPerfect();
        }

        /// <summary>
        /// If the sprite at spritePath cannot be loaded, the current sprite2D is kept.
        /// </summary>
        public void Set2DSprite(string docName, string spritePath)
        {
            UI2DSprite sprite;
            if (!TryFindFirstUIView<UI2DSprite>(docName, out sprite))
                return;

            Sprite targetSprite;
            if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadSprite(spritePath, out targetSprite))
                return;

            sprite.sprite2D = targetSprite;
        }

        public delegate void ToggleCallback(UIToggle toggle);
        /// <summary>
        /// Only bindings parsed as TOGGLE are searched. Setting value follows UIToggle's own rules,
        /// including any onChange handlers.
        /// </summary>
        public void ChangeToggleState(string toggleName, bool state)
        {
            UIToggle toggle = null;
            if (!TryFindFirstUIView<UIToggle>(toggleName, WidgetType.TOGGLE, out toggle))
                return;

            toggle.value = state;
        }

        // Toggle이벤트 연결방식 형태입니다 [주의] 데이터에서 파라미터를 생략한 형태로 값을 뽑습니다
        public UIToggle BindToggleChangedEvent(string toggleName, ToggleCallback delegateCallback)
        {
            UIToggle targetToggle = null;
            if (!TryFindFirstUIView<UIToggle>(toggleName, WidgetType.TOGGLE, out targetToggle))
                return null;

            // The C# delegate is turned into an NGUI EventDelegate by target and method name. The
            // callback must therefore be an instance method on a MonoBehaviour; any other target
            // becomes null through the as cast.
            MonoBehaviour target    = delegateCallback.Target as MonoBehaviour;
            string        methodName = delegateCallback.Method.Name;
            EventDelegate toggleEvent = new EventDelegate(target, methodName);

            EventDelegate.Parameter param = new EventDelegate.Parameter();
            param.obj = targetToggle;
            param.expectedType = targetToggle.GetType();

            // The first parameter is fixed to the toggle itself, so the bound method receives the
            // UIToggle rather than a value from the event.
            toggleEvent.parameters[0] = param;

            EventDelegate.Add(targetToggle.onChange, toggleEvent);

            return targetToggle;
        }

        /// <summary>
        /// Works on TOGGLE-style typed lookup, here BUTTON. Every active UIButtonColor under the
        /// button is switched between Normal and Disabled, and any Collider or Collider2D on the
        /// button's own object is turned on or off so a disabled button stops taking input.
        /// </summary>
        public UIButton SetButtonEnabled(string buttonName, bool isEnabled, bool immediate = true)
        {
            UIButton targetButton = null;
            if (!TryFindFirstUIView<UIButton>(buttonName, WidgetType.BUTTON, out targetButton))
                return null;

            UIButtonColor[] buttons = targetButton.GetComponentsInChildren<UIButtonColor>();
            foreach (UIButtonColor button in buttons)
            {
                if (isEnabled)
                    button.SetState(UIButtonColor.State.Normal, immediate);
                else
                    button.SetState(UIButtonColor.State.Disabled, immediate);
            }

            Collider collider = targetButton.transform.GetComponent<Collider>();
            Collider2D collider2d = targetButton.transform.GetComponent<Collider2D>();

            if (collider != null)
                collider.enabled = isEnabled;

            if (collider2d != null)
                collider2d.enabled = isEnabled;

            return targetButton;
        }

        public UIButton BindButtonClickEvent(string buttonName, EventDelegate.Callback delegateCallback)
        {
            UIButton targetButton = null;
            if (!TryFindFirstUIView<UIButton>(buttonName, WidgetType.BUTTON, out targetButton))
                return null;

            // The callback is added to onClick beside any handlers already there.
            EventDelegate.Add(targetButton.onClick, delegateCallback);

            // 사운드 등록
            if (targetButton.gameObject.GetComponent<MRNGUISoundBinder>() == null)
            {
                // A button without MRNGUISoundBinder gets a press handler that plays the shared
                // click sound; a button with the binder is left to it.
                EventDelegate.Add(targetButton.onPress, delegate
                {
                    SoundPlayer.PlaySound("common_button_click");
                });
            }

            return targetButton;
        }

        /// <summary>
        /// Like the overload above, but the button is chosen by binding attribute name, with no
        /// widget-type filter.
        /// </summary>
        public UIButton BindButtonClickEvent(string buttonName, string attrName, EventDelegate.Callback delegateCallback)
        {
            UIButton targetButton = null;
            if (!TryFindFirstUIView<UIButton>(buttonName, attrName, out targetButton))
                return null;

            EventDelegate.Add(targetButton.onClick, delegateCallback);

            // 사운드 등록
            if (targetButton.gameObject.GetComponent<MRNGUISoundBinder>() == null)
            {
                EventDelegate.Add(targetButton.onPress, delegate
                {
                    SoundPlayer.PlaySound("common_button_click");
                });
            }

            return targetButton;
        }

        public UIButton BindButtonClickEvent(string buttonName, MonoBehaviour receiver, string methodName, params object[] vargs)
        {
            UIButton targetButton;
            if (!TryFindFirstUIView<UIButton>(buttonName, WidgetType.BUTTON, out targetButton))
                return null;

            EventDelegate clickEvent = new EventDelegate(receiver, methodName);

            // Each vargs entry fills the parameter slot at the same index of the named method, and
            // its expected type comes from GetType on the value. Every argument must therefore be
            // non-null.
            for (int i = 0; i != vargs.Length; ++i)
            {
                object vArg = vargs[i];

                EventDelegate.Parameter param = new EventDelegate.Parameter();
                param.obj = vArg;
                param.expectedType = vArg.GetType();

                clickEvent.parameters[i] = param;
            }

            EventDelegate.Add(targetButton.onClick, clickEvent);

            // 사운드 등록
            if (targetButton.gameObject.GetComponent<MRNGUISoundBinder>() == null)
            {
                EventDelegate.Add(targetButton.onPress, delegate
                {
                    SoundPlayer.PlaySound("common_button_click");
                });
            }

            return targetButton;
        }

        /// <summary>
        /// Packs parameters the same way as the click binding but hooks onPress, and it adds no
        /// click sound.
        /// </summary>
        public UIButton BindButtonPressEvent(string buttonName, MonoBehaviour receiver, string methodName, params object[] vargs)
        {
            UIButton targetButton;
            if (!TryFindFirstUIView<UIButton>(buttonName, WidgetType.BUTTON, out targetButton))
                return null;

            EventDelegate clickEvent = new EventDelegate(receiver, methodName);

            for (int i = 0; i != vargs.Length; ++i)
            {
                object vArg = vargs[i];

                EventDelegate.Parameter param = new EventDelegate.Parameter();
                param.obj = vArg;
                param.expectedType = vArg.GetType();

                clickEvent.parameters[i] = param;
            }

            EventDelegate.Add(targetButton.onPress, clickEvent);

            return targetButton;
        }

        /// <summary>
        /// Same parameter packing, bound to onPressing; startDelay and interval go to the button to
        /// set up its repeating press.
        /// </summary>
        public UIButton BindButtonPressingEvent(string buttonName, MonoBehaviour receiver, string methodName, float startDelay, float interval, params object[] vargs)
        {
            UIButton targetButton;
            if (!TryFindFirstUIView<UIButton>(buttonName, WidgetType.BUTTON, out targetButton))
                return null;

            EventDelegate clickEvent = new EventDelegate(receiver, methodName);

            for (int i = 0; i != vargs.Length; ++i)
            {
                object vArg = vargs[i];

                EventDelegate.Parameter param = new EventDelegate.Parameter();
                param.obj = vArg;
                param.expectedType = vArg.GetType();

                clickEvent.parameters[i] = param;
            }

            EventDelegate.Add(targetButton.onPressing, clickEvent);
            targetButton.ReadyPressingAction(startDelay, interval);

            return targetButton;
        }

        /// <summary>
        /// Same parameter packing, bound to onPressOut.
        /// </summary>
        public UIButton BindButtonPressOutEvent(string buttonName, MonoBehaviour receiver, string methodName, params object[] vargs)
        {
            UIButton targetButton;
            if (!TryFindFirstUIView<UIButton>(buttonName, WidgetType.BUTTON, out targetButton))
                return null;

            EventDelegate clickEvent = new EventDelegate(receiver, methodName);

            for (int i = 0; i != vargs.Length; ++i)
            {
                object vArg = vargs[i];

                EventDelegate.Parameter param = new EventDelegate.Parameter();
                param.obj = vArg;
                param.expectedType = vArg.GetType();

                clickEvent.parameters[i] = param;
            }

            EventDelegate.Add(targetButton.onPressOut, clickEvent);

            return targetButton;
        }

        /// <summary>
        /// Finds the first UIButton in the group without a widget-type filter, unlike
        /// SetButtonEnabled, and then hands it to _ChangeButtonEnable.
        /// </summary>
        public void ChangeButtonEnable(string buttonName, bool active, bool instant = true)
        {
            UIButton targetButton;
            if (!TryFindFirstUIView<UIButton>(buttonName, out targetButton))
                return;

            _ChangeButtonEnable(targetButton, active, instant);
        }

        public void ChangeButtonEnable(string docName, string attrName, bool active, bool instant = true)
        {
            UIButton targetButton;
            if (!TryFindFirstUIView<UIButton>(docName, attrName, out targetButton))
                return;

            _ChangeButtonEnable(targetButton, active, instant);
        }

        /// <summary>
        /// Sets only the button's own colour state, and enables only a BoxCollider2D on it; other
        /// collider kinds and child UIButtonColors are left alone.
        /// </summary>
        protected void _ChangeButtonEnable(UIButton button, bool active, bool instant = true)
        {
            if (active)
            {
                button.SetState(UIButtonColor.State.Normal, instant);
            }
            else
            {
                button.SetState(UIButtonColor.State.Disabled, instant);
            }

            BoxCollider2D collider = button.GetComponent<BoxCollider2D>();
            if (collider != null)
                collider.enabled = active;
        }

        /// <summary>
        /// Clears every onClick delegate on the first BUTTON-typed view in the group, including
        /// those added by BindButtonClickEvent.
        /// </summary>
        public void ClearButtonClickEvent(string buttonName)
        {
            UIButton targetButton;
            if (!TryFindFirstUIView<UIButton>(buttonName, WidgetType.BUTTON, out targetButton))
                return;

            targetButton.ClearOnClickDelegate();
        }

        /// <summary>
        /// Attribute-name variant; buttonName is matched against the binding attribute inside the
        /// docName group.
        /// </summary>
        public void ClearButtonClickEvent(string docName, string buttonName)
        {
            UIButton targetButton;
            if (!TryFindFirstUIView<UIButton>(docName, buttonName, out targetButton))
                return;

            targetButton.ClearOnClickDelegate();
        }

        /// <summary>
        /// Turns the whole GameObject of the first UIWidget in the group on or off, children
        /// included.
        /// </summary>
        public void ChangeWidgetEnable(string widgetName, bool isActive)
        {
            UIWidget widget;
            if (!TryFindFirstUIView<UIWidget>(widgetName, out widget))
                return;

            widget.gameObject.SetActive(isActive);
        }

        public void ChangeWidgetEnable(string docName, string widgetName, bool isActive)
        {
            UIWidget widget;
            if (!TryFindFirstUIView<UIWidget>(docName, widgetName, out widget))
                return;

            widget.gameObject.SetActive(isActive);
        }

        public void ShowWidget(string widgetName)
        {
            ChangeWidgetEnable(widgetName, true);
        }

        public void HideWidget(string widgetName)
        {
            ChangeWidgetEnable(widgetName, false);
        }

        /// <summary>
        /// Private copy of the docName/attribute ChangeWidgetEnable that the two-argument
        /// ShowWidget and HideWidget call.
        /// </summary>
        private void _ChangeWidgetEnable(string docName, string widgetName, bool enableState)
        {
            UIWidget widget;
            if (!TryFindFirstUIView<UIWidget>(docName, widgetName, out widget))
                return;

            widget.gameObject.SetActive(enableState);
        }

        public void ShowWidget(string docName, string widgetName)
        {
            _ChangeWidgetEnable(docName, widgetName, true);
        }

        public void HideWidget(string docName, string widgetName)
        {
            _ChangeWidgetEnable(docName, widgetName, false);
        }

        /// <summary>
        /// Uses activeInHierarchy, so it returns false when the widget is active but a parent, the
        /// window included, is inactive. It also returns false when no widget is found.
        /// </summary>
        public bool IsWidgetActive(string widgetName)
        {
            UIWidget targetWidget;
            if (!TryFindFirstUIView<UIWidget>(widgetName, out targetWidget))
                return false;

            return targetWidget.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Same as ShowWidget but looks for a UIWidgetContainer, such as a grid or table, instead
        /// of a UIWidget.
        /// </summary>
        public void ShowWidgetContainer(string widgetName)
        {
            UIWidgetContainer targetWidget;
            if (!TryFindFirstUIView<UIWidgetContainer>(widgetName, out targetWidget))
                return;

            targetWidget.gameObject.SetActive(true);
        }

        public void HideWidgetContainer(string widgetName)
        {
            UIWidgetContainer targetWidget;
            if (!TryFindFirstUIView<UIWidgetContainer>(widgetName, out targetWidget))
                return;

            targetWidget.gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets the cached scroll view to its starting position; an unknown name is ignored.
        /// </summary>
        public void RefreshScrollPosition(string scrollName)
        {
            UIScrollView uiScrollView;
            if (!_TryGetCachedScrollView(scrollName, out uiScrollView))
                return;

            uiScrollView.ResetPosition();
        }

        public void ScrollViewReposition(string scrollName, float position, bool instant = true)
        {
            UIScrollView scrollView;
            if (!_TryGetCachedScrollView(scrollName, out scrollView))
                return;

            // Writes position into local x for horizontal movement or local y for vertical. Other
            // movement modes keep the position, but Scroll(0) is still called.
            if (instant)
            {
                Vector3 localPos = scrollView.transform.localPosition;

                if (UIScrollView.Movement.Horizontal == scrollView.movement)
                    localPos.x = position;
                else if (scrollView.movement == UIScrollView.Movement.Vertical)
                    localPos.y = position;

                scrollView.transform.localPosition = localPos;

                scrollView.Scroll(0.0f);
            }
            else
            {
            }
        }

        /// <summary>
        /// On a cache miss it finds the first UIPanel in the scrollName group and takes the
        /// UIScrollView on that same object. A panel without one returns false and nothing is
        /// cached.
        /// </summary>
        private bool _TryGetCachedScrollView(string scrollName, out UIScrollView outScrollView)
        {
            outScrollView = null;
            if (_cachedScrollViewDict.TryGetValue(scrollName, out outScrollView))
                return true;

            UIPanel scrollBindWidget;
            if (!TryFindFirstUIView<UIPanel>(scrollName, out scrollBindWidget))
                return false;

            // 바인딩된 스크롤뷰를 받아옵니다
            outScrollView = scrollBindWidget.GetComponent<UIScrollView>();

            if (outScrollView == null)
                return false;

            _cachedScrollViewDict.Add(scrollName, outScrollView);
            return true;
        }

        /// <summary>
        /// Sets up the table's cell manager ahead of time. On first use that clears any cells
        /// already under the table.
        /// </summary>
        public void AddTable(string tableName)
        {
            CellManager cellManager;
            if (!_TryGetCachedCellManager<UITable>(WidgetType.TABLE, tableName, out cellManager))
                return;
        }

        // 인스턴스를 생성
        public T AddTableCell<T>(string tableName) where T : WindowController
        {
            // Returns null when the table or its CELL template cannot be found in the group;
            // otherwise the new cell controller.
            CellManager cellManager;
            if (!_TryGetCachedCellManager<UITable>(WidgetType.TABLE, tableName, out cellManager))
                return null;

            return cellManager.AddCell<T>();
        }

        // 타입 객체를 새로 생성
        public T AddTableCell<T>(string tableName, string docName, Document newDoc) where T : WindowController
        {
            // Like the overload above but passes a group name and a Document for the new cell to
            // use.
            CellManager cellManager;
            if (!_TryGetCachedCellManager<UITable>(WidgetType.TABLE, tableName, out cellManager))
                return null;

            return cellManager.AddCell<T>(docName, newDoc);
        }

        /// <summary>
        /// Repositions the table found directly by lookup, without touching the cell manager cache.
        /// RefreshTable below goes through that cache and creates a manager the first time.
        /// </summary>
        public void RepositionTable(string tableName)
        {
            UITable table;
            if (!TryFindFirstUIView<UITable>(tableName, out table))
                return;

            table.Reposition();
        }

        public void RefreshTable(string tableName)
        {
            CellManager cellManager;
            if (!_TryGetCachedCellManager<UITable>(WidgetType.TABLE, tableName, out cellManager))
                return;

            UITable table = cellManager.GetComponent<UITable>();
            if (null == table)
                return;

            table.Reposition();
        }

        /// <summary>
        /// Removes every cell that the table's cell manager created; an unresolved table is
        /// ignored.
        /// </summary>
        public void ClearTableCell(string tableName)
        {
            CellManager cellManager;
            if (!_TryGetCachedCellManager<UITable>(WidgetType.TABLE, tableName, out cellManager))
                return;

            cellManager.RemoveAllCells();
        }

        /// <summary>
        /// Grid counterpart of AddTable; the first call clears existing cells.
        /// </summary>
        public void AddGrid(string gridName)
        {
            CellManager cellManager;
            if (!_TryGetCachedCellManager<UIGrid>(WidgetType.GRID, gridName, out cellManager))
                return;
        }

        public void ClearGridCell(string gridName)
        {
            CellManager cellManager;
            if (!_TryGetCachedCellManager<UIGrid>(WidgetType.GRID, gridName, out cellManager))
                return;
            cellManager.RemoveAllCells();
        }

        /// <summary>
        /// outCellController stays null when the grid cannot be resolved.
        /// </summary>
        public bool TryGetLastGridCell(string gridName, out WindowController outCellController)
        {
            outCellController = null;

            CellManager cellManager;
            if (!_TryGetCachedCellManager<UIGrid>(WidgetType.GRID, gridName, out cellManager))
                return false;

            return cellManager.TryGetLastCellController(out outCellController);
        }

        public bool TryRemoveGridCell<T>(string gridName, T cellController) where T : WindowController
        {
            CellManager cellManager;
            if (!_TryGetCachedCellManager<UIGrid>(WidgetType.GRID, gridName, out cellManager))
                return false;

            // The grid is repositioned only after a successful removal, so the remaining cells
            // close the gap.
            if (cellManager.TryRemoveCell(cellController))
            {
                UIGrid grid = cellManager.GetComponent<UIGrid>();
                if (null == grid)
                    return false;

                grid.Reposition();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Grid counterpart of AddTableCell; returns null when the grid or its CELL template is
        /// missing.
        /// </summary>
        public T AddGridCell<T>(string gridName) where T : WindowController
        {
            CellManager cellManager;
            if (!_TryGetCachedCellManager<UIGrid>(WidgetType.GRID, gridName, out cellManager))
                return null;

            return cellManager.AddCell<T>();
        }

        public T AddGridCell<T>(string gridName, string docName, Document newDoc) where T : WindowController
        {
            CellManager cellManager;
            if (!_TryGetCachedCellManager<UIGrid>(WidgetType.GRID, gridName, out cellManager))
                return null;

            return cellManager.AddCell<T>(docName, newDoc);
        }

        /// <summary>
        /// Repositions the UIGrid that sits on the same object as the cell manager; does nothing if
        /// there is none.
        /// </summary>
        public void RefreshGrid(string gridName)
        {
            CellManager cellManager;
            if (!_TryGetCachedCellManager<UIGrid>(WidgetType.GRID, gridName, out cellManager))
                return;

            UIGrid grid = cellManager.GetComponent<UIGrid>();
            if (null == grid)
                return;

            grid.Reposition();
        }

        /// <summary>
        /// Needs two bindings in the containerName group: a container of type T marked with
        /// widgetType, and a CELL widget used as the template. The cache key is the container name
        /// alone, so once cached, a call with a different T for the same name returns the same
        /// manager.
        /// </summary>
        private bool _TryGetCachedCellManager<T>(WidgetType widgetType, string containerName, out CellManager outCellManager) where T : UIWidgetContainer
        {
            if (_cachedCellManagerDict.TryGetValue(containerName, out outCellManager))
                return true;

            T targetContainer;
            if (!TryFindFirstUIView<T>(containerName, widgetType, out targetContainer))
            {
                outCellManager = null;
                return false;
            }

            UIWidget cellWidget;
            // 셀이 될 위젯을 리턴합니다
            if (!TryFindFirstUIView<UIWidget>(containerName, WidgetType.CELL, out cellWidget))
            {
                outCellManager = null;
                return false;
            }

            CellManager cellManager = GetOrAddComponent<CellManager>(targetContainer);
            cellManager.BindSourceCell(cellWidget);
            cellManager.BindContainer(targetContainer);
            // Clears the container when its manager is first set up, so cells already placed under
            // it are removed on first access.
            cellManager.RemoveAllCells();

            _cachedCellManagerDict.Add(containerName, cellManager);

            outCellManager = cellManager;
            return true;
        }

        protected override string _OnRepresent()
        {
            // Debug summary giving the number of document groups built by _MakeGroupDict.
            return string.Join
            (
                "\n",
                new string[]
                {
                    string.Format("* doc_count:{0}", _docNameBindingGroupDict.Count),
                }
            );
        }

        /// <summary>
        /// Lists each group as a heading followed by the GameObject names of its views, in group
        /// order.
        /// </summary>
        public string ReprTotalBindingGroups()
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var docBindGroupPair in _docNameBindingGroupDict)
            {
                stringBuilder.AppendLine("#### " + docBindGroupPair.Key);

                foreach (var binding in docBindGroupPair.Value)
                {
                    stringBuilder.AppendLine("* " + binding.UIView.name);
                }
                stringBuilder.AppendLine(" ");
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Components are cached and groups built before base.Awake, so the base start flow already
        /// has them. If a bind ran earlier, _prepared skips the rebuild.
        /// </summary>
        public override void Awake()
        {
            // Initialize the system component and cachin 
            _CacheComponents();

            // Parses
            WidgetNameParser     widgetNameParser       = new WidgetNameParser();

            // Groups are built in Awake, before base.Awake runs, unless an earlier bind already
            // built them. The prepared flag is set right after, so groups are built only once.
            if (!_prepared)
                _MakeGroupDict(widgetNameParser);       
            _prepared = true;

            base.Awake();
            _prepared = true;
        }

        public override void OnDestroy() 
        {
            // Unbinding every group lets each bound document drop the views of this window as it
            // goes away.
            base.OnDestroy();
            UnbindDocuments();
        }

        /// <summary>
        /// Only a SUCCEEDED start binds the text table; the base handler runs first.
        /// </summary>
        protected override void _OnStartResultReceived(StartState startState)
        {
            base._OnStartResultReceived(startState);

            if (startState == StartState.SUCCEEDED)
            {
                _BindTextDocument();
            }
        }

        /// <summary>
        /// CloseWindow removes the window from this manager; a window that was never bound is only
        /// hidden.
        /// </summary>
        public void BindWindowManager(WindowManager windowManager)
        {
            WindowManager = windowManager;
        }

        public WindowManager WindowManager
        {
            get; private set;
        }

        // transform 및 widget을 캐싱합니다
        private void _CacheComponents()
        {
            _cachedTransform = this.transform;
            _cachedWidget = GetComponent<UIWidget>();
        }

        public void Maximize()
        {
            // Depends on _CacheComponents; before Awake or a first bind both cached fields are
            // still null.
            UIHelper.MaximizeWidgetSize(_cachedWidget, _cachedTransform.parent);            
        }

        // GroupDict를 만듭니다 [ParsedDocItem, Binding]
        private void _MakeGroupDict(WidgetNameParser widgetNameParser)
        {
            // Inactive children are included, so views that are hidden at startup are still bound.
            // The window's own GameObject and any name the parser rejects are skipped.
            UIView[] docBindableWidgets = gameObject.GetComponentsInChildren<UIView>(true);
            foreach (UIView view in docBindableWidgets)
            {
                // 자기 자신은 넘어갑니다
                if (view.gameObject == this.gameObject)
                    continue;

                // 네이밍을 파싱합니다
                if (!widgetNameParser.TryParse(view.name))
                    continue;

                // The parsed model name is the group key that every lookup and bind uses, for
                // example "Text" for translated labels.
                string modelName = widgetNameParser.ModelName;   
             
                // 바인딩 객체를 만듭니다
                Binding binding   = new Binding(widgetNameParser.WidgetType, widgetNameParser.AttrName, view);
    
                // 바인딩 객체를 바인딩 그룹 딕셔너리에 추가합니다
                List<Binding> bindingGroup;
                if (_docNameBindingGroupDict.TryGetValue(modelName, out bindingGroup))
                    bindingGroup.Add(binding);
                else
                {
                    List<Binding> newBindingGroup = new List<Binding>();
                    newBindingGroup.Add(binding);
                    _docNameBindingGroupDict.Add(modelName, newBindingGroup);
                }
            }
        }

        // 텍스트 번역에 사용될 doc를 바인딩 합니다
        private void _BindTextDocument()
        {            
            // Views whose names parse to the model "Text" receive entries from the translation
            // table.
            _TryBindDocument("Text", StaticSingleton<RunGameTableManager>.Instance.RunGameTextTable);
        }

        public void BindDocument(string targetName, Document targetDoc)
        {
            // The result is discarded; an unknown name simply binds nothing.
            if (!_TryBindDocument(targetName, targetDoc))
                return;
        }

        // Doc를 바인딩 합니다 [Prerequisite] Parsing을 이용해 DocName과 DocBinding을 연결합니다
        protected bool _TryBindDocument(string targetName, Document targetDoc)
        {
            if (!_prepared)
            {
                // A bind that arrives before Awake, for example on an inactive prefab, builds the
                // groups here. The prepared flag then keeps later binds and Awake from building
                // them again.
                _CacheComponents();
                WidgetNameParser widgetNameParser       = new WidgetNameParser();
                _MakeGroupDict(widgetNameParser);
                _prepared = true;
            }

            // 그룹에 접근합니다 
            List<Binding> bindingGroup;
            // A name with no group returns false and binds nothing.
            if (!_docNameBindingGroupDict.TryGetValue(targetName, out bindingGroup))
                return false;

            // 추가합니다 
            foreach (Binding binding in bindingGroup)
            {
                // A binding that fails is skipped, so true means the group exists, not that every
                // view was bound.
                if (!binding.TryBindDocument(targetDoc))
                    continue;
            }

            return true;
        }

        /// <summary>
        /// Each binding that holds a document asks it to drop its view. An unknown name does
        /// nothing.
        /// </summary>
        public void UnbindDocument(string targetName)
        {
            List<Binding> outBindingGroup;
            if (_docNameBindingGroupDict.TryGetValue(targetName, out outBindingGroup))
            {
                foreach (Binding eachBinding in outBindingGroup)
                {
                    eachBinding.TryUnbindDocument();
                }
            }
        }

        /// <summary>
        /// Goes through every group; bindings that hold no document return false and are passed
        /// over.
        /// </summary>
        public void UnbindDocuments()
        {
            foreach (var keyvaluePair in _docNameBindingGroupDict)
            {
                foreach (Binding eachBinding in keyvaluePair.Value)
                {
                    eachBinding.TryUnbindDocument();
                }
            }
        }

        /// <summary>
        /// Returns the first binding in the group whose view is a T, in the order
        /// GetComponentsInChildren listed the views when the groups were built.
        /// </summary>
        public bool TryFindFirstUIView<T>(string docName, out T outView) where T : UIView
        {
            if (!TryFindFirstUIView<T>(
                docName,
                eachBinding => eachBinding.UIView is T,
                out outView))
                return false;

            return true;
        }

        /// <summary>
        /// Also requires the binding's parsed widget type to match, so two views of the same class
        /// can be told apart by role.
        /// </summary>
        public bool TryFindFirstUIView<T>(string docName, WidgetType widgetType, out T outView) where T : UIView
        {
            if (!TryFindFirstUIView<T>(
                docName,
                eachBinding => eachBinding.IsWidgetType(widgetType) && eachBinding.UIView is T,
                out outView))
                return false;

            return true;
        }

        /// <summary>
        /// Also requires an exact match on the binding's parsed attribute name.
        /// </summary>
        public bool TryFindFirstUIView<T>(string docName, string attrName, out T outView) where T : UIView
        {
            if (!TryFindFirstUIView<T>(
                docName,
                eachBinding => eachBinding.IsAttrName(attrName) && eachBinding.UIView is T,
                out outView))
                return false;

            return true;
        }

        /// <summary>
        /// 도큐먼트에 바인딩된 뷰를 리턴합니다
        /// </summary>
        /// <typeparam name="T">뷰타입</typeparam>
        /// <param name="docName">도큐먼트 명</param>
        /// <param name="predicate">찾을 메서드</param>
        /// <param name="outView">찾은 뷰</param>
        private bool TryFindFirstUIView<T>(string docName, System.Predicate<Binding> predicate, out T outView) where T : UIView
        {
            List<Binding> bindingGroup;
            if (!_docNameBindingGroupDict.TryGetValue(docName, out bindingGroup))
            {
                outView = null;
                return false;
            }

            Binding foundBinding = bindingGroup.Find(predicate);
            if (null == foundBinding)
            {
                outView = null;
                return false;
            }

            // The predicate has already checked that the view is a T, so this cast is not null.
            outView = foundBinding.UIView as T;
            return true;
        }

        protected virtual WindowType WindowType
        {
            get
            {
                // Subclasses override this to change how IsStackWindow and IsWindowType classify
                // the window.
                return WindowType.NORMAL;
            }
        }

        public virtual bool IsStackWindow()
        {
            // Full-size, normal and always-front popups count as stacked windows. Every other
            // window type is not stacked.
            if (WindowType == WindowType.FULLSIZE)
                return true;
            if (WindowType == WindowType.NORMAL)
                return true;
            if (WindowType == WindowType.POPUP_ALWAYS_FRONT)
                return true;
            
            return false;
        }

        /// <summary>
        /// Plain equality against the current WindowType, including any override.
        /// </summary>
        public bool IsWindowType(WindowType windowType)
        {
            return WindowType == windowType;
        }

        /// <summary>
        /// Holds one parsed child view together with its widget type and attribute name, plus the
        /// Document it is currently bound to, if any.
        /// </summary>
        public class Binding
        {
            // 윈도우 등록시 사용
            private WidgetType                  _widgetType;
            private string                      _attrName = string.Empty;
            private Document                    _doc;

            /// <summary>
            /// 뷰
            /// </summary>
            private UIView                      _uiView;

            public Binding(WidgetType widgetType, string attrName, UIView uiView)
            {
                _widgetType = widgetType;
                _attrName = attrName;
                _uiView = uiView;
            }

            public override string ToString()
            {
                return string.Format("TYPE:{0} String:{1}", _widgetType, _attrName);
            }

            public bool TryBindDocument(Document doc)
            {
                // The document is kept even when TryAddUIView fails, so a later TryUnbindDocument
                // will still try to remove the view from it.
                _doc = doc;
                return _doc.TryAddUIView(_attrName, _uiView);
            }

            public bool TryUnbindDocument()
            {
                if (null == _doc)
                    return false;

                // If the removal fails, _doc is kept and a later call tries again; it is cleared
                // only when removal succeeds.
                if (!_doc.TryRemoveUIView(_attrName, _uiView))
                    return false;

                _doc = null;
                return true;
            }

            public bool IsWidgetType(WidgetType widgetType)
            {
                return _widgetType == widgetType;
            }

            public bool IsAttrName(string attrName)
            {
                // Case-sensitive ordinal match against the attribute parsed from the view name.
                return _attrName == attrName;
            }

            public string AttrName
            {
                get { return _attrName; }
            }

            public UIView UIView
            {
                get { return _uiView; }
            }
        }
    }
}
