/*
 * Keeps one timer cell in the "_TurnTimers" grid for each character that has action skills. Each
 * cell is tracked by ObjectID in three dictionaries, filled together in _OnActorAdded and emptied
 * in _OnCharacterDied. Window events, registered only while enabled, drive adding, death,
 * charging, skill use, reset, focus and the hide tween. Every frame Update advances uncharged
 * action points and sorts those gauges so fuller ones draw on top, inside separate enemy and human
 * sortingOrder bands. Charged characters are listed in charge order, and _SyncChargedMover stacks
 * their movers from sortingOrder 16 upward, 20 units apart on X.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Telreto.UI;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Configs;

namespace Telreto.ProjectD.Content.Controllers
{
    /// <summary>
    /// 인게임 상단의 턴바를 구성하는 컨트롤러입니다.
    /// </summary>
    public class InGameTurnBarController : WindowController
    {
        /// <summary>
        /// 추출한 타이머의 최대 좌표 X 값 입니다.
        /// </summary>
        private float _moverMaxPosX = 0f;

        /// <summary>
        /// 추가된 타이머의 인덱스 입니다.
        /// </summary>
        private int _charAddIDX = 0;

        /// <summary>
        /// 적(보스)의 기본 정렬 순위 입니다.
        /// </summary>
        private int _enemyDefaultSortingOrder = 1;

        /// <summary>
        /// 우리 편의 기본 정렬 순위 입니다.
        /// </summary>
        private int _humanDefaultSortingOrder = 10;

        /// <summary>
        /// 첫번째 차지인지 체크합니다.
        /// </summary>
        private bool _isFistCharged = true;

        /// <summary>
        /// 자동 조작 튜토리얼인지 체크합니다.
        /// </summary>
        private bool _checkAutoChargeTuto = false;

        /// <summary>
        /// 켜진 인디케이터들의 캐릭터 객체 ID 값이 저장된 딕셔너리 입니다.
        /// </summary>
        private readonly Dictionary<string, Pair<UIPanel, Transform>> _charObjIDGaugePairDict = new Dictionary<string, Pair<UIPanel, Transform>>();

        /// <summary>
        /// 캐시된 행동 턴바 뷰들의 캐릭터 객체 ID 값이 저장된 딕셔너리 입니다.
        /// </summary>
        private readonly Dictionary<string, WindowController> _charObjIDCellDict = new Dictionary<string, WindowController>();

        /// <summary>
        /// 캐시된 행동 턴바 모델들의 캐릭터 객체 ID 값이 저장된 딕셔너리 입니다.
        /// </summary>
        private readonly Dictionary<string, CharacterModel> _charObjIDModelDict = new Dictionary<string, CharacterModel>();

        /// <summary>
        /// 차지된 캐릭터 객체 ID 값이 저장된 리스트 입니다.
        /// </summary>
        private readonly List<string> _chargedCharObjIDs = new List<string>();

        /// <summary>
        /// Marks this controller as in-game HUD, the same type as the tutorial popups.
        /// </summary>
        protected override WindowType WindowType
        {
            get { return WindowType.INGAME_HUD; }
        }

        /// <summary>
        /// Registration follows enable state, so a disabled turn bar receives none of these events;
        /// the register and unregister lists must name the same seven handlers.
        /// </summary>
        protected override void _OnEnable()
        {
            this._RegisterEvents();
        }

        protected override void _OnDisable()
        {
            this._UnregisterEvents();
        }

        /// <summary>
        /// 윈도우의 OnStart() 인벤트 함수가 성공적으로 행해졌을 때 호출됩니다.
        /// </summary>
        protected override void _OnStartSucceeded()
        {
        }

        void Update()
        {
            // Nothing is updated until at least one character has been added.
            if (this._charObjIDModelDict.Count == 0) return;

            // Working on a copy lets the list be sorted freely, and it is unaffected if entries
            // leave the dictionary during the loop.
            var models = new List<CharacterModel>(this._charObjIDModelDict.Values);
            foreach (var model in models)
            {
                // Charged characters stop gaining action points until a skill use or reset takes
                // them out of the charged state.
                if (model.IsActionPointCharged)
                {
                    continue;
                }
                model.UpdateActionPoint(Time.deltaTime);
            }

            // Ascending sort, so the order counters below give the fullest gauge the highest
            // sortingOrder. For example, humans at 3, 7 and 5 become 3, 5, 7 and get orders 10, 11
            // and 12, so the one at 7 draws on top.
            models.Sort((a, b) => a.CurActionPoint.CompareTo(b.CurActionPoint));
            int humanTeamSortIdx = 0, enemySortIdx = 0;
            foreach (var model in models)
            {
                // Checked again because the first loop may just have charged this model; charged
                // gauges get their order from _SyncChargedMover instead.
                if (model.IsActionPointCharged)
                {
                    continue;
                }

                // The indexer is safe here because every ObjectID in the model dictionary was
                // added to the gauge dictionary at the same time.
                var gauge = this._charObjIDGaugePairDict[model.ObjectID].First;
                if (model.TeamModel.IsHumanTeam)
                {
                    gauge.sortingOrder = this._humanDefaultSortingOrder + humanTeamSortIdx++;
                }
                else
                {
                    // Enemies count up from 1, so with up to nine uncharged enemies (orders 1 to
                    // 9) they stay below the human band starting at 10.
                    gauge.sortingOrder = _enemyDefaultSortingOrder + enemySortIdx++;
                }
            }
            // Runs every frame so newly charged models are placed in the charged stack right away.
            this._SyncChargedMover();
        }

        private void _RegisterEvents()
        {
            WindowEventManager.RegisterEvent<ActorAddedWindowEvent>(this._OnActorAdded);
            WindowEventManager.RegisterEvent<CharacterDiedWindowEvent>(this._OnCharacterDied);
            WindowEventManager.RegisterEvent<TeamDefeatedWindowEvent>(this._OnTeamDefeated);
            WindowEventManager.RegisterEvent<CharacterActionPointChargedWindowEvent>(this._OnActionPointCharged);
            WindowEventManager.RegisterEvent<ActionSkillOnPlayingWindowEvent>(this._OnSkillPlaying);
            WindowEventManager.RegisterEvent<ActionSkillResetWindowEvent>(this._OnActionPointReset);
            WindowEventManager.RegisterEvent<FocusCharacterChangedWindowEvent>(this._OnCharacterFocused);
        }

        private void _UnregisterEvents()
        {
            WindowEventManager.UnregisterEvent<ActorAddedWindowEvent>(this._OnActorAdded);
            WindowEventManager.UnregisterEvent<CharacterDiedWindowEvent>(this._OnCharacterDied);
            WindowEventManager.UnregisterEvent<TeamDefeatedWindowEvent>(this._OnTeamDefeated);
            WindowEventManager.UnregisterEvent<CharacterActionPointChargedWindowEvent>(this._OnActionPointCharged);
            WindowEventManager.UnregisterEvent<ActionSkillOnPlayingWindowEvent>(this._OnSkillPlaying);
            WindowEventManager.UnregisterEvent<ActionSkillResetWindowEvent>(this._OnActionPointReset);
            WindowEventManager.UnregisterEvent<FocusCharacterChangedWindowEvent>(this._OnCharacterFocused);
        }

        /// <summary>
        /// 캐릭터가 전장에 투입됐을 때, 발생하는 이벤트의 핸들러입니다.
        /// </summary>
        private void _OnActorAdded(ActorAddedWindowEvent actorEvent)
        {
            // Actors that are not characters get no timer.
            var charModel = actorEvent.ActorModel as CharacterModel;
            if (charModel == null)
            {
                return;
            }

            // Characters with no action skills get no timer.
            if (charModel.ActionSkillModels.Count == 0)
            {
                return;
            }

            // The new grid cell is bound to the character model under "_CharModel"; a null result
            // means no cell was created.
            var cellCtrl = this.AddGridCell<WindowController>("_TurnTimers", "_CharModel", (Document)charModel);
            if (cellCtrl == null)
            {
                return;
            }

            // Team styling is applied before the grid is refreshed.
            this._RefreshTeamActionPointIcon(charModel, cellCtrl);
            this.RefreshGrid("_TurnTimers");

            UIProgressBar progBar = null;
            if (!cellCtrl.TryFindFirstUIView<UIProgressBar>("_CharModel", "TurnProgress", out progBar))
            {
                return;
            }

            // The true argument includes inactive children; the first panel found becomes the
            // gauge whose sortingOrder Update and _SyncChargedMover change.
            var moverPanels = progBar.GetComponentsInChildren<UIPanel>(true);
            if (moverPanels.Length == 0)
            {
                return;
            }

            // This transform is the one _SyncChargedMover shifts along X.
            var progBarTransform = progBar.transform.FindChild("GROUP:_ProgressMover");
            if (progBarTransform == null)
            {
                return;
            }

            // Pre-decrement gives the first added character depth -1, the second -2, and so on, so
            // later arrivals get lower depths.
            moverPanels[0].depth = --this._charAddIDX;
            var gaugePair = new Pair<UIPanel, Transform>(moverPanels[0], progBarTransform);
            // Dictionary.Add throws on a repeated key, so adding the same ObjectID twice fails
            // here, before the cell and model dictionaries are updated.
            this._charObjIDGaugePairDict.Add(charModel.ObjectID, gaugePair);
            this._charObjIDCellDict.Add(charModel.ObjectID, cellCtrl);
            this._charObjIDModelDict.Add(charModel.ObjectID, charModel);

            // A character that is already charged on arrival joins the charged list at once and is
            // placed by the next _SyncChargedMover call.
            if (charModel.IsActionPointCharged)
            {
                this._chargedCharObjIDs.Add(charModel.ObjectID);
            }
        }

        /// <summary>
        /// 팀에 따른 DefaulActionPoint 타이머 색의 유무를 새로고침 합니다.
        /// </summary>
        /// <param name="charModel">캐릭터 모델.</param>
        /// <param name="cellCtrl">셀 윈도우 컨트롤러.</param>
        private void _RefreshTeamActionPointIcon(CharacterModel charModel, WindowController cellCtrl)
        {
            // Only human-team cells are tinted with the team-index color; enemy cells only hide
            // the ally widget.
            if (charModel.TeamModel.IsHumanTeam)
            {
                cellCtrl.HideWidget("_EnemyTeam");
                Color indexColor = StaticSingleton<AppConfig>.Instance.InGameHUDTeamIndexColor(charModel.TeamIndex);

                UISprite sprite;
                if (cellCtrl.TryFindFirstUIView("_Arrow", out sprite))
                {
                    sprite.color = indexColor;
                    // The tweener fades from the team color back to white; _OnActionPointCharged
                    // replays it.
                    MRTweener tweener = sprite.FindTweener();
                    if (tweener != null)
                    {
                        tweener.SetTweenColor(indexColor, Color.white);    // 완료하면 원래의 색상으로
                    }
                }

                if (cellCtrl.TryFindFirstUIView("_ClassIconBlinker", out sprite))
                {
                    // The blinker's sprite is set now so _OnActionPointCharged only has to play
                    // its tweener.
                    sprite.spriteName = charModel.InGameTwinkleClassInconName;
                }

                UILabel name;
                if (cellCtrl.TryFindFirstUIView("_CharModel", "Name", out name))
                {
                    name.color = indexColor;
                    MRTweener tweener = name.FindTweener();
                    if (tweener != null)
                    {
                        tweener.SetTweenColor(indexColor, Color.white);    // 완료하면 원래의 색상으로
                    }
                }
            }
            else
            {
                cellCtrl.HideWidget("_AllyTeam");
            }
        }

        /// <summary>
        /// 캐릭터가 죽었을 때, 발생하는 이벤트의 핸들러입니다.
        /// </summary>
        private void _OnCharacterDied(CharacterDiedWindowEvent ev)
        {
            // Each collection is checked separately, so a death event for an untracked ID changes
            // nothing but still resyncs the charged movers.
            var charObjID = ev.CharacterModel.ObjectID;
            if (this._charObjIDCellDict.ContainsKey(charObjID))
            {
                this.TryRemoveGridCell("_TurnTimers", this._charObjIDCellDict[charObjID]);
                this._charObjIDCellDict.Remove(charObjID);
            }

            if (this._chargedCharObjIDs.Contains(charObjID))
            {
                this._chargedCharObjIDs.Remove(charObjID);
            }

            if (this._charObjIDGaugePairDict.ContainsKey(charObjID))
            {
                this._charObjIDGaugePairDict.Remove(charObjID);
            }

            if (this._charObjIDModelDict.ContainsKey(charObjID))
            {
                this._charObjIDModelDict.Remove(charObjID);
            }
            // Resyncing closes the gap in the charged stack: with three charged and the middle one
            // dead, the remaining two get new orders and X positions from the new count of two.
            this._SyncChargedMover();
        }

        /// <summary>
        /// 팀이 제압당했을 때, 발생하는 이벤트의 핸들러입니다.
        /// </summary>
        /// <param name="teamDefeatedEvent">팀 패배 윈도우 이벤트</param>
        private void _OnTeamDefeated(TeamDefeatedWindowEvent teamDefeatedEvent)
        {
            // The bar hides when the human team is defeated, or when the defeated team reports its
            // allies all defeated.
            if (teamDefeatedEvent.TeamModel.IsHumanTeam)
            {
                this._PlayHideTween();
            }
            else if (teamDefeatedEvent.TeamModel.IsAllyTeamAllDefeated())
            {
                this._PlayHideTween();
            }
        }

        /// <summary>
        /// 숨기기 트윈 애니메이션 실행 메서드 입니다.
        /// </summary>
        private void _PlayHideTween()
        {
            // GetComponents reads only tweeners on this GameObject itself, not on its children.
            var tweeners = this.gameObject.GetComponents<MRTweener>();
            foreach (var child in tweeners)
            {
                // Enabling before reset and play makes disabled tweeners replay from the start.
                child.enabled = true;
                child.ResetToBeginning();
                child.PlayForward();
            }
        }

        /// <summary>
        /// 액션 포인트가 충전됐을 때, 발생하는 이벤트의 핸들러입니다.
        /// </summary>
        private void _OnActionPointCharged(CharacterActionPointChargedWindowEvent ev)
        {
            // Charge events for untracked characters are ignored.
            if (!this._charObjIDGaugePairDict.ContainsKey(ev.CharacterModel.ObjectID))
            {
                return;
            }

            // Repeated charge events are ignored, so each ID appears at most once in the charged
            // list.
            if (this._chargedCharObjIDs.Contains(ev.CharacterModel.ObjectID))
            {
                return;
            }

            // The tutorial event can fire only after the first skill use has set
            // _checkAutoChargeTuto.
            if (ev.CharacterModel.TeamModel.IsHumanTeam && this._checkAutoChargeTuto)
            {
                ObjectEventManager.RaiseEvent(new InGameTutorialObjectEvent(Types.InGameTutorialType.AUTO_SWITCHING_TUTORIAL));
            }
            ev.CharacterModel.TrySyncAttrUIViews("TurnProgress");
            // Appending puts the newest charged character last, at index count-1, which
            // _SyncChargedMover places at the base X with the lowest charged order.
            this._chargedCharObjIDs.Add(ev.CharacterModel.ObjectID);
            this._SyncChargedMover();

            var model = ev.CharacterModel;
            WindowController cellCtrl;
            // Only human cells replay the arrow, name and class-icon tweeners set up in
            // _RefreshTeamActionPointIcon.
            if (model.TeamModel.IsHumanTeam && this._charObjIDCellDict.TryGetValue(model.ObjectID, out cellCtrl))
            {
                UIView view;
                if (cellCtrl.TryFindFirstUIView("_Arrow", out view))
                {
                    MRTweener tweener = view.FindTweener();
                    if (tweener != null)
                    {
                        tweener.ResetToBeginning();
                        tweener.PlayForward();
                    }
                }
                if (cellCtrl.TryFindFirstUIView("_CharModel", "Name", out view))
                {
                    MRTweener tweener = view.FindTweener();
                    if (tweener != null)
                    {
                        tweener.ResetToBeginning();
                        tweener.PlayForward();
                    }
                }
                if (cellCtrl.TryFindFirstUIView("_ClassIconBlinker", out view))
                {
                    MRTweener tweener = view.FindTweener();
                    if (tweener != null)
                    {
                        tweener.ResetToBeginning();
                        tweener.PlayForward();
                    }
                }
            }
        }

        /// <summary>
        /// 스킬이 사용됐을 때, 발생하는 이벤트의 핸들러입니다.
        /// </summary>
        private void _OnSkillPlaying(ActionSkillOnPlayingWindowEvent ev)
        {
            // Skill events for characters that are not charged are ignored.
            if(!this._chargedCharObjIDs.Contains(ev.ObjectID))
            {
                return;
            }
            this._chargedCharObjIDs.Remove(ev.ObjectID);
            this._SyncChargedMover();

            // NOTE: 필승 크리티컬 자동 사용 튜토리얼 이후 오토 모드 발동시킨경우가 있기때문에 여기서 체크 해야한다.
            this._checkAutoChargeTuto = true;
        }

        /// <summary>
        /// 액션포인트가 리셋됐을 때, 발생하는 이벤트의 핸들러입니다.
        /// </summary>
        private void _OnActionPointReset(ActionSkillResetWindowEvent ev)
        {
            // Reset events for untracked characters are ignored; untracked or already-uncharged
            // targets still trigger the resync.
            if (!this._charObjIDGaugePairDict.ContainsKey(ev.TargetObjID))
            {
                return;
            }

            if(this._chargedCharObjIDs.Contains(ev.TargetObjID))
            {
                this._chargedCharObjIDs.Remove(ev.TargetObjID);
            }
            this._SyncChargedMover();
        }

        /// <summary>
        /// 캐릭터가 포커싱됐을 때, 발생하는 이벤트의 핸들러입니다.
        /// </summary>
        private void _OnCharacterFocused(FocusCharacterChangedWindowEvent ev)
        {
            // Focus changes to untracked characters leave every highlight as it is.
            if (!this._charObjIDGaugePairDict.ContainsKey(ev.FocusCharObjID))
            {
                return;
            }

            var charModels = this._charObjIDModelDict.Values;
            foreach (var model in charModels)
            {
                if (!model.TeamModel.IsHumanTeam)
                {
                    continue;
                }
                WindowController cellCtrl;
                if (!this._charObjIDCellDict.TryGetValue(model.ObjectID, out cellCtrl))
                {
                    continue;
                }

                // The focused human cell gets its focus tweeners enabled and played; every other
                // human cell gets them disabled; enemy cells are never touched.
                var enable = model.IsObjectID(ev.FocusCharObjID);
                this._UIViewTweenerEnabler(cellCtrl, "_Focused", enable);
                this._UIViewTweenerEnabler(cellCtrl, "_FocusedIcon", enable);
            }
        }

        /// <summary>
        /// Finds the view's tweener, sets whether it is enabled, and resets it. It plays the
        /// tweener only when enabling, so disabled focus effects rest at their first frame. It does
        /// nothing when the view or tweener is missing.
        /// </summary>
        private void _UIViewTweenerEnabler(WindowController winCtrl, string viewName, bool enable)
        {
            UIView view;
            MRTweener tweener = null;

            if (winCtrl.TryFindFirstUIView(viewName, out view))
            {
                tweener = view.FindTweener();
            }

            if (tweener == null)
            {
                return;
            }

            tweener.enabled = enable;
            tweener.ResetToBeginning();
            if (enable)
            {
                tweener.PlayForward();
            }
        }

        /// <summary>
        /// 충전 인디케이터의 위치를 동기화합니다.
        /// </summary>
        private void _SyncChargedMover()
        {
            int cachedChargedCharObjIDsCount = this._chargedCharObjIDs.Count;
            for (int i = 0; i < cachedChargedCharObjIDsCount; i++)
            {
                var charObjID = this._chargedCharObjIDs[i];
                if (!this._charObjIDGaugePairDict.ContainsKey(charObjID))
                {
                    continue;
                }

                var gaugePair = this._charObjIDGaugePairDict[charObjID];
                // Earlier-charged entries get higher orders: with three charged, i=0 gets 18, i=1
                // gets 17 and i=2 gets 16, all above the human band starting at 10.
                int gaugeSortingOrder = 15 + cachedChargedCharObjIDsCount - i;

                // Order and X both come from (count-1-i), since X = (order-16)*20, so when the
                // order is unchanged the position is already correct and is skipped.
                if (gaugePair.First.sortingOrder != gaugeSortingOrder)
                {
                    // The base X is captured once, from the first mover ever repositioned, and
                    // never recaptured; every later offset is measured from it.
                    if (this._isFistCharged)
                    {
                        this._isFistCharged = false;
                        this._moverMaxPosX = gaugePair.Second.localPosition.x;
                    }

                    // Offset grows toward the earliest charged: with three charged, i=0 moves +40,
                    // i=1 +20 and i=2 stays at the base.
                    int x = ((this._chargedCharObjIDs.Count - 1) - i) * 20;
                    var newLocalPos = gaugePair.Second.localPosition;
                    newLocalPos.x = this._moverMaxPosX + x;
                    gaugePair.Second.localPosition = newLocalPos;
                    gaugePair.First.sortingOrder = gaugeSortingOrder;
                }
            }
        }
    }
}
