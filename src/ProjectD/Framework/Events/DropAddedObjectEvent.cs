/*
 * Carries the model of a drop that was added; it is set once in the constructor and read-only
 * afterwards.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Models;

    public class DropAddedObjectEvent : ObjectEvent
    {
        public DropAddedObjectEvent(DropModel dropModel)
        {
            DropModel = dropModel;
        }

        public DropModel DropModel { get; private set; }
    }
}
