/*
 * Drives the out-of-game HUD. It binds the player's adventurer and possession models to the view,
 * sends top-bar buttons to popups and bottom-bar buttons to the map controller's game menus, and
 * keeps NEW indicators on the sidebar buttons current. Session subscriptions made in _OnAwake turn
 * later server changes into rebinding, sound cues and indicator rechecks, and _OnDestroy removes
 * them. Start binds documents and buttons, then looks up the indicator sprites, and only then runs
 * the NEW check, because that check dereferences the sprites. A separate window event shows or
 * hides a blocker widget over the buttons.
 */
using System.Collections.Generic;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
    public class OutGameHUDController : WindowController
    {
        /// <summary>
        /// These indicator sprites are looked up by _BindWidgets under the "_Toggle",
        /// "_Characters", "_Inventory" and "_Quest" views. They stay null until Start runs, which
        /// is why the data-change handler checks them before recomputing.
        /// </summary>
        UISprite _toggleIndicator;
        UISprite _charIndicator;
        UISprite _invenIndicator;
        UISprite _questIndicator;

        /// <summary>
        /// Both widgets are looked up lazily and cached on first use by SetButtonBlock and
        /// _OnToggleQuickMenu. A failed lookup leaves the field null, so the lookup is tried again
        /// on the next call.
        /// </summary>
        UIWidget _buttonBlocker;
        UIToggle _tabToggle;

        /// <summary>
        /// Other code sets this through BindOutGameMapController. While it is null, the character,
        /// inventory and quest buttons only collapse the quick menu and open nothing.
        /// </summary>
        OutGameMapController _mapController;

        protected override WindowType WindowType => WindowType.OUTGAME_HUD;

        protected override void _OnAwake()
        {
            // Subscriptions are paired with _UnregisterEvents in _OnDestroy rather than with
            // enable and disable, so they last for the controller's whole lifetime.
            _RegisterEvents();
        }

        protected override void _OnDestroy()
        {
            _UnregisterEvents();
        }

        protected override void _OnStartSucceeded()
        {
            //본인 모델 바인드
            AdventurerModel model = BehaviourSingleton<ModelManager>.Instance.UserModel.AdventurerModel;
            // Binding here gives the top bar its first values. _OnAdventurerChanged later rebinds
            // the same "_AdventurerModel" key when the server sends new adventurer data.
            BindDocument("_AdventurerModel", model);

            // The bool results of the _TryBind calls are ignored. _BindWidgets must run before
            // _CheckNewWork, because the check reads _charIndicator, _questIndicator and
            // _toggleIndicator directly.
            _TryBindTop();
            _TryBindBottom();
            _TryBindPossetionModel();
            _BindWidgets();

            _CheckNewWork();
        }

        private void _RegisterEvents()
        {
            // One handler covers three session keys, so a change to characters, inventory or
            // quests triggers a full recheck of the NEW indicators.
            ApiManager.RegisterToSession(1, _OnUserDataChanged, "characters", "inventory", "quests");
            ApiManager.RegisterToSession(1, _OnPossesionChanged, "possession");
            ApiManager.RegisterToSession(1, _OnAdventurerChanged, "adventurer");
            WindowEventManager.RegisterEvent<OutGameButtonBlockWindowEvent>(_OnOutGameButtonBlockWindowEvent);
        }

        private void _UnregisterEvents()
        {
            ApiManager.UnregisterFromSession(_OnUserDataChanged);
            ApiManager.UnregisterFromSession(_OnPossesionChanged);
            ApiManager.UnregisterFromSession(_OnAdventurerChanged);
            WindowEventManager.UnregisterEvent<OutGameButtonBlockWindowEvent>(_OnOutGameButtonBlockWindowEvent);
        }

        private void _OnOutGameButtonBlockWindowEvent(OutGameButtonBlockWindowEvent ev)
        {
            SetButtonBlock(ev.IsBlocked);
        }

        void _OnUserDataChanged(Dictionary<string, object> prevData, Dictionary<string, object> changedData)
        {
            // Before Start binds the indicators there is nothing to update; Start runs the check itself.
            if (_toggleIndicator == null || _charIndicator == null || _questIndicator == null)
            {
                return;
            }
            _CheckNewWork();
        }

        void _OnPossesionChanged(Dictionary<string, object> prevData, Dictionary<string, object> changedData)
        {
            // The handler is registered for "possession", but rebinding and sounds happen only
            // when the changed data actually carries that key.
            if(changedData.ContainsKey("possession"))
            {
                //갱신된 보유 소지품 표기
                UserModel userModel = BehaviourSingleton<ModelManager>.Instance.UserModel;
                BindDocument("_Possesion", userModel.PossessionModel);

                // Each currency is checked on its own. A change that moves both money and AP
                // raises two sound events, and a zero delta plays nothing.
                if (userModel.GetMoneyChange() != 0)
                {
                    ObjectEventManager.RaiseEvent(new SoundPlayObjectEvent(StaticSingleton<AppConfig>.Instance.PossessionMoneySound, 0f));
                }
                if (userModel.GetCashChange() != 0)
                {
                    ObjectEventManager.RaiseEvent(new SoundPlayObjectEvent(StaticSingleton<AppConfig>.Instance.PossessionCashSound, 0f));
                }
                if (userModel.GetApChange() != 0)
                {
                    ObjectEventManager.RaiseEvent(new SoundPlayObjectEvent(StaticSingleton<AppConfig>.Instance.PossessionApSound, 0f));
                }

            }
        }

        void _OnAdventurerChanged(Dictionary<string, object> prevData, Dictionary<string, object> changedData)
        {
            if (changedData.ContainsKey("adventurer"))
            {
                //갱신된 본인 정보 표기
                UserModel userModel = BehaviourSingleton<ModelManager>.Instance.UserModel;
                AdventurerModel model = userModel.AdventurerModel;
                // The same document key as Start is reused, so the new model replaces the bound
                // one in the view.
                BindDocument("_AdventurerModel", model);
                if(userModel.IsAdventurerLevelChanged)
                {
                    //레벨링 업될 때
                }
            }
        }


        /// <summary>
        /// Map 인터액션을 하기위해서 추가했으나 이제 말 그대로 인터액션만 하게 됨
        /// </summary>
        /// <param name="outGameMapController"></param>
        public void BindOutGameMapController(OutGameMapController outGameMapController)
        {
            _mapController = outGameMapController;
        }

        /// <summary>
        /// Always returns true, and Start ignores the result. The view shows the current possession
        /// model, and _OnPossesionChanged refreshes it later.
        /// </summary>
        private bool _TryBindPossetionModel()
        {
            //보유 소지품 표기
            PossessionModel model = BehaviourSingleton<ModelManager>.Instance.UserModel.PossessionModel;
            BindDocument("_Possesion", model);

            return true;
        }

        /// <summary>
        /// 상위 UI 버튼들 이벤트 바인드
        /// </summary>
        private bool _TryBindTop()
        {
            BindButtonClickEvent("_Money", _OnClickedMoneyButton);
            BindButtonClickEvent("_Cash", _OnClickedCashButton);
            BindButtonClickEvent("_ActivePoint", _OnClickedActivePoint);
            BindButtonClickEvent("_Adventurer", _OnClickedAdventureButton);
            BindButtonClickEvent("_Close", _OnClickedCloseButton);

            return true;
        }

        /// <summary>
        /// 하위 UI 버튼들 이벤트 바인드
        /// </summary>
        private bool _TryBindBottom()
        {
            // Each bottom button gets two handlers. One opens the matching menu through the map
            // controller, and the other switches off the side-menu toggle, so the quick menu
            // collapses even when no map controller is bound.
            BindButtonClickEvent("_Characters", _OnClickedCharatersButton);
            BindButtonClickEvent("_Characters", _OnToggleQuickMenu);
            BindButtonClickEvent("_Inventory", _OnClickedInventoryButton);
            BindButtonClickEvent("_Inventory", _OnToggleQuickMenu);
            BindButtonClickEvent("_Quest", _OnClickedQuestButton);
            BindButtonClickEvent("_Quest", _OnToggleQuickMenu);

            return true;
        }

        /// <summary>
        /// 사이드바 버튼에 NEW 알림 이미지 바인딩
        /// </summary>
        private void _BindWidgets()
        {
            // Lookups stop at the first missing view and leave the remaining indicator fields
            // unset. The toggle indicator keeps its prefab state, while the other three start
            // hidden until _CheckNewWork decides.
            if (!TryFindFirstUIView("_Toggle", "Indicator", out _toggleIndicator))
            {
                return;
            }
            if(!TryFindFirstUIView("_Characters", "Indicator", out _charIndicator))
            {
                return;
            }
            _charIndicator.gameObject.SetActive(false);
            if (!TryFindFirstUIView("_Inventory", "Indicator", out _invenIndicator))
            {
                return;
            }
            _invenIndicator.gameObject.SetActive(false);
            if (!TryFindFirstUIView("_Quest", "Indicator", out _questIndicator))
            {
                return;
            }
            _questIndicator.gameObject.SetActive(false);
        }

        /// <summary>
        /// 사이드바 버튼에 NEW 알림 이미지 갱신
        /// </summary>
        private void _CheckNewWork()
        {
            // indicator is always true, so `charIndicator |= indicator` turns the character flag
            // on as soon as any uncollected character is joinable. For example, if
            // CheckCharIndicator returns false and only the second of two uncollected models can
            // join, charIndicator ends up true.
            bool indicator = true;
            UserModel userModel = BehaviourSingleton<ModelManager>.Instance.UserModel;

            bool charIndicator = userModel.CheckCharIndicator();
            bool questIndicator = userModel.CheckCompletedQuest();
            List<OutGameCharModel> uncollectedOutGameCharModels = _MakeUnCollectedCharModels();
            foreach (OutGameCharModel unCollectedModel in uncollectedOutGameCharModels)
            {
                if (unCollectedModel.CheckDoJoinable())
                {
                    charIndicator |= indicator;
                }
            }
            
            // The toggle indicator is shown through the sprite's enabled flag rather than
            // SetActive. It lights up when either character work or quest work is pending.
            _charIndicator.gameObject.SetActive(charIndicator);
            _questIndicator.gameObject.SetActive(questIndicator);
            _toggleIndicator.enabled = charIndicator || questIndicator;
        }

        /// <summary>
        /// 미획득한 캐릭터들의 모델을 생성시켜 _CheckNewWork 구간에서 Indicator 노출요소에 포함시킴
        /// </summary>
        List<OutGameCharModel> _MakeUnCollectedCharModels()
        {
            // Builds candidate models for table characters the user does not own yet. For example,
            // table ids [A, B, C] with owned [B] leave [A, C] after RemoveAll, and each remaining
            // id is then built and filtered.
            List<OutGameCharModel> toReturnModels = new List<OutGameCharModel>();
            List<OutGameCharModel> invenChars = BehaviourSingleton<ModelManager>.Instance.UserModel.OutGameCharModels;
            CharacterTable charTable = BehaviourSingleton<TableManager>.Instance.CharacterTable;
            List<string> allID = charTable.GetAllCharIds();


            // For each table id, the owned list is scanned by CharID, so the cost grows with table
            // size times owned count.
            allID.RemoveAll(id => {
                var found = invenChars.Find(model => model.CharID == id);
                return found != null;
                });

            foreach (string id in allID)
            {
                OutGameCharModel outGameCharModel = null;
                // A candidate is dropped when the table can't build its model, when TryPrepare
                // fails, or when it has no MemoryID. Only characters that have a memory entry can
                // raise the character indicator.
                if (!charTable.TryGetUnColleagueCharModel(id, out outGameCharModel))
                {
                    continue;
                }
                if (!outGameCharModel.TryPrepare())
                {
                    continue;
                }
                if (string.IsNullOrEmpty(outGameCharModel.MemoryID))
                {
                    continue;
                }
                toReturnModels.Add(outGameCharModel);
            }

            return toReturnModels;
        }

        /// <summary>
        /// money 버튼 클릭했을떄 처리
        /// </summary>
        private void _OnClickedMoneyButton()
        {
            MoneyExchangePopupController moneyExchangePopup;
            // The bool result and the out popup are both discarded. The click does nothing beyond
            // the TryOpenWindow call for this resource path.
            WindowManager.TryOpenWindow("UI/Popups/MoneyExchangePopup", out moneyExchangePopup);
        }

        /// <summary>
        /// cash 버튼 클릭했을떄 처리
        /// </summary>
        private void _OnClickedCashButton()
        {
            CashStorePopupController cashStorePopup;
            WindowManager.TryOpenWindow("UI/Popups/CashStorePopup", out cashStorePopup);
        }

        /// <summary>
        /// ap 버튼 클릭했을때 처리
        /// </summary>
        private void _OnClickedActivePoint()
        {
            ApChargePopupController apChargePopup;
            WindowManager.TryOpenWindow("UI/Popups/ApChargePopup", out apChargePopup);
        }

        /// <summary>
        /// characters 버튼 클릭했을때 처리
        /// </summary>
        private void _OnClickedCharatersButton()
        {
            // Without a bound map controller the click does nothing here. The second handler bound
            // to the same button still collapses the quick menu.
            if (_mapController == null)
            {
                return;
            }
            
            _mapController.OpenGameMenu(ContentsType.Character);
        }

        /// <summary>
        /// inventory 버튼 클릭했을때 처리
        /// </summary>
        private void _OnClickedInventoryButton()
        {
            if (_mapController == null)
            {
                return;
            }
            
            _mapController.OpenGameMenu(ContentsType.Inventory);
        }

        /// <summary>
        /// quest 버튼 클릭했을때 처리
        /// </summary>
        private void _OnClickedQuestButton()
        {
            if (_mapController == null)
            {
                return;
            }

            _mapController.OpenGameMenu(ContentsType.Quest);
        }

        /// <summary>
        /// adventure 버튼 클릭했을때 처리
        /// </summary>
        private void _OnClickedAdventureButton()
        {
            AdventurerInfoPopupController adventurerInfoPopup;
            WindowManager.TryOpenWindow("UI/Popups/AdventurerInfoPopup", out adventurerInfoPopup);
        }

        private void _OnClickedCloseButton()
        {
            // Switches between the two groups based on whether any full-size window is open. With
            // one open, the close group shows and the adventurer group hides; otherwise it is the
            // reverse. The handler itself only changes widget visibility.
            ChangeWidgetEnable("_AdventurerGroup", !WindowManager.HasOpenFullSizeWindow());
            ChangeWidgetEnable("_CloseGroup", WindowManager.HasOpenFullSizeWindow());
        }

        private void _OnToggleQuickMenu()
        {
            // The lookup runs only when nothing is cached yet. If "_SideMenu" is missing the
            // method returns; otherwise setting value to false collapses the side menu.
            if (_tabToggle == null)
                if (!TryFindFirstUIView("_SideMenu", out _tabToggle))
                {
                    return;
                }

            _tabToggle.value = false;
        }

        /// <summary>
        /// HUD 버튼 상태 새로고침
        /// </summary>
        public void RefreshHUD()
        {
            // Reuses both handlers: the top group is set again from the current full-size window
            // state, and the quick menu is collapsed.
            _OnClickedCloseButton();
            _OnToggleQuickMenu();
        }

        public void SetButtonBlock(bool blockAble)
        {
            // Uses the same lazy lookup as the side-menu toggle: if "_ButtonBlocker" is missing
            // the call does nothing, and the next call looks again. An active blocker means the
            // buttons are blocked.
            if(_buttonBlocker == null)
                if (!TryFindFirstUIView("_ButtonBlocker", out _buttonBlocker))
                {
                    return;
                }
            _buttonBlocker.gameObject.SetActive(blockAble);
        }

    }
}
