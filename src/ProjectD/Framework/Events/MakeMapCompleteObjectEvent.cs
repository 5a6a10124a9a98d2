/*
 * Reports that a map was made, carrying the map's name; the name is fixed at construction.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class MakeMapCompleteObjectEvent : ObjectEvent
    {
        public MakeMapCompleteObjectEvent(string mapName)
        {
            MapName = mapName;
        }

        public string MapName { get; private set; }
    }
}
