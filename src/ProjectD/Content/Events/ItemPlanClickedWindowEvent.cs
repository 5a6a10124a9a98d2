/*
 * Window event with an integer index fixed at construction; its range is not checked here.
 */
using Telreto.ProjectD.Framework;

namespace Telreto.ProjectD.Content.Events
{
    public class ItemPlanClickedWindowEvent : WindowEvent
    {
        public ItemPlanClickedWindowEvent(int idx)
        {
            Idx = idx;
        }

        public int Idx { get; private set; }
    }
}
