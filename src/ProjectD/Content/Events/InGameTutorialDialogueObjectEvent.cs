/*
 * Object event with a dialogue text and a sprite type string, both stored as given and read-only
 * after construction.
 */
using Telreto.ProjectD.Framework;

namespace Telreto.ProjectD.Content.Events
{
    public class InGameTutorialDialogueObjectEvent : ObjectEvent
    {
        public InGameTutorialDialogueObjectEvent(string dialogueText, string spriteType)
        {
            DialogueText = dialogueText;
            SpriteType = spriteType;
        }

        public string DialogueText { get; private set; }
        public string SpriteType { get; private set; }
    }
}
