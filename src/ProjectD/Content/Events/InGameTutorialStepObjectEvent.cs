/*
 * Object event naming one InGameTutorialStepType, set by the constructor and exposed read-only to
 * listeners.
 */
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Content.Events
{
    public class InGameTutorialStepObjectEvent : ObjectEvent
    {
        public InGameTutorialStepObjectEvent(InGameTutorialStepType stepType)
        {
            StepType = stepType;
        }

        public InGameTutorialStepType StepType { get; private set; }
    }
}
