/*
 * Holds the world stage interface for derived managers. BindWorldStageControllable must run first,
 * because until then WorldStageControllable is null.
 */
namespace Telreto.ProjectD.Framework.Managers {
    public class WorldObjectManager : BaseManager {
        public WorldObjectManager() { }

        public void BindWorldStageControllable(Interfaces.IWorldStageControllable worldSpaceControllable) {
            WorldStageControllable = worldSpaceControllable;
        }

        public Interfaces.IWorldStageControllable WorldStageControllable {
            get;
            private set;
        }
    }
}
