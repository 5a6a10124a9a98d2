/*
 * Three inventory kinds. Character is 0, so it is the default.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public enum InvenType
    {
        Character,
        Item,
        Both,
    }
}
