/*
 * Packages the start of an action skill into one event: the caster's object ID and side, the skill
 * ID, the target search info, a chosen position and two lists of target object IDs. The
 * constructor fixes every value, and getter-only properties expose them. The two ID lists are
 * filled by copying the caller's elements into lists that the event owns.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using System.Collections.Generic;
    using UnityEngine;

    using static Models.ActionSkillModel;
    using Interfaces;

    public class ActionSkillStartObjectEvent : ObjectEvent, IActionSkillEvent
    {
        public ActionSkillStartObjectEvent(string objectID, bool isAllyCaster, string actionSkillID, ActionSkillTargetSearchInfo searchInfo, Vector3 position, List<string> targetObjectIDs, List<string> subTargetObjectIDs)
        {
            _objectID = objectID;
            IsAllyCaster = isAllyCaster;
            _actionSkillID = actionSkillID;
            _searchInfo = searchInfo;
            _selectPosition = position;

            // A null argument leaves the event's list empty rather than null, so readers of
            // TargetObjectIDs can iterate without a null check.
            if (targetObjectIDs != null)
            {
                _targetObjectIDs.AddRange(targetObjectIDs);
            }

            if (subTargetObjectIDs != null)
            {
                _subTargetObjectIDs.AddRange(subTargetObjectIDs);
            }
        }

        public string ObjectID
        {
            get { return _objectID; }
        }

        public string ActionSkillID
        {
            get { return _actionSkillID; }
        }

        /// <summary>
        /// Returns the event's own list instance, not a copy, so a change made through it is seen
        /// by every other reader of this event.
        /// </summary>
        public List<string> TargetObjectIDs
        {
            get { return _targetObjectIDs; }
        }

        public List<string> SubTargetObjectIDs
        {
            get { return _subTargetObjectIDs; }
        }

        public Vector3 SelectPosition
        {
            get { return _selectPosition; }
        }

        public ActionSkillTargetSearchInfo SearchInfo
        {
            get { return _searchInfo; }
        }

        public bool IsAllyCaster { get; private set; }

        private string _objectID;
        private string _actionSkillID;
        private Vector3 _selectPosition;
        private ActionSkillTargetSearchInfo _searchInfo;
        /// <summary>
        /// Both lists are created at declaration, so the constructor's AddRange calls always have a
        /// list to append to.
        /// </summary>
        private List<string> _targetObjectIDs = new List<string>();
        private List<string> _subTargetObjectIDs = new List<string>();
    }
}
