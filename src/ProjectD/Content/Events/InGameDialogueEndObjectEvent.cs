/*
 * Object event carrying the DialogueType of the dialogue it reports, fixed when the event is
 * built.
 */
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Content.Events
{
    public class InGameDialogueEndObjectEvent : ObjectEvent
    {
        public InGameDialogueEndObjectEvent(DialogueType type)
        {
            DialogueType = type;
        }

        public DialogueType DialogueType { get; private set; }
    }
}
