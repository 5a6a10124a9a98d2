/*
 * Shows the info board HUD for one character (_charModel), with focused and unfocused variants of
 * the condition icons, skill-point pips and HP gauge. Window events are filtered by the
 * character's object ID and refresh only the affected parts. The focus event instead toggles which
 * variant is visible. BindTopTransform attaches a HUDBinder to the focused HP gauge, and
 * BindWidgets later reads that binder to set its offset. The focused gauge's tween plays alongside
 * the base gauge's tween.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.Tools;


namespace Telreto.ProjectD.Framework.Controllers
{
    public class HumanBoardController : BoardController
    {
        #region &Reserved Variables

        /// <summary>
        /// 캐릭터 정보 보드에서 Focused Character의 HP Bar에 해당하는 UIProgressBar 객체
        /// </summary>
        private UIProgressBar _focusedHpGauge;

        /// <summary>
        /// _focusedHpGauge에 설정된 MRTweener 클래스
        /// </summary>
        private Telreto.UI.MRTweener _focusHpTweener;
        #endregion


        #region &Local Variables

        private UIGrid _cachedFocusedIconGrid;
        private UIGrid _cachedIconGrid;

        /// <summary>
        /// One current-point sprite per skill-point cell, filled in BindWidgets; the sprite at
        /// index i is shown when i &lt; CurSkillPoint.
        /// </summary>
        private List<UISprite> _skillPointSprites = new List<UISprite>();
        private List<UISprite> _focusedSkillPointSprites = new List<UISprite>();
        #endregion


        #region &Event Method
        
        /// <summary>
        /// This class's handlers are added before the base class registers its own.
        /// </summary>
        protected override void _RegisterEvents()
        {
            WindowEventManager.RegisterEvent<ActionSkillOnPlayingWindowEvent>(_OnActionSkillPlayingEvent);
            WindowEventManager.RegisterEvent<FocusCharacterChangedWindowEvent>(_OnFocusChanged);
            WindowEventManager.RegisterEvent<CharActionSkillEnableChangedWindowEvent>(_OnActionSkillEnableChanged);
            WindowEventManager.RegisterEvent<ActorConditionWindowEvent>(_OnCondition);
            base._RegisterEvents();
        }
        protected override void _UnregisterEvents()
        {
            WindowEventManager.UnregisterEvent<ActionSkillOnPlayingWindowEvent>(_OnActionSkillPlayingEvent);
            WindowEventManager.UnregisterEvent<FocusCharacterChangedWindowEvent>(_OnFocusChanged);
            WindowEventManager.UnregisterEvent<CharActionSkillEnableChangedWindowEvent>(_OnActionSkillEnableChanged);
            WindowEventManager.UnregisterEvent<ActorConditionWindowEvent>(_OnCondition);
            base._UnregisterEvents();
        }

        /// <summary>
        /// Rebuilds both condition grids from scratch for the bound character. Conditions with no
        /// icon name or that have expired are skipped, and each kept one gets a cell in both grids
        /// bound as "_ConditionModel".
        /// </summary>
        private void _OnCondition(ActorConditionWindowEvent ev) 
        {
            if(_charModel == null) {
                return;
            }
            if(ev.CharacterModel.ObjectID != _charModel.ObjectID) {
                return;
            }
            ClearGridCell("_FocusedConditionIcons");
            ClearGridCell("_ConditionIcons");
            IList<ConditionModel> conditionModels = ev.CharacterModel.ConditionModels;
            foreach(ConditionModel conditionModel in conditionModels) {
                if(string.IsNullOrEmpty(conditionModel.IconFileName) ) continue; // 아이콘 이름이 비어있다면 스킵
                if(conditionModel.IsExpired) continue; // 만료되었다면 스킵
                
                WindowController focusedIconCell = this.AddGridCell<WindowController>("_FocusedConditionIcons");
                focusedIconCell.BindDocument("_ConditionModel", conditionModel);

                WindowController iconCell = this.AddGridCell<WindowController>("_ConditionIcons");
                iconCell.BindDocument("_ConditionModel", conditionModel);
            }
            RefreshGrid("_FocusedConditionIcons");
            RefreshGrid("_ConditionIcons");
        }

        /// <summary>
        /// Skill points are redrawn when this character plays an action skill.
        /// </summary>
        private void _OnActionSkillPlayingEvent(ActionSkillOnPlayingWindowEvent ev) {
            if(_charModel == null) {
                return;
            }
            if(ev.ObjectID != _charModel.ObjectID) {
                return;
            }
            _RefreshSkillPointCells();
        }

        /// <summary>
        /// Not filtered by ID: every board handles this event and shows either its focused or
        /// unfocused widgets, depending on whether this character is the new focus.
        /// </summary>
        private void _OnFocusChanged(FocusCharacterChangedWindowEvent ev)
        {
            if(_charModel == null) {
                return;
            }
            bool focused = _charModel.IsObjectID(ev.FocusCharObjID);
            ChangeWidgetEnable("_Focused", focused);
            ChangeWidgetEnable("_NotFocused", !focused);
            // Both condition grids are laid out again after the widget switch.
            RefreshGrid("_FocusedConditionIcons");
            RefreshGrid("_ConditionIcons");
        }

        private void _OnActionSkillEnableChanged(CharActionSkillEnableChangedWindowEvent ev) {
            if(_charModel == null) {
                return;
            }
            if(ev.CharObjID != _charModel.ObjectID) {
                return;
            }
            
            _RefreshSkillPointCells();
        }


        #endregion


        /// <summary>
        /// Adds a HUDBinder that makes the focused HP gauge follow topTransform, then resets and
        /// updates the widget's anchors.
        /// </summary>
        public override void BindTopTransform(Transform topTransform)
        {
            base.BindTopTransform(topTransform);

            // 포커스 HP 게이지 바에 HUD 바인더를 추가
            UIWidget focusedHpGaugeWidget;

            if (TryFindFirstUIView<UIWidget>(
                "Tween",
                "FocusedHPGauge",
                out focusedHpGaugeWidget))
            {
                // BindWidgets later fetches this binder with GetComponent, so BindTopTransform has
                // to run first for the offset to be applied.
                HUDBinder hpBarHUDBinder =
                    focusedHpGaugeWidget.gameObject.AddComponent<HUDBinder>();

                hpBarHUDBinder.SetSrcTransform(topTransform);
                hpBarHUDBinder.SetTargetTransform(focusedHpGaugeWidget.transform);

                focusedHpGaugeWidget.ResetAnchors();
                focusedHpGaugeWidget.UpdateAnchors();
            }
        }

        

        /// <summary>
        /// Reads _charModel (HpBarOffset, InGameSlot, CurSkillPoint), so the character model must
        /// be bound before this is called.
        /// </summary>
        public override void BindWidgets()
        {
            ClearGridCell("_FocusedConditionIcons");
            ClearGridCell("_ConditionIcons");

            // 포커스 HP 게이지 바를 바인딩합니다.
            if (TryFindFirstUIView<UIProgressBar>(
                        "Tween",
                        "FocusedHPGauge",
                        out _focusedHpGauge))
            {
                // 캐릭터의 HP Bar Offset을
                // Focused HP Bar에 설정합니다.
                Vector3 hpBarOffset = _charModel.HpBarOffset;
                HUDBinder focusedHPGaugeBinder =
                    _focusedHpGauge.gameObject.GetComponent<HUDBinder>();

                // Copies the character's HP bar offset onto the binder that BindTopTransform
                // added.
                focusedHPGaugeBinder.Offset = hpBarOffset;
            }

            // Tints a cell's "_CellBack" with the team colour for the character's InGameSlot and
            // sets "_CurSkillPoint" to that slot's sprite name. It returns the "_CurSkillPoint"
            // sprite so _RefreshSkillPointCells can toggle it.
            System.Func<WindowController, UISprite> endowSpriteChange = (WindowController skillPointCell) => {
                // 셀 배경색 바꾸기
                UISprite cellBack;
                if(skillPointCell.TryFindFirstUIView<UISprite>("_CellBack", out cellBack)) {
                    cellBack.color = StaticSingleton<AppConfig>.Instance.InGameHUDTeamIndexColor(_charModel.InGameSlot);
                }
                
                // 현재 스킬 게이지 스프라이트바꾸기
                UISprite curSkillPointSprite;
                if(skillPointCell.TryFindFirstUIView<UISprite>("_CurSkillPoint", out curSkillPointSprite)) {
                    curSkillPointSprite.spriteName = StaticSingleton<AppConfig>.Instance.InGameSpSpriteName(_charModel.InGameSlot);
                }
                return curSkillPointSprite;
            };
            // 최대 스킬 포인트 개수만큼 셀 소환
            for(int i=0; i<StaticSingleton<AppConfig>.Instance.CharMaxSkillPoint; i++) {
                // Creates CharMaxSkillPoint cells in each grid; with a maximum of 3, three plain
                // and three focused pips are added.
                WindowController cell = this.AddGridCell<WindowController>("_SkillPoints");
                WindowController focusedCell = this.AddGridCell<WindowController>("_FocusedSkillPoints");
                
                UISprite curSkillSprite = endowSpriteChange(cell);
                UISprite focusedCurSkillSprite = endowSpriteChange(focusedCell);

                _skillPointSprites.Add(curSkillSprite);
                _focusedSkillPointSprites.Add(focusedCurSkillSprite);
            }
            // Pip visibility is set before the two grids are laid out.
            _RefreshSkillPointCells();
            RefreshGrid("_SkillPoints");
            RefreshGrid("_FocusedSkillPoints");
            
            base.BindWidgets();
        }

        /// <summary>
        /// With CurSkillPoint 2 and five sprites, indices 0 and 1 are enabled and 2–4 are disabled.
        /// Both lists use the same rule.
        /// </summary>
        private void _RefreshSkillPointCells() {
            for(int i=0; i<_skillPointSprites.Count; i++) {
                _skillPointSprites[i].enabled = i < _charModel.CurSkillPoint;
            }
            for(int i=0; i<_focusedSkillPointSprites.Count; i++) {
                _focusedSkillPointSprites[i].enabled = i < _charModel.CurSkillPoint;
            }
        }
        
        /// <summary>
        /// After the base tween, the focused gauge tweens from its current value to targetValue,
        /// restarting from the beginning. It is skipped when no tweener was found.
        /// </summary>
        protected override void _StartProgressTween(float targetValue)
        {
            base._StartProgressTween(targetValue);

            if (_focusHpTweener == null)
                return;

            _focusHpTweener.SetTweenProgressBar(
                _focusedHpGauge.value,
                targetValue
            );

            _focusHpTweener.ResetToBeginning();
            _focusHpTweener.PlayForward();
        }

        /// <summary>
        /// Reads the tweener from _focusedHpGauge, which BindWidgets sets.
        /// </summary>
        protected override void _BindProgressTweener()
        {
            base._BindProgressTweener();

            _focusHpTweener = _focusedHpGauge.GetComponent<Telreto.UI.MRTweener>();
            if (_focusHpTweener == null)
                return;

            _focusHpTweener.enabled = true;
        }
    }
}
