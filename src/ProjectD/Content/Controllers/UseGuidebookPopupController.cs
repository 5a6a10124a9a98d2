/*
 * Lets the player spend guidebook items on characters for experience: each use is simulated
 * locally, and the result is sent to the server once, when the window closes. BindGuideItemModel
 * accepts only a guide item, sets the remaining count and builds one cell per owned character.
 * Each cell gets a CachedCharExp that runs level-ups on the client. Clicks animate the experience
 * bar, while a held button refreshes it at once. Every use lowers the shared remaining count, and
 * when it reaches zero, every cell's button is disabled. CloseWindow collects per-character use
 * counts into a single "character.training" call.
 */
using System.Collections;
using System.Collections.Generic;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Content.Controllers
{
    public class UseGuidebookPopupController : WindowController
    {
        /// <summary>
        /// Client-side copy of one character's level and experience, advanced one book at a time.
        /// Prev values hold the state from just before the latest book, and Current values hold the
        /// state after it.
        /// </summary>
        protected class CachedCharExp
        {
            /// <summary>
            /// Counts books that actually added experience; a call refused by the max-level cap
            /// does not add to it.
            /// </summary>
            private int _usedCount = 0;
            private int _curHeroMaxLevel = 0;
            private ExpTable _expTable = null;

            public CachedCharExp(OutGameCharModel charModel)
            {
                // The level cap is read once, when the entry is created.
                _curHeroMaxLevel = ModelManager.Instance.UserModel.AdventurerModel.HeroMaxLevel;
                _expTable = TableManager.Instance.ExpTable;

                CharID = charModel.CharID;
                
                CurrentLv = charModel.CurLevel;
                CurrentExp = charModel.CurExpPoint;
                MaxExpPoint = _expTable.GetExpForNextLevel(CurrentLv);
                
                PrevLv = charModel.CurLevel;
                PrevExp = charModel.CurExpPoint;
            }

            public string CharID
            {
                get; private set;
            }
            
            // Current stats
            public int CurrentLv
            {
                get; private set;
            }
            public float CurrentExp
            {
                get; private set;
            }
            public float MaxExpPoint
            {
                get; private set;
            }

            // Prev stats
            public int PrevLv
            {
                get; private set;
            }
            public float PrevExp
            {
                get; private set;
            }

            public int UsedCount
            {
                get { return _usedCount; }
            }
            
            /// <summary>
            /// Called once per book. PrevLv and PrevExp are overwritten on every call, so
            /// LevelupCount and IsChanged describe only the most recent book.
            /// </summary>
            public void GainExp(float gainExp)
            {
                // 최대레벨, 최대exp에 도달했으면 exp 더이상 못 올림
                if (CurrentLv == _curHeroMaxLevel && CurrentExp == _expTable.GetExpForNextLevel(CurrentLv))
                    return;
                
                // 도서 소모 -> 갯수 추가
                _usedCount++;

                // 소모전 스탯 갱신
                PrevLv = CurrentLv;
                PrevExp = CurrentExp;

                // 증가 경험치 연산 실행
                float curExpResult = this.CurrentExp + gainExp;
                
                // 경험치 소모, 레벨업.
                _consumeExp(curExpResult);
            }

            /// <summary>
            /// Spends experience recursively: each pass takes away the current level's threshold
            /// and raises the level by one. With a threshold of 100 at level 3 and exp 250, the
            /// first pass gives level 4, then it recurses with 150 against level 4's threshold, and
            /// so on until the remainder fits.
            /// </summary>
            void _consumeExp(float exp)
            {
                // maxExp == curExp + remainingExp
                float maxExp = _expTable.GetExpForNextLevel(CurrentLv, _curHeroMaxLevel);

                // exp 가 maxExp 보다 같거나 큰 상황 -> 레벨업
                if (maxExp <= exp)
                {
                    // A level-up sound is raised once per level gained, so one book that crosses
                    // three levels plays it three times.
                    if (CurrentLv < _curHeroMaxLevel)
                    {
                        // 레벨업 -> 레벨업사운드 플레이
                        ObjectEventManager.RaiseEvent(new SoundPlayObjectEvent(
                            StaticSingleton<AppConfig>.Instance.CharacterLevelUpSound, 0.0f));
                        
                        // 레벨 ++
                        this.CurrentLv++;
                        // max exp 소모 -> exp = 0
                        this.CurrentExp = 0;
                    }
                    else
                    {
                        // 최대 레벨은 넘을 수 없다.
                        // 남은 exp보고 알아서 보정
                        this.CurrentLv = _curHeroMaxLevel;
                        // At the cap, experience is pinned to exactly the threshold. GainExp's
                        // early return and _RefreshUseGuideButton both test for this equality.
                        this.CurrentExp = _expTable.GetExpForNextLevel(CurrentLv);

                        return;
                    }
                    
                    // 소모 후 남은 경험치로 계산
                    _consumeExp(exp - maxExp);
                }
                // exp가 아직 남은 경우 -> 저장
                else
                {
                    this.CurrentExp = exp;
                    // MaxExpPoint changes only when leftover experience is stored, so it stays at
                    // the threshold of the level the character ends on.
                    this.MaxExpPoint = maxExp;
                }
            }
            
            // UI Updater
            public bool IsChanged
            {
                get { return this.CurrentExp != this.PrevExp || this.CurrentLv != this.PrevLv; }
            }
            public int LevelupCount
            {
                get
                {
                    int result = this.CurrentLv - this.PrevLv;
                    
                    // 음수 나오면 레벨업한게 없는거다.
                    return result >= 0 ? result : 0;
                }
            }
            public float CurrentExpRate
            {
                get
                {
                    // For example, 40 of 100 gives 0.4; a negative MaxExpPoint shows an empty bar.
                    return this.MaxExpPoint < 0.0f ? 0.0f : this.CurrentExp / this.MaxExpPoint;
                }
            }
        }

        protected override Framework.Types.WindowType WindowType
        {
            get { return Framework.Types.WindowType.NORMAL; }
        }

        /// <summary>
        /// Set only by BindGuideItemModel; _CachingCharacterExp reads its Exp and CloseWindow reads
        /// its ItemID.
        /// </summary>
        private EtcItemModel _guideItemModel = null;
        /// <summary>
        /// Books left to spend in this window. It starts at the item's count and drops by one on
        /// each use.
        /// </summary>
        private int _remainGuide = 0;
        /// <summary>
        /// Both dictionaries are keyed by CharID. A use is applied only when a character has an
        /// entry in each.
        /// </summary>
        Dictionary<string, CachedCharExp> _cachedCharExp = new Dictionary<string, CachedCharExp>();
        Dictionary<string, WindowController> _charCellDict = new Dictionary<string, WindowController>();

        protected override void _OnStartSucceeded()
        {
            BindButtonClickEvent("_Close", CloseWindow);
            
            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// Spends one book on a character if any remain, then refreshes its bar and button. The
        /// button state comes from the cached values, so a character that reaches the cap has its
        /// button disabled.
        /// </summary>
        void _CachingCharacterExp(OutGameCharModel charModel, bool instantRefresh = true)
        {
            if (charModel == null)
                return;
            
            if (_cachedCharExp.ContainsKey(charModel.CharID) == false)
                return;
            if (_charCellDict.ContainsKey(charModel.CharID) == false)
                return;
            
            CachedCharExp cached = _cachedCharExp[charModel.CharID];
            WindowController cell = _charCellDict[charModel.CharID];
            
            // 가이드 사용가능 여부 확인 후 caching
            if (_remainGuide > 0)
            {
                cached.GainExp(_guideItemModel.Exp);
                _remainGuide--;

                _RefreshCharacterExpBar(charModel, instantRefresh);
                _RefreshUseGuideButton(cell, cached.CurrentLv, cached.CurrentExp);
            }

            // 남은게 없으면 버튼 비활성화. (누르고 떼면 버튼 위치가 달라져 못 누르는 상황을 방지)
            if (_remainGuide <= 0)
            {
                // This runs on every call once the count is zero, not only on the call that used
                // the last book.
                foreach (var eachCell in _charCellDict.Values)
                {
                    eachCell.ChangeButtonEnable("_UseGuide", false);
                }
            }

            _RefreshUIView();
        }

        /// <summary>
        /// A single click animates the bar, passing false for instantRefresh.
        /// </summary>
        void _OnClickedUseGuideButton(OutGameCharModel charModel)
        {
            _CachingCharacterExp(charModel, false);
        }
        
        /// <summary>
        /// A held button can fire over and over, so it sets the bar at once instead of starting a
        /// new animation each time.
        /// </summary>
        void _OnPressingUseGuideButton(OutGameCharModel charModel)
        {
            _CachingCharacterExp(charModel);
        }

        /// <summary>
        /// Reports the books used on each character to the server in one call, and only when at
        /// least one character changed. The window closes whether or not the call succeeds; a
        /// failed call opens an alert.
        /// </summary>
        public override void CloseWindow()
        {
            // 변경된 캐릭터가 있는 경우에만 Confirm 씌운다.
            bool isChanged = false;
            Dictionary<string, object> param = new Dictionary<string, object>();
            
            // Payload shape: each changed CharID maps to a dictionary with a single "count" key
            // holding that character's UsedCount.
            Dictionary<string, Dictionary<string, int>> characters = new Dictionary<string, Dictionary<string, int>>();
            foreach (var eachCached in _cachedCharExp.Values)
            {
                if (eachCached.IsChanged)
                {
                    var charCounter = new Dictionary<string, int>();
                    charCounter.Add("count", eachCached.UsedCount);
                    
                    characters.Add(eachCached.CharID, charCounter);
                    
                    isChanged = true;
                }
            }

            // No request is sent when no cached entry reports IsChanged.
            if (isChanged)
            {
                param.Add("item_id", _guideItemModel.ItemID);
                param.Add("characters", characters);

                ApiManager.Instance.CallApi(
                    "character.training",
                    param,
                    data =>
                    {
                        // Do nothing
                    },
                    (code, msg, param1) =>
                    {
                        // The books were not used: the alert tells the player so.
                        if (WindowManager.TryOpenWindow("UI/Popups/AlertPopup", out AlertPopupController alertPopup))
                            alertPopup.SetAlertWithOkButton(StringHelper.GetText("AlertPopup.NetworkError.Title"), StringHelper.GetText("AlertPopup.NetworkError"));
                    }
                );
            }
            
            // The base close runs at once and does not wait for the request to finish.
            base.CloseWindow();
        }

        /// <summary>
        /// Entry point. Items that are not an EtcItemModel of type GUIDE are ignored, and no cells
        /// are built for them.
        /// </summary>
        public void BindGuideItemModel(ItemModel guideItem)
        {
            if (guideItem.IsSameOrSubItemModel(typeof(EtcItemModel)) == false)
                return;

            if (guideItem.ItemType != ItemType.GUIDE)
                return;

            _guideItemModel = guideItem as EtcItemModel;
            _remainGuide = guideItem.Count;
            
            _RefreshUIView();
            _BindCharacters();
        }

        /// <summary>
        /// Cached experience entries are rebuilt fresh on every bind, while cells are reused by
        /// CharID, so binding again adds no duplicate rows.
        /// </summary>
        void _BindCharacters()
        {
            UserModel userModel = ModelManager.Instance.UserModel;
            
            List<OutGameCharModel> outGameCharModels = userModel.OutGameCharModels;

            _cachedCharExp.Clear();
            
            foreach (var eachCharModel in outGameCharModels)
            {
                // The cached entry must exist before the cell is bound, because
                // _BindCharacterToCell refreshes the bar and that refresh returns early without
                // it.
                _cachedCharExp.Add(eachCharModel.CharID, new CachedCharExp(eachCharModel));

                WindowController cellController;
                if (_charCellDict.ContainsKey(eachCharModel.CharID) == false)
                {
                    cellController = AddGridCell<WindowController>("_Characters");
                    _charCellDict.Add(eachCharModel.CharID, cellController);
                }
                else
                {
                    cellController = _charCellDict[eachCharModel.CharID];
                }
                
                _BindCharacterToCell(cellController, eachCharModel);
                // The initial button state comes from the stored model, since nothing has been
                // used yet.
                _RefreshUseGuideButton(cellController, eachCharModel.CurLevel, eachCharModel.CurExpPoint);
            }
            
            RefreshGrid("_Characters");
        }

        void _BindCharacterToCell(WindowController cell, OutGameCharModel charModel)
        {
            cell.BindDocument("_CharModel", charModel);
            _RefreshCharacterExpBar(charModel);
            
            cell.BindButtonClickEvent("_UseGuide", this, "_OnClickedUseGuideButton", charModel);
            // Passes the character model as the argument, so both handlers know which character
            // the button belongs to.
            cell.BindButtonPressingEvent("_UseGuide", this, "_OnPressingUseGuideButton", 1.0f, 0.1f, charModel);
        }

        void _RefreshUIView()
        {
            UILabel remainGuideLabel;
            if (TryFindFirstUIView("_RemainGuide", out remainGuideLabel))
            {
                remainGuideLabel.text = StringHelper.GetText("UseGuidebookPopup.RemainFormat", _remainGuide);
            }
        }

        /// <summary>
        /// Above the cap the button is disabled, and below it the button is enabled. At the cap it
        /// is disabled only when exp equals the level threshold; with a threshold of 100 at the max
        /// level, 99 leaves it enabled and 100 disables it.
        /// </summary>
        void _RefreshUseGuideButton(WindowController cellCtrl, int charLv, float charExp)
        {
            int heroMaxLevel = ModelManager.Instance.UserModel.AdventurerModel.HeroMaxLevel;
            ExpTable expTable = TableManager.Instance.ExpTable;

            if (charLv > heroMaxLevel)
            {
                cellCtrl.ChangeButtonEnable("_UseGuide", false);
            }
            else if (charLv == heroMaxLevel)
            {
                float maxExp = expTable.GetExpForNextLevel(charLv);
                
                if (maxExp == charExp)
                {
                    cellCtrl.ChangeButtonEnable("_UseGuide", false);
                }
                else
                {
                    cellCtrl.ChangeButtonEnable("_UseGuide", true);
                }
            }
            else
            {
                cellCtrl.ChangeButtonEnable("_UseGuide", true);
            }
        }

        void _RefreshCharacterExpBar(OutGameCharModel charModel, bool instantRefresh = true)
        {
            if (_charCellDict.ContainsKey(charModel.CharID) == false)
                return;
            if (_cachedCharExp.ContainsKey(charModel.CharID) == false)
                return;
            
            WindowController cell = _charCellDict[charModel.CharID];
            CachedCharExp charExp = _cachedCharExp[charModel.CharID];
            
            // Stops any bar animation still running, so an older coroutine cannot overwrite the
            // values set below.
            cell.StopAllCoroutines();
            if (instantRefresh)
            {
                // lv
                UILabel level;
                if (cell.TryFindFirstUIView("_CharModel", "LevelString", out level))
                {
                    level.text = StringHelper.GetText("Format.LevelString", charExp.CurrentLv);
                }
                
                // exp
                UIProgressBar progressBar;
                if (cell.TryFindFirstUIView("_Exp", out progressBar))
                {
                    progressBar.value = charExp.CurrentExpRate;
                }
            }
            else
            {
                // exp gauge update animation
                cell.StartCoroutine(_AsyncExpUpdate(cell, charExp));
            }
        }

        /// <summary>
        /// Replays the latest book's level-ups: for each level gained, the bar fills over 0.1
        /// seconds, the label steps up one level and the bar resets. It then tweens to the final
        /// ratio. From level 3 to 5, the labels show 4, then 5, then 5 again at the end.
        /// </summary>
        IEnumerator _AsyncExpUpdate(WindowController cell, CachedCharExp cached)
        {
            // UI의 원본을 훼손하지 않고 그대로 사용하는 함수입니다.
            UILabel label;
            if (cell.TryFindFirstUIView("_CharModel", "LevelString", out label) == false)
                yield break;
            UIProgressBar progressBar;
            if (cell.TryFindFirstUIView("_Exp", out progressBar) == false)
                yield break;

            // progress tween
            int tweenCount = cached.LevelupCount;
            float tweenDelay = 0.1f;
            float delayForNextStep = 0.05f;
            
            for (int i = 0; i < tweenCount; ++i)
            {
                progressBar.TweenTo(1.0f, tweenDelay, MREasingType.Linear);
                yield return TimeManager.Instance.WaitForTimeSpan(tweenDelay);

                label.text = StringHelper.GetText("Format.LevelString", cached.PrevLv + i + 1);
                progressBar.value = 0.0f;
                
                yield return TimeManager.Instance.WaitForTimeSpan(delayForNextStep);
            }

            // Finish with current info
            label.text = StringHelper.GetText("Format.LevelString", cached.CurrentLv);
            progressBar.TweenTo(cached.CurrentExpRate, tweenDelay, MREasingType.Linear);
        }
    }
}
