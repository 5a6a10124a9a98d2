/*
 * Object event naming one InGameTutorialType, set by the constructor and exposed read-only to
 * listeners.
 */
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Content.Events
{
    public class InGameTutorialObjectEvent : ObjectEvent
    {
        public InGameTutorialObjectEvent(InGameTutorialType tutorialType)
        {
            TutorialType = tutorialType;
        }

        public InGameTutorialType TutorialType { get; private set; }
    }
}
