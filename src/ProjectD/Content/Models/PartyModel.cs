/*
 * Holds one party mapped from data: its ID, its name and an ordered list of member character IDs.
 * It offers lookup by index, removal by ID and a name label for the UI.
 */
namespace Telreto.ProjectD.Content.Models
{
    using System.Collections.Generic;
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Content.Types;

    [Mappable]
    public class PartyModel : Document
    {
        /// <summary>
        /// Filled by the object mapper from the party_id key; the two fields below are filled the
        /// same way from their own keys.
        /// </summary>
        [MappingField("party_id", MappingFieldOption.Required)]
        private string _partyID = string.Empty;

        [MappingField("party_name", MappingFieldOption.Required)]
        private string _partyName = string.Empty;

        [MappingField("member_obj_ids", MappingFieldOption.Required)]
        private List<string> _memberCharIDs = new List<string>();

        public string PartyID
        {
            get { return _partyID ; }
        }

        /// <summary>
        /// Returns the field's own list, so changes made through it change the party.
        /// </summary>
        public List<string> PartyMemberCharIDs
        {
            get { return _memberCharIDs ; }
        }

        public string PartyName
        {
            get { return _partyName; }
        }

        public bool TryGetMemeberID(int charIndex, out string outCharID)
        {
            // An index at or past the end gives false and an empty ID.
            if (charIndex >= _memberCharIDs.Count)
            {
                outCharID = string.Empty;
                return false;
            }

            outCharID = _memberCharIDs[charIndex];
            return true;
        }

        public bool TryReleseMember(string memberCharID)
        {
            // Removes only the first matching ID; returns false when the ID is not in the party.
            return _memberCharIDs.Remove(memberCharID);
        }

        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch ( attrName )
            {
                // Reported as handled without touching the view.
                case "Party":
                    return true;

                case "Name":
                {
                    UILabel label;
                    if (_TryGetUIWidget(view, out label))
                    {
                        label.text = string.Format("{0}", _partyName);
                    }
                    return true;
                }
            }
            return base._TrySyncUIView(attrName, view);

        }
    }
}
