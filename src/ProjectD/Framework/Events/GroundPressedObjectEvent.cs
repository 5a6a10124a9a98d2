/*
 * Carries the world position where the ground was pressed; it is fixed at construction.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using UnityEngine;

    public class GroundPressedObjectEvent : ObjectEvent
    {
        public GroundPressedObjectEvent(Vector3 groundPos)
        {
            GroundPosition = groundPos;
        }

        public Vector3 GroundPosition { get; private set; }
    }
}
