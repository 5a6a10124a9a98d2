using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Content.Controllers
{
    /// <summary> 
    /// Event which is raised when the control type is switched between buttons and gestures.
    /// </summary>
    public class ControlTypeChangeObjectEvent : ObjectEvent
    {
        /// <summary>
        /// Carries the newly selected mode: true for buttons, false for gestures.
        /// </summary>
        public ControlTypeChangeObjectEvent(bool useButton)
        {
            CurrentUseButton = useButton;
        }

        public bool CurrentUseButton { get; private set; }
    }
}
