/*
 * Five gear slot states. NoneEquiped is 0 and therefore the default value.
 */
namespace Telreto.ProjectD.Framework.Models
{
    public enum GearSlotState
    {
        NoneEquiped,
        Insufficiency,
        LevelLimit,
        UpgradeAble,
        Upgraded,
    }
}
