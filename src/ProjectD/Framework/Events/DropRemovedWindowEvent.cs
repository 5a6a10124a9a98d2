/*
 * Reports a removed drop as a window event, with its model and a world position stored alongside
 * it, both fixed at construction.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using UnityEngine;

    using Telreto.ProjectD.Framework.Models;

    public class DropRemovedWindowEvent : WindowEvent
    {
        public DropRemovedWindowEvent(DropModel dropModel, Vector3 worldPos)
        {
            DropModel = dropModel;
            WorldPos = worldPos;
        }

        public DropModel DropModel { get; private set; }
        public Vector3 WorldPos { get; private set; }
    }
}
