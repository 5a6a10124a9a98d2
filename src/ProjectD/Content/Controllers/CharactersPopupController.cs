/*
 * Shows the character roster as two grids, owned characters and characters not yet owned, and lets
 * the player open an owned character's info popup or join an unowned one. While enabled, the
 * window subscribes to the out-game session's characters and inventory data and rebuilds both
 * grids on every change through _BindInvenModel. That method clears the grids, sorts both lists,
 * writes the owned/total count label, fills the cells and repositions the table. Unowned models
 * are built from the character table after removing every owned ID. Disabling clears the grids and
 * drops the subscription, so enable and disable stay paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Telreto.ProjectD;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;

namespace Telreto.ProjectD.Content.Controllers
{
    // 명부 화면 팝업 Controller
    public class CharactersPopupController : WindowController, IRestorableWindow
    {
        /// <summary>
        /// Table that lays out the roster. _RepositionTable looks it up lazily and keeps it once
        /// found.
        /// </summary>
        UITable _listLiner;

        protected override WindowType WindowType
        {
            get { return WindowType.FULLSIZE; }
        }

        public CharactersPopupController() { }

        /// <summary>
        /// The restore metadata holds only this controller's type, with an empty API name and no
        /// request, so restoring the window reopens it without fetching anything first.
        /// </summary>
        public WindowMetaModel MakeWindowMeta()
        {
            var meta = new WindowMetaModel();
            meta.Type = this.GetType();
            meta.ApiName = string.Empty;
            meta.ApiRequest = null;
            return meta;
        }

        public void BindWindowMeta(WindowMetaModel meta)
        {
        }

        public void BindApiResult(object result)
        {
        }

        protected override void _OnStartSucceeded()
        {
            _RepositionTable();
        }

        protected override void _OnEnable()
        {
            ApiManager.RegisterToSession(SessionType.OutGame,
                _OnChangedCharacter,
                // 보유 캐릭터
                "characters",
                // 보유 아이템
                "inventory"
                );
            // The lists are built right after subscribing, so the grids show current data before
            // any change arrives.
            _BindInvenModel();
            _RepositionTable();
        }

        protected override void _OnDisable()
        {
            ClearGrids();
            // Unsubscribing the same method that _OnEnable registered stops change events from
            // rebuilding the grids while the window is hidden.
            ApiManager.UnregisterFromSession(_OnChangedCharacter);
        }

        void _OnChangedCharacter(Dictionary<string, object> prev, Dictionary<string, object> changed)
        {
            // Which keys changed is ignored; any change to characters or inventory rebuilds the
            // whole roster.
            _BindInvenModel();
        }

        void _OnClickedCharList(string charID)
        {
            // The info popup is pointed at the clicked character only when the window manager
            // opens it. The ID is the button argument bound in _BindCollectedChars.
            if (WindowManager.TryOpenWindow("UI/Popups/CharacterInfoPopup", out CharacterInfoPopupController infoPopup))
            {
                infoPopup.BindInfoByCharID(charID);
            }
        }

        void _RepositionTable()
        {
            // While the table has not been found, each call retries the lookup. If it is still
            // missing, both the reposition and the scroll refresh of _CharactersView are skipped.
            if (_listLiner == null && TryFindFirstUIView<UITable>("_CharLists", out _listLiner) == false)
                return;

            _listLiner.Reposition();
            RefreshScrollPosition("_CharactersView");
        }

        void ClearGrids()
        {
            ClearGridCell("_CollectedChars");
            ClearGridCell("_UncollectedChars");
        }

        void _BindInvenModel()
        {
            // Clearing first keeps a rebuild from stacking new cells onto the old ones.
            ClearGrids();

            // 캐릭터 정렬
            var uncollectedChars = _SortUncollectedCharList();
            var invenChars = _SortCharList();

            // The total counts owned characters plus the unowned ones that survived the filters in
            // _MakeUnCollectedCharModels. For example, 3 owned and 5 listed unowned give current 3
            // and max 8 for the Format.CurMax text.
            var totalCharsCount = uncollectedChars.Count + invenChars.Count;
            SetLabel("_CharactersCount", StringHelper.GetText("Format.CurMax", invenChars.Count, totalCharsCount));

            _BindCollectedChars(invenChars);
            _BindUnCollectedChars(uncollectedChars);

            _RepositionTable();
        }

        /// <summary>
        /// 전투 참가중 > 레벨 내림차순 순으로 정렬
        /// </summary>
        /// <returns></returns>
        List<OutGameCharModel> _SortCharList()
        {
            List<OutGameCharModel> invenChars = ModelManager.Instance.UserModel.OutGameCharModels;
            // Sorts the list the property returns in place and returns that same instance.
            // Comparing b to a gives descending order: a higher CheckOnIndicator value comes first
            // (true before false for a bool), and ties go to the higher CurLevel.
            invenChars.Sort((a, b) =>
            {
                var comparision = b.CheckOnIndicator().CompareTo(a.CheckOnIndicator());
                if (comparision == 0)
                {
                    comparision = b.CurLevel.CompareTo(a.CurLevel);
                }
                return comparision;
            });
            return invenChars;
        }

        /// <summary>
        /// 가입 가능 순으로 정렬
        /// </summary>
        /// <returns></returns>
        List<OutGameCharModel> _SortUncollectedCharList()
        {
            List<OutGameCharModel> uncollectedChars = _MakeUnCollectedCharModels();
            // Sorts descending by CheckDoJoinable, so joinable characters lead.
            // _BindUnCollectedChars applies the same joinable split again before binding.
            uncollectedChars.Sort((a, b) =>
            {
                return b.CheckDoJoinable().CompareTo(a.CheckDoJoinable());
            });
            return uncollectedChars;
        }

        void _BindCollectedChars(List<OutGameCharModel> invenChars)
        {
            foreach (var charModel in invenChars)
            {
                // Each cell gets the model as its _CharModel document and a select button that
                // passes the character ID to _OnClickedCharList by method name.
                var cellController = AddGridCell<WindowController>("_CollectedChars", "_CharModel", charModel);
                cellController.BindButtonClickEvent("_SelectButton", this, "_OnClickedCharList", charModel.CharID);

                _BindCharGearSlot(cellController, charModel);
            }

            RefreshGrid("_CollectedChars");
        }

        void _BindCharGearSlot(WindowController cellContoller, OutGameCharModel charModel)
        {
            var gearSlots = charModel.GearSlotModelDict;
            // The cell's Awake is called directly, before cells are added to the cell's own
            // _GearSlots grid.
            cellContoller.Awake();
            foreach (var slot in gearSlots)
            {
                // Each entry in the character's slot dictionary gets one gear cell, with the slot
                // model and its current gear model bound as separate documents.
                var slotModel = slot.Value as GearSlotModel;
                var slotCell = cellContoller.AddGridCell<WindowController>("_GearSlots", "_GearSlotModel", slotModel);
                slotCell.BindDocument("_GearModel", slot.Value.CurGearModel);
            }
            cellContoller.RefreshGrid("_GearSlots");
        }

        List<OutGameCharModel> _MakeUnCollectedCharModels()
        {
            List<OutGameCharModel> characterModels = new List<OutGameCharModel>(); ;

            var invenChars = ModelManager.Instance.UserModel.OutGameCharModels;
            CharacterTable charTable = TableManager.Instance.CharacterTable;
            List<string> allChardIDs = charTable.GetAllCharIds();
            
            // 보유 캐릭터 모델에서 생성된 캐릭터는 뺀다
            allChardIDs.RemoveAll((id) =>
            {
                // Drops every table ID that already has an owned model with the same CharID,
                // scanning the owned models once for each table ID.
                var invenChar = invenChars.Find((model) =>
                {
                    return model.CharID == id;
                });
                return invenChar != null;
            });

            // 미보유 캐릭터 리스트 모델을 만들자
            foreach (string charID in allChardIDs)
            {
                OutGameCharModel model = null;
                // A table ID is skipped when no unowned model can be made for it, when the model
                // fails TryPrepare, or when it has no MemoryID. The join check in
                // _BindUnCollectedChars reads the item count for that memory ID.
                if (charTable.TryGetUnColleagueCharModel(charID, out model) == false)
                {
                    continue;
                }

                if (model.TryPrepare() == false)
                {
                    continue;
                }

                if (String.IsNullOrEmpty(model.MemoryID))
                {
                    continue;
                }

                characterModels.Add(model);
            }

            return characterModels;
        }

        void _BindUnCollectedChars(List<OutGameCharModel> uncollectedChars)
        {
            var userModel = ModelManager.Instance.UserModel;
            var memoryTable = TableManager.Instance.MemoryRequireTable;

            // 가입가능한 캐릭터가 상위로 보여야 한다
            // 일단 이 조건에 만족할 때 목록 순서가 바뀌지 않게 한다.
            uncollectedChars.Sort((lm, rm) =>
            {
                // Returns -1 or 1 only when exactly one side is joinable and 0 otherwise, so
                // joinable characters move ahead and nothing else is compared.
                if (lm.CheckDoJoinable() && !rm.CheckDoJoinable())
                    return -1;

                if (!lm.CheckDoJoinable() && rm.CheckDoJoinable())
                    return 1;

                return 0;
            });
            // 최초에 정령으로 소팅을 하고 가입 가능 캐릭만 상위로 가도록 했다면 문제가 생김
            // 구매 가능해서 order 가 다른 정령들 사이로 껴서 클릭 시 엉뚱한 캐릭을 선택할 수 있다

            foreach (OutGameCharModel charModel in uncollectedChars)
            {
                // The select button is bound by method name to _OnClickedUnCollecctedChar, with
                // the model as its argument.
                WindowController cellCtrl = this.AddGridCell<WindowController>("_UncollectedChars", "_CharModel", charModel);
                cellCtrl.BindButtonClickEvent("_SelectButton", this, "_OnClickedUnCollecctedChar", charModel);

                // 조각갯수
                int memoryItemCount = 0;
                // Owned count of the character's memory item. It is compared below with the join
                // requirement looked up by the character's BaseStar.
                userModel.TryGetItemCount(charModel.MemoryID, out memoryItemCount);

                // 반계약 가능조각개수
                int joinRequire = 0;
                memoryTable.TryGetJoinRequire(charModel.BaseStar, out joinRequire);

                // 반계약 가능하다면 반계약 버튼 bind
                if (memoryItemCount >= joinRequire && joinRequire != 0)
                {
                    // The join button is bound only when the held count reaches the requirement
                    // and the requirement is nonzero. For example, 20 held against 15 required
                    // binds it, 10 against 15 does not, and a requirement of 0 never does. The ID
                    // is copied into a local so the closure keeps this character's ID.
                    string charID = charModel.CharID;
                    cellCtrl.BindButtonClickEvent(
                        "_CharModel", "JoinButton", () =>
                        {
                            _JoinChar(charID);
                        });
                }
            }

            RefreshGrid("_UncollectedChars");
        }

        void _JoinChar(string charID)
        {
            // No success or error callbacks are passed, so this popup does not react to the
            // response itself. The roster is rebuilt only when the session callback registered in
            // _OnEnable fires.
            ApiManager.Instance.CallApi(
                "character.join",
                new Dictionary<string, object>()
                    {
                            { "character_id", charID },
                    },
                null,
                null
            );
        }

        void _OnClickedUnCollecctedChar(OutGameCharModel charModel)
        {
            // 미등록 캐릭 선택에 대해 이전 팝업에서 처리하였기 때문에 여기를 호출할 일이 없어졌다
        }
    }
}
