/*
 * Shows the upgrade popup for one gear slot of one character. The popup lists the stats that
 * change, the current and next gear thumbnails, ingredient counts against requirements, a
 * requirement line and the price. BindGearSlotModel stores the character ID, slot number and slot
 * model, then fills each section from that slot model. The upgrade button checks the slot state
 * and the player's money in a fixed order and only then calls the character.gear_upgrade API. On
 * success that call opens the result popup with the battle point recorded before the request,
 * while blocked states flash a fading overlay message instead.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.UI;

using System.Collections.Generic;

namespace Telreto.ProjectD.Content.Controllers
{
    /// <summary>
    /// 창 이름 : '캐릭터 장비 강화 창'
    /// </summary>
    public class GearUpgradePopupConrtroller : WindowController
    {
        /// <summary>
        /// The character ID and slot number form the API request; the slot model supplies every
        /// displayed value.
        /// </summary>
        string _charID;
        int _slotNum;
        GearSlotModel _gearSlotModel;
        /// <summary>
        /// Overlay widget that flashes blocked or upgraded messages. It is hidden each time widgets
        /// are cached.
        /// </summary>
        UIWidget _overayGroup;
        /// <summary>
        /// Background sprite tinted by whether an upgrade is currently allowed.
        /// </summary>
        UISprite _requiredBack;

        protected override WindowType WindowType {
            get {
            return WindowType.NORMAL;
        }

        }

        protected override void _OnStartSucceeded()
        {
            _BindButtons();
            _CachedWidgets();
        }

        void _BindButtons()
        {
            BindButtonClickEvent("_CloseButton", _OnClickedCloseButton);
            BindButtonClickEvent("_UpgradeButton", _OnClickedUpgradeButtton);
        }

        void _CachedWidgets()
        {
            // Overay
            if (TryFindFirstUIView<UIWidget>("_OverayTween", out _overayGroup) == false)
                Assertion.CheckAssert(_overayGroup, "overay 그룹이 없습니다");

            // Hides the overlay so it appears only when _OnUpgaded or _OnDisableUpgade turns it
            // on.
            _overayGroup.gameObject.SetActive(false);

            if (TryFindFirstUIView<UISprite>("_RequiredBack", out _requiredBack) == false)
                Assertion.CheckAssert(_requiredBack, "_requiredBack 가 없습니다");

            // Grid
            AddGrid("_Stats");
            AddGrid("_GearThumbs");
            AddGrid("_Ingredients");
        }

        public void BindGearSlotModel(string charID, int slotNum, GearSlotModel slotModel)
        {
            // Caching runs again here, not only at start, so the widget fields and grids are set
            // and the overlay is hidden before the bind steps below use them.
            _CachedWidgets();

            _charID = charID;
            _slotNum = slotNum;
            _gearSlotModel = slotModel;

            _BindStats();
            _BindGearThumbs();
            _BindIngredients();
            _BindRequiredText();
        }

        void _BindStats()
        {
            ClearGridCell("_Stats");

            var statsZeroViewInfos = AppConfig.Instance.StatNameZeroViewDict;
            foreach (var statsInfo in statsZeroViewInfos)
            {
                // Iterates the stat names configured in AppConfig and compares the current and
                // next gear stat for each; a stat that stays the same gets no row.
                var curStat = _gearSlotModel.CurGearStat.GetStatValue(statsInfo.Key);
                var nextStat = _gearSlotModel.NextGearStat.GetStatValue(statsInfo.Key);
                var isStatChanged = curStat != nextStat;

                // 강화로 변하는 스탯만 표시
                if (isStatChanged)
                {
                    var slotCell = AddGridCell<WindowController>("_Stats");

                    // 스탯명
                    // TextKey : StatName.Atk
                    slotCell.SetLabelWithTextKey("_StatName", "StatName." + statsInfo.Key);

                    // 스탯값
                    var curStatValue = _gearSlotModel.CurGearStat.GetStatValue(statsInfo.Key);
                    var nextStatValue = _gearSlotModel.NextGearStat.GetStatValue(statsInfo.Key);
                    string curStatStr;
                    string nextStatStr;
                    string changedStatStr;

                    // 수치 타입이 %로 표시되는 것 들만 처리하면 된다
                    // 테이블에서 스텟 수치를 id에 따라서 퍼센트화 시킬 예정이므로
                    // 스텟명으로 퍼센트화 조건 데이터를 AppConfig/PercentValue나 같은 터치점에서 관리
                    var percentValueStats = AppConfig.Instance.PercentValueStatNames;
                    // Percent stats are stored as fractions and multiplied by 100, so 0.25 now and
                    // 0.5 next show 25%, 50% and (+25%). Other stats show raw values, so 100 and
                    // 120 show (+20).
                    if (percentValueStats.Contains(statsInfo.Key))
                    {
                        curStatStr = string.Format("{0}%", curStatValue * 100f);
                        nextStatStr = string.Format("{0}%", nextStatValue * 100f);
                        changedStatStr = string.Format("(+{0}%)", (nextStatValue - curStatValue) * 100f);
                    }
                    else
                    {
                        curStatStr = curStatValue.ToString();
                        nextStatStr = nextStatValue.ToString();
                        changedStatStr = string.Format("(+{0})", (nextStatValue - curStatValue));
                    }

                    // 보유 스탯
                    slotCell.SetLabel("_CurStat", curStatStr);

                    // 강화 스탯
                    slotCell.SetLabel("_UpgradeStat", nextStatStr);

                    // 개화 스탯
                    slotCell.SetLabel("_ChangedStat", changedStatStr);
                }
            }

            RefreshGrid("_Stats");
        }

        void _BindGearThumbs()
        {
            ClearGridCell("_GearThumbs");

            // 현재 장비 모델
            var curGearCell = AddGridCell<WindowController>("_GearThumbs");
            // The current gear always gets a cell, and the next gear gets a second one only when
            // it exists, so the grid holds one or two thumbnails.
            curGearCell.BindDocument("_GearModel", _gearSlotModel.CurGearModel);

            // 다음 레벨업 장비 모델
            if (_gearSlotModel.NextGearModel != null)
            {
                var nextGearCell = AddGridCell<WindowController>("_GearThumbs");
                nextGearCell.BindDocument("_GearModel", _gearSlotModel.NextGearModel);
            }

            RefreshGrid("_GearThumbs");
        }

        void _BindIngredients()
        {
            ClearGridCell("_Ingredients");

            var directions = _gearSlotModel.CurGearModel.Ingredients;
            foreach (var direction in directions)
            {
                var igrModel = new IngredientItemModel();
                // Each ingredient entry becomes a fresh item model, loaded by its item ID for
                // display.
                igrModel.BindProtoByID(direction.ItemID);

                // 재료 보유 갯수 (0개도 출력되어야 함)
                int ownedIgrCount = 0;
                ModelManager.Instance.UserModel.TryGetItemCount(direction.ItemID, out ownedIgrCount);

                // 재료 아이템 보유 갯수 / 해당 재료 필요 갯수
                var igrCell = AddGridCell<WindowController>("_Ingredients");
                igrCell.BindDocument("_ItemModel", igrModel);
                string equippedItemCount = StringHelper.GetText("Format.CurMax", ownedIgrCount, direction.Count);
                // The count text gets an NGUI red color tag prefix when the player holds fewer
                // than required. For example, 3 held of 5 needed turns red, while 5 of 5 does not.
                if (ownedIgrCount < direction.Count)
                {
                    equippedItemCount = "[ff0000]" + equippedItemCount;
                }
                igrCell.SetLabel("_RequiredCount", equippedItemCount);

                // Bound by method name to _OnClickedIngredientButton, with the ingredient model as
                // its argument.
                igrCell.BindButtonClickEvent("_IngredientButton", this, "_OnClickedIngredientButton", igrModel);
            }

            RefreshGrid("_Ingredients");
        }

        void _BindRequiredText()
        {
            string requiredTextKey;
            string gearRank;
            // An upgraded slot shows the next gear's rank alias in the Upgraded text; otherwise
            // the LevelLimit text gets the next gear's level limit as a number.
            if (_gearSlotModel.IsUpgraded)
            {
                requiredTextKey = "GearUpgrade.Upgraded";
                gearRank = StringHelper.GetText("Rank.AliasName_" + _gearSlotModel.NextGearModel.Rank);
            }
            else
            {
                requiredTextKey = "GearUpgrade.LevelLimit";
                gearRank = _gearSlotModel.NextGearModel.LevelLimit.ToString();
            }

            string reqText = StringHelper.GetText(requiredTextKey, gearRank);
            var config = AppConfig.Instance;
            // When the upgrade is blocked by the level limit or by the upgraded state, the colors
            // get beAble false; otherwise they get beAble true.
            if (_gearSlotModel.IsLevelLimit == true || _gearSlotModel.IsUpgraded == true)
            {
                _requiredBack.color = config.GetGearUpgradeBGColor(beAble: false);
                // The color value from AppConfig is prepended to the label text, so it acts as a
                // markup prefix on the string.
                reqText = config.GetGearUpgradeColor(beAble: false) + reqText;
            }
            else
            {
                _requiredBack.color = config.GetGearUpgradeBGColor(beAble: true);
                reqText = config.GetGearUpgradeColor(beAble: true) + reqText;
            }
            SetLabel("_RequiredText", reqText);

            // 강화 비용
            SetLabel("_UpgradePrice", _gearSlotModel.UpgradePrice.ToString());
        }

        void _OnClickedCloseButton()
        {
            CloseWindow();
        }

        void _OnClickedIngredientButton(ItemModel ingredientModel)
        {
        }

        void _OnClickedUpgradeButtton()
        {
            // 성공
            if (_gearSlotModel.IsUpgraded)
            {
                _OnUpgaded();
                return;
            }

            // 불가능 상태
            if (_gearSlotModel.IsInsufficiency || _gearSlotModel.IsLevelLimit)
            {
                _OnDisableUpgade();
                return;
            }

            // 강화 비용 부족
            int curPossessionMoney = (int)ModelManager.Instance.UserModel.PossessionModel.Money;
            if (_gearSlotModel.UpgradePrice > curPossessionMoney)
            {
                _OnMoneyInsufficiency();
                return;
            }

            // Reached only after all three checks pass: the slot is not upgraded, is neither
            // insufficient nor level-limited, and its price is within the player's money.
            _CallGearUpgrade();
        }

        void _OnUpgaded()
        {
            var nextGearRank = StringHelper.GetText("Rank.AliasName_" + _gearSlotModel.NextGearModel.Rank);
            SetLabelWithTextKey("_OverayText", "GearUpgrade.Upgraded", nextGearRank);
            _overayGroup.gameObject.SetActive(true);

            // Replays an alpha fade from 1 to 0 from its start, so each click shows the message
            // again and fades it out.
            var tweener = _overayGroup.GetComponent<UI.MRTweener>();
            tweener.SetTweenAlpha(1f, 0f);
            tweener.ResetToBeginning();
            tweener.PlayForward();
        }

        void _OnDisableUpgade()
        {
            // The overlay text key is the slot state's string form appended to GearUpgradeOverlay.
            SetLabelWithTextKey("_OverayText", "GearUpgradeOverlay." + _gearSlotModel.GearSlotState);
            _overayGroup.gameObject.SetActive(true);

            var tweener = _overayGroup.GetComponent<UI.MRTweener>();
            tweener.SetTweenAlpha(1f, 0f);
            tweener.ResetToBeginning();
            tweener.PlayForward();
        }

        void _OnMoneyInsufficiency()
        {
        }

		void _OpenMoneyChangePopup()
		{
		}

        void _CallGearUpgrade()
        {
            // 세션 제거 시 참조 오브젝트가 제거되는 문제로 밖으로 빼냄
            int beforeUpgradeBattlePoint = 0;
            OutGameCharModel curCharModel;
            if (ModelManager.Instance.UserModel.TryGetCharModel(_charID, out curCharModel))
            {
                // The battle point stays 0 when the character model is not found.
                beforeUpgradeBattlePoint = curCharModel.BattlePoint;
            }

            var req = new Dictionary<string, object>();
            req.Add("character_id", _charID);
            req.Add("slot_num", _slotNum);
            // The slot model is held in a local, so the result popup receives the model that was
            // bound when the request was sent.
            var upgradedSlotModel = _gearSlotModel;
            ApiManager.Instance.CallApi("character.gear_upgrade", req, (Dictionary<string, object> data) =>
            {
                // On success, if the result popup opens, it receives the character ID with the
                // battle point captured before the request, followed by the slot model.
                if (WindowManager.TryOpenWindow("UI/Popups/GearUpgradeResultPopup", out GearUpgradeResultPopupController resultPopup))
                {
                    resultPopup.SetCharBattlePoint(_charID, beforeUpgradeBattlePoint);
                    resultPopup.SetGearSlotModel(upgradedSlotModel);
                }
            }, (int code, string msg, Dictionary<string, object> param) =>
            {
                // 성공시 : true
                // 실패시 : false
                // 자원부족 실패 팝업 처리시 true
                ApiErrorHelper.TryProcessError(WindowManager, code, msg, param);
            });
        }
        
    }
}
