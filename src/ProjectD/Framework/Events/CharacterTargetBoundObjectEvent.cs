/*
 * Reports that a character has a bound target, holding the character's model and the target's
 * object ID, both fixed at construction.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Models;

    public class CharacterTargetBoundObjectEvent : ObjectEvent
    {
        public CharacterTargetBoundObjectEvent(CharacterModel charModel, string targetObjectID)
        {
            CharacterModel = charModel;
            TargetObjectID = targetObjectID;
        }

        public CharacterModel CharacterModel { get; private set; }
        public string TargetObjectID { get; private set; }
    }
}
