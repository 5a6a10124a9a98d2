/*
 * Marks the start of trait emphasis for an object, carrying its object ID, character ID and trait
 * IDs. The array is stored by reference, not copied.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class TraitEmphasisStartedEvent : ObjectEvent
    {
        public TraitEmphasisStartedEvent(string objId, string charId, string[] traitIds)
        {
            ObjectID = objId;
            CharacterID = charId;
            TraitIDs = traitIds;
        }

        public string ObjectID { get; private set; }
        public string CharacterID { get; private set; }
        public string[] TraitIDs { get; private set; }
    }
}
