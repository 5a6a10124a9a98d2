/*
 * Wraps one gear entry for display. TryPrepare looks up its proto in the gear table and its
 * display name in the text table. _TrySyncUIView then feeds icon sprites and the name to UI views
 * by attribute name. The proto-backed properties need a successful TryPrepare first.
 */
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Models
{
    public class GearModel : Document
    {
        private GearProto _proto;

        private string _gearID = "gear_001";

        private OutGameCharModel.OutGameCharStat _status = new OutGameCharModel.OutGameCharStat();

        private string _cachedGearName = string.Empty;
        
        public int Price { get { return _proto.Price; } }
        public int LevelLimit { get { return _proto.LevelLimit; } }
        public int Rank { get { return _proto.Rank; } }
        public int Tier { get { return _proto.Tier; } }
        public string IconFilePath { get { return _proto.IconFilePath; } }
        public List<IngredientInfo> Ingredients { get { return _proto.Ingredients; } }

        /// <summary>
        /// The ID and stat are stored before the lookup, so they change even when the lookup fails.
        /// A missing name is not an error; the Name view then shows the raw gear ID.
        /// </summary>
        public bool TryPrepare(string gearID, OutGameCharModel.OutGameCharStat stat)
        {
            _gearID = gearID;
            _status = stat;

            if (BehaviourSingleton<Framework.Managers.TableManager>.Instance.GearTable.TryFindGearProto(_gearID, out _proto) == false)
            {
                return false;
            }
           

            TextTable textTable = BehaviourSingleton<TableManager>.Instance.TextTable;

            if (textTable.TryGetGearName(_gearID, out _cachedGearName) == false)
            {
            }

            

            return true;
        }

        /// <summary>
        /// Attribute names other than the four handled here go to the base Document handling.
        /// </summary>
        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                case "Icon":
                    return _TrySet2DSprite(view, _proto.IconFilePath);
                case "IconBg":
                    return _TrySet2DSprite(view, _proto.BgFilePath);
                case "IconCover":
                    return _TrySet2DSprite(view, _proto.CoverFilePath);
                case "Name":
                    if (string.IsNullOrEmpty(_cachedGearName))
                    {
                        return _TrySetLabel(view, _gearID);
                    }
                    return _TrySetLabel(view, _cachedGearName);
                default:
                    return base._TrySyncUIView(attrName, view);
            }
        }
    }
}
