/*
 * Reports a character's death with its model and the object ID it was previously targeting. The
 * one-argument constructor sets PreviousTargetObjectID to an empty string rather than null, so
 * readers can test it with string.IsNullOrEmpty.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Telreto.ProjectD.Framework.Models;

    public class CharacterDiedObjectEvent : ObjectEvent
    {
        public CharacterDiedObjectEvent(CharacterModel charModel)
        {
            CharacterModel = charModel;
            PreviousTargetObjectID = string.Empty;
        }

        public CharacterDiedObjectEvent(CharacterModel charModel, string prevTargetObjectID)
        {
            CharacterModel = charModel;
            PreviousTargetObjectID = prevTargetObjectID;
        }

        public CharacterModel CharacterModel { get; private set; }
        public string PreviousTargetObjectID { get; private set; }
    }
}
