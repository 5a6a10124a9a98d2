/*
 * Shows a short popup for one item and keeps it placed next to a given transform. SetItemInfo
 * fills the body label from the item table. For memory items it builds a text from the user's
 * owned count and the target character's next-rank or join requirement. SetPosition stores the
 * pivot and marks the layout dirty; LateUpdate then runs _AutoAdjustPosition, which clamps the
 * anchor so the background stays on screen. LateUpdate also watches the background size and
 * repositions after it changes, so the layout follows content resizes.
 */
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Configs;

namespace Telreto.ProjectD.Content.Controllers
{
    public class ItemSummaryPopupController : Framework.Controllers.WindowController
    {
        /// <summary>
        /// Transform whose world position the popup anchor follows; while it is null, no
        /// repositioning happens.
        /// </summary>
        private UnityEngine.Transform _pivotParent;
        private UnityEngine.Vector2 _offset = UnityEngine.Vector2.zero;
        private UISprite _cachedBgSprite;
        private UIWidget _cachedAnchor;
        /// <summary>
        /// Set by SetPosition or by a background size change, and consumed by the next LateUpdate.
        /// </summary>
        private bool _isDirty = false;
        /// <summary>
        /// Last background size seen; it starts at zero, so the first non-zero size counts as a
        /// change.
        /// </summary>
        private UnityEngine.Vector2 _lastUpdatedSize = UnityEngine.Vector2.zero;

        /// <summary>
        /// Looked up lazily by view name and cached; the lookup is repeated on every access while
        /// it still fails.
        /// </summary>
        private UISprite _bgSprite
        {
            get
            {
                if (_cachedBgSprite == null)
                    TryFindFirstUIView("_Back", out _cachedBgSprite);
                return _cachedBgSprite;
            }
        }

        private UIWidget _anchor
        {
            get
            {
                if (_cachedAnchor == null)
                    TryFindFirstUIView("_Anchor", out _cachedAnchor);
                return _cachedAnchor;
            }
        }

        /// <summary>
        /// Moves the anchor onto the pivot, shifts it by _offset in local space, then clamps it.
        /// The background is treated as centred horizontally on the anchor and hanging downward
        /// from it, with its top edge at the anchor's y.
        /// </summary>
        private void _AutoAdjustPosition()
        {
            if (_pivotParent == null) return;
            if (_bgSprite == null) return;
            if (_anchor == null) return;

            var size = new UnityEngine.Vector2(_bgSprite.width, _bgSprite.height);
            var offset = _offset;

            _anchor.transform.position = _pivotParent.position;

            var pos = _anchor.transform.localPosition;
            pos += new UnityEngine.Vector3(offset.x, offset.y, 0f);

            var leftX = pos.x - size.x / 2f;
            var rightX = pos.x + size.x / 2f;
            var halfScreenWidth = AppConfig.Instance.FixedScreenWidth / 2f;

            // With FixedScreenWidth 1280 (half 640), width 400 and x 550, the right edge 750
            // exceeds 640, so x becomes 550 + (640 - 750) = 440; an overflow on the left is pushed
            // right the same way.
            if (leftX < -halfScreenWidth) pos.x -= (halfScreenWidth + leftX);
            else if (rightX > halfScreenWidth) pos.x += (halfScreenWidth - rightX);

            var upY = pos.y;
            var downY = (pos.y - size.y);
            var uiRoot = NGUITools.FindInParents<UIRoot>(this.gameObject);
            var maxY = uiRoot.manualHeight / 2f;
            // The limit is half the UIRoot manual height. With 720 (limit 360) and height 200, a y
            // of -300 puts the bottom at -500, so y becomes -360 + 200 = -160. The top is checked
            // first, so a background taller than the screen keeps its top edge in view.
            if (upY > maxY)
            {
                pos.y = maxY;
            }
            else if (downY < -maxY)
            {
                pos.y = -maxY + size.y;
            }

            _anchor.transform.localPosition = pos;
        }

        /// <summary>
        /// A size change only marks the layout dirty, so the repositioning happens one frame later;
        /// the size check is skipped in frames that run an adjustment.
        /// </summary>
        void LateUpdate()
        {
            if (_isDirty == true)
            {
                _AutoAdjustPosition();
                _isDirty = false;
            }
            else
            {
                if (_bgSprite != null)
                {
                    if (_lastUpdatedSize.x != _bgSprite.width
                        || _lastUpdatedSize.y != _bgSprite.height)
                    {
                        _lastUpdatedSize.x = _bgSprite.width;
                        _lastUpdatedSize.y = _bgSprite.height;

                        _isDirty = true;
                    }
                }
            }
        }

        public void SetPosition(UnityEngine.Transform pivotParent)
        {
            _pivotParent = pivotParent;
            // The popup sits 50 units above the pivot before clamping.
            _offset = new UnityEngine.Vector2(0f, 50f);
            _isDirty = true;
        }

        /// <summary>
        /// An item missing from the cached item table leaves the popup's labels unchanged. For
        /// non-memory items the description comes from the text table, falling back to the raw
        /// ItemID.
        /// </summary>
        public void SetItemInfo(string itemID)
        {
            ItemModel itemModel = null;
            var itemTable = TableManager.Instance.ItemTable;
            if (itemTable.TryGetCachedItemModel(itemID, out itemModel) == false)
            {
                return;
            }

            BindDocument("_ItemModel", itemModel);

            // item : memory
            if (itemModel.ItemType == ItemType.MEMORY)
            {
                // member : memory
                var description = _GetMemoryItemDescription(itemModel);
                SetLabel("_ContentBody", description);
                SetLabel("_ContentValue", string.Empty);
            }
            else // other
            {
                var description = string.Empty;
                if (TableManager.Instance.TextTable.TryGetItemDescription(itemModel.ItemID, out description) == false)
                    description = itemModel.ItemID;

                SetLabel("_ContentBody", description);
                SetLabel("_ContentValue", string.Empty);
            }
        }

        /// <summary>
        /// Returns the ItemID whenever a lookup fails or a requirement is zero. For an owned
        /// character it reports what remains for the next star rank; otherwise it reports what
        /// remains to recruit the character.
        /// </summary>
        private string _GetMemoryItemDescription(ItemModel itemModel)
        {
            var memoryItemModel = itemModel as MemoryItemModel;
            var userModel = ModelManager.Instance.UserModel;
            var memoryRequireTable = TableManager.Instance.MemoryRequireTable;
            var textTabel = TableManager.Instance.TextTable;
            var targetCharID = memoryItemModel.TargetCharID;

            // 메모리 아이템이 아닐 경우
            if (memoryItemModel == null) return itemModel.ItemID;


            // 캐릭터의 이름을 구한다.
            CharTextProto targetCharTextProto;
            if (textTabel.TryGetCharText(targetCharID, out targetCharTextProto) == false)
            {
                return itemModel.ItemID;
            }

            // 재화를 구한다.
            var itemCount = 0;
            userModel.TryGetItemCount(itemModel.ItemID, out itemCount);

            OutGameCharModel outGameCharModel;
            // 레벨업이 가능한 캐릭터인 경우
            if (userModel.TryGetCharModel(targetCharID, out outGameCharModel))
            {
                var starUpMaterialCount = 0;
                var memoryAmount = 0;
                if (memoryRequireTable.TryGetStarUpRequire(outGameCharModel.CurStar, out starUpMaterialCount, out memoryAmount) == false)
                {
                    return itemModel.ItemID;
                }
                if (starUpMaterialCount == 0)
                {
                    return itemModel.ItemID;
                }

                // Example: a requirement of 30 with 12 owned gives 18, shown with the character
                // name and CurStar + 1 as the target rank; owning 30 or more gives the sufficient
                // text instead.
                var requireCount = starUpMaterialCount - itemCount;
                if (requireCount > 0)
                {
                    return StringHelper.GetText("Inventory.RequireRankup", requireCount, targetCharTextProto.Name, outGameCharModel.CurStar + 1);
                }
                else
                {
                    return StringHelper.GetText("Inventory.SufficientRankup", outGameCharModel.CurStar + 1);
                }
            }
            // 레벨업이 불가능한, 유저가 보유하지 않은 캐릭터인 경우
            else
            {
                CharacterProto characterProto;
                var characterTable = TableManager.Instance.CharacterTable;
                if (characterTable.TryGetCharacterProto(targetCharID, out characterProto) == false)
                {
                    return itemModel.ItemID;
                }

                var materialCount = 0;
                // The join requirement is keyed by the character's base star from the character
                // table, since an unowned character has no current star.
                if (memoryRequireTable.TryGetJoinRequire(characterProto.BaseStar, out materialCount) == false)
                {
                    return itemModel.ItemID;
                }
                if (materialCount == 0)
                {
                    return itemModel.ItemID;
                }

                var requireCount = materialCount - itemCount;
                if (requireCount > 0)
                {
                    return StringHelper.GetText("Inventory.RequireJoin", requireCount, targetCharTextProto.Name);
                }
                else
                {
                    return StringHelper.GetText("Inventory.SufficientJoin");
                }
            }
        }
    }
}
