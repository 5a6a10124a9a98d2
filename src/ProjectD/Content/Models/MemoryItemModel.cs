/*
 * Item model for memory items tied to one target character. IsUsable and the InvenCount label both
 * branch on whether the user already owns that character. An owned character is measured against
 * the star-up requirement for its current star, and an unowned one against the join requirement
 * for its base star. Both requirement counts come from the memory requirement table and fall back
 * to zero when a lookup fails.
 */
namespace Telreto.ProjectD.Content.Models
{
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.Models;
    using Telreto.ProjectD.Framework.Protos;
    using ModelManager = Telreto.ProjectD.Content.Managers.ModelManager;
    using Telreto.ProjectD.Content.Managers;

    [Mappable]
    public class MemoryItemModel : ItemModel
    {
        public string TargetCharID
        {
            get
            {
                return _itemProto.TargetCharID;
            }
        }

        public override bool IsUsable
        {
            get
            {
                var userModel = ModelManager.Instance.UserModel;
                OutGameCharModel model = null;
                // For an owned character, the answer is whether it can star up. Otherwise the
                // character table's model for an unowned character decides whether it can join,
                // and if neither lookup succeeds the item is not usable.
                if (userModel.TryGetCharModel(TargetCharID, out model))
                {
                    return model.EnableStarUp;
                }
                else
                {
                    var charTable = TableManager.Instance.CharacterTable;
                    if (charTable.TryGetUnColleagueCharModel(TargetCharID, out model) == true)
                    {  
                        return model.CheckDoJoinable();
                    }
                }
                return false;
            }
        }
        public override bool TryBindProtoByID(string itemID)
        {
            _itemID = itemID;
            ItemProto outItemProto = null;
            if (TableManager.Instance.ItemTable.TryGetItemProto(itemID, out outItemProto) == false)
                return false;

            _itemProto = outItemProto;
            return true;
        }

        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                case "InvenCount":
                    {
                        int count = 0;
                        UserModel user = ModelManager.Instance.UserModel;
                        user.TryGetItemCount(this.ItemID, out count);
                        // Plain possession text, kept when no requirement is known.
                        string text = StringHelper.GetText("BattleInfoSummary.ItemPossess", count);
                        OutGameCharModel character;
                        if (user.TryGetCharModel(TargetCharID, out character))
                        {
                            int required = _GetTargetCharStarUpRequier(character.CurStar);
                            // Zero means the requirement lookup failed, so the plain possession
                            // text stays.
                            if (required != 0)
                            {
                                // Compares the held count against the requirement: with 10
                                // required, holding 7 gives a difference of 3 and the possess
                                // text, while holding 12 gives the sufficient text.
                                int countDiff = required - count;
                                if (countDiff > 0)
                                {
                                    text = StringHelper.GetText("BattleInfoSummary.MemoryPossess", count, required);
                                }
                                else
                                {
                                    text = StringHelper.GetText("BattleInfoSummary.MemorySufficient", count, required);
                                }
                            }
                        }
                        else
                        {
                            // An unowned character is measured against the count needed to join
                            // instead of the star-up count.
                            int required = _GetTargetCharJoinRequier();
                            if (required != 0)
                            {
                                int countDiff = required - count;
                                if (countDiff > 0)
                                {
                                    text = StringHelper.GetText("BattleInfoSummary.MemoryPossess", count, required);
                                }
                                else
                                {
                                    text = StringHelper.GetText("BattleInfoSummary.MemorySufficient", count, required);
                                }
                            }
                        }
                        return _TrySetLabel(view, text);
                    }
            }
            return base._TrySyncUIView(attrName, view);
        }

        /// <summary>
        /// Looks up the target character's base star, then the memory count needed to join at that
        /// star; if either lookup fails, it returns zero.
        /// </summary>
        private int _GetTargetCharJoinRequier()
        {
            var charTable = TableManager.Instance.CharacterTable;
            CharacterProto outCharProto;
            if (charTable.TryGetCharacterProto(TargetCharID, out outCharProto) == false)
                return 0;
            int count = 0;
            var requireTable = TableManager.Instance.MemoryRequireTable;
            if (requireTable.TryGetJoinRequire(outCharProto.BaseStar, out count) == false)
                return 0;
            return count;
        }

        /// <summary>
        /// Returns the memory count needed to star up from curRank, or zero if the table has no
        /// entry; the second value the table returns is not used.
        /// </summary>
        private int _GetTargetCharStarUpRequier(int curRank)
        {
            int count = 0;
            int currLank = 0;
            var requireTable = TableManager.Instance.MemoryRequireTable;
            if (requireTable.TryGetStarUpRequire(curRank,out count,out currLank) == false)
                return 0;
            return count;
        }
    }
}
