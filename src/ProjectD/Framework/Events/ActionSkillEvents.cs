/*
 * Event payloads for the action-skill lifecycle: selection and area selection, emphasis start,
 * progress and end, triggering, playing, damage, explosion, cancellation and end. The classes are
 * split between the ObjectEvent and WindowEvent bases. Every class except
 * ActionSkillResetWindowEvent implements IActionSkillEvent and carries the acting object's ID and
 * a skill ID. All values are set in constructors, and no property has a public setter.
 */
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Interfaces;

namespace Telreto.ProjectD.Framework.Events
{
    /// <summary>
    /// Raised for a ground-area choice: carries the ground point plus primary and secondary target
    /// IDs.
    /// </summary>
    public class ActionSkillAreaSelectObjectEvent : ObjectEvent, IActionSkillEvent
    {
        private string _objectID;
        private string _actionSkillID;
        private Vector3 _groundPosition;

        /// <summary>
        /// Created at construction and filled by copying, so these properties never return null and
        /// later edits to the caller's lists don't show here. The returned lists are still mutable.
        /// </summary>
        private List<string> _targetObjectIDs = new List<string>();
        private List<string> _subTargetObjectIDs = new List<string>();

        /// <summary>
        /// targetObjectIDs is required, since AddRange throws ArgumentNullException on null; a null
        /// or omitted subTargetObjectIDs leaves SubTargetObjectIDs empty.
        /// </summary>
        public ActionSkillAreaSelectObjectEvent(string objectID, string actionSkillID, Vector3 groundPos, List<string> targetObjectIDs, List<string> subTargetObjectIDs = null)
        {
            _objectID = objectID;
            _actionSkillID = actionSkillID;
            _groundPosition = groundPos;
            _targetObjectIDs.AddRange(targetObjectIDs);

            if(subTargetObjectIDs != null)
                { _subTargetObjectIDs.AddRange(subTargetObjectIDs); }

        }

        public string ObjectID                 => _objectID;
        public string ActionSkillID            => _actionSkillID;
        public Vector3 GroundPosition          => _groundPosition;
        public List<string> TargetObjectIDs    => _targetObjectIDs;
        public List<string> SubTargetObjectIDs => _subTargetObjectIDs;
    }

    public class ActionSkillCancelObjectEvent : ObjectEvent, IActionSkillEvent
    {
        private string _objectID;
        private string _actionSkillID;

        public ActionSkillCancelObjectEvent(string objectID, string actionSkillID)
        {
            _objectID = objectID;
            _actionSkillID = actionSkillID;

            // The two-argument constructor always leaves NoPenalty false.
            NoPenalty = false;
        }
        /// <summary>
        /// Same as the constructor above, but lets the caller set NoPenalty.
        /// </summary>
        public ActionSkillCancelObjectEvent(string objectID, string actionSkillID, bool noPenalty)
        {
            _objectID = objectID;
            _actionSkillID = actionSkillID;

            NoPenalty = noPenalty;
        }

        public string ObjectID => _objectID;
        public string ActionSkillID  => _actionSkillID;

        public bool NoPenalty { get; private set; }
    }

    /// <summary>
    /// Pairs the acting object and skill with one target ID and the DamageModel for that target.
    /// </summary>
    public class ActionSkillDamageObjectEvent : ObjectEvent, IActionSkillEvent
    {// Doing Damage
        private string _objectID;
        private string _actionSkillID;

        public ActionSkillDamageObjectEvent(string objectID, string actionSkillID, string targetObjectID, DamageModel damageModel)
        {
            _objectID = objectID;
            _actionSkillID = actionSkillID;
            TargetObjectID = targetObjectID;
            DamageModel = damageModel;
        }

        public string ObjectID      => _objectID;
        public string ActionSkillID => _actionSkillID;
        public string TargetObjectID { get; private set; }
        public DamageModel DamageModel { get; private set; }
    }

    /// <summary>
    /// Start, progress and end emphasis events share the object ID, skill ID and
    /// ActionSkillPlayInfo; only the start event adds search info, a face ID and an emphasis ID.
    /// </summary>
    public class ActionSkillEmphasisEndEvent : ObjectEvent, IActionSkillEvent
    {
        public ActionSkillEmphasisEndEvent(string objectId, string actionSkillId, ActionSkillModel.ActionSkillPlayInfo playInfo) 
        {
            ObjectID = objectId;
            ActionSkillPlayInfo = playInfo;
            ActionSkillID = actionSkillId;
        }

        public string ObjectID { get; private set; }
        public ActionSkillModel.ActionSkillPlayInfo ActionSkillPlayInfo { get; private set; }
        public string ActionSkillID { get; private set; }
    }

    /// <summary>
    /// Same shape as the emphasis end event.
    /// </summary>
    public class ActionSkillEmphasisProgressEvent : ObjectEvent, IActionSkillEvent
    {
        public ActionSkillEmphasisProgressEvent(string objectId, string actionSkillId, ActionSkillModel.ActionSkillPlayInfo playInfo) 
        {
            ObjectID = objectId;
            ActionSkillPlayInfo = playInfo;
            ActionSkillID = actionSkillId;
        }

        public string ObjectID { get; private set; }
        public ActionSkillModel.ActionSkillPlayInfo ActionSkillPlayInfo { get; private set; }
        public string ActionSkillID { get; private set; }
    }

    /// <summary>
    /// The only emphasis event that also carries the target search info and the face and emphasis
    /// IDs.
    /// </summary>
    public class ActionSkillEmphasisStartEvent : ObjectEvent, IActionSkillEvent
    {
        public ActionSkillEmphasisStartEvent(string objectId, string actionSkillId, ActionSkillModel.ActionSkillTargetSearchInfo searchInfo, ActionSkillModel.ActionSkillPlayInfo playInfo, string faceId, string emphasisID) 
        {
            ObjectID = objectId;
            ActionSkillPlayInfo = playInfo;
            SearchInfo = searchInfo;
            ActionSkillID = actionSkillId;
            FaceID = faceId;
            EmphasisID = emphasisID;
        }

        public string ObjectID { get; private set; }
        public ActionSkillModel.ActionSkillPlayInfo ActionSkillPlayInfo { get; private set; }
        public string ActionSkillID { get; private set; }
        public string FaceID { get; private set; }
        public string EmphasisID { get; private set; }
        public ActionSkillModel.ActionSkillTargetSearchInfo SearchInfo { get; private set; }
    }

    /// <summary>
    /// Object-channel end of a skill; ActionSkillEndWindowEvent below carries the same two IDs for
    /// the window channel.
    /// </summary>
    public class ActionSkillEndObjectEvent : ObjectEvent, IActionSkillEvent
    {
        private string _objectID;
        private string _actionSkillID;

        public ActionSkillEndObjectEvent(string objectID, string actionSkillID)
        {
            _objectID = objectID;
            _actionSkillID = actionSkillID;
        }

        public string ObjectID => _objectID;
        public string ActionSkillID => _actionSkillID;
    }

    public class ActionSkillEndWindowEvent : WindowEvent, IActionSkillEvent
    {
        private string _objectID;
        private string _actionSkillID;

        public ActionSkillEndWindowEvent(string objectID, string actionSkillID)
        {
            _objectID = objectID;
            _actionSkillID = actionSkillID;
        }

        public string ObjectID => _objectID;
        public string ActionSkillID => _actionSkillID;
    }

    public class ActionSkillExplosionEvent : ObjectEvent, IActionSkillEvent
    {
        public ActionSkillExplosionEvent(string objectId, string actionSkillId)
        {
            ObjectID = objectId;
            ActionSkillID = actionSkillId;
        }

        public string ObjectID { get; private set; }
        public string ActionSkillID { get; private set; }
    }

    /// <summary>
    /// Carries the skill's elemental type and whether the landscape overlay should play;
    /// ActionSkillOverlayWindowEvent has the same shape.
    /// </summary>
    public class ActionSkillOnPlayingWindowEvent : WindowEvent, IActionSkillEvent
    {
        private string _objectID;
        private string _actionSkillID;

        public ActionSkillOnPlayingWindowEvent(string objectID, string actionSkillID, ElementalType elementalType, bool isPlayLandscapeOverlay)
        {
            _objectID = objectID;
            _actionSkillID = actionSkillID;
            ElementalType = elementalType;
            IsPlayLandscapeOverlay = isPlayLandscapeOverlay;
        }

        public string ObjectID => _objectID;
        public string ActionSkillID => _actionSkillID;
        public ElementalType ElementalType { get; private set; }
        public bool IsPlayLandscapeOverlay { get; private set; }
    }

    public class ActionSkillOverlayWindowEvent : WindowEvent, IActionSkillEvent
    {
        private string _objectID;
        private string _actionSkillID;

        public ActionSkillOverlayWindowEvent(string objectID, string actionSkillID, ElementalType elementalType, bool isPlayLandscapeOverlay)
        {
            _objectID = objectID;
            _actionSkillID = actionSkillID;
            ElementalType = elementalType;
            IsPlayLandscapeOverlay = isPlayLandscapeOverlay;
        }

        public string ObjectID => _objectID;
        public string ActionSkillID => _actionSkillID;
        public ElementalType ElementalType { get; private set; }
        public bool IsPlayLandscapeOverlay { get; private set; }
    }
    /// <summary>
    /// Names an object and a trigger type rather than a specific skill, so ActionSkillID is always
    /// string.Empty.
    /// </summary>
    public class ActionSkillTriggerObjectEvent : ObjectEvent, IActionSkillEvent
    {
        private string _objectID;
        private ActionSkillTriggerType _playTriggerType;

        public ActionSkillTriggerObjectEvent(string objectID, ActionSkillTriggerType playTriggerType)
        {
            _objectID = objectID;
            _playTriggerType = playTriggerType;
        }

        public string ObjectID  => _objectID;
        public string ActionSkillID => string.Empty;
        public ActionSkillTriggerType PlayTriggerType => _playTriggerType;

    }
    public class ActionSkillPlayedObjectEvent : ObjectEvent, IActionSkillEvent
    {
        /// <summary>
        /// These defaults are always overwritten by the only constructor, so a null argument stays
        /// null.
        /// </summary>
        private bool _isHumanTeam = false;
        private string _objectID = string.Empty;
        private string _actionSkillID = string.Empty;

        public ActionSkillPlayedObjectEvent(string objectID, bool isHumanTeam, string actionSkillID)
        {
            _objectID = objectID;
            _isHumanTeam = isHumanTeam;
            _actionSkillID = actionSkillID;
        }

        public string ObjectID => _objectID;
        public string ActionSkillID => _actionSkillID;
        public bool IsHumanTeam => _isHumanTeam;
    }
    /// <summary>
    /// Not an IActionSkillEvent; it carries only the target, and the constructor's ObjectID
    /// parameter is stored as TargetObjID.
    /// </summary>
    public class ActionSkillResetWindowEvent : WindowEvent
    {
        public ActionSkillResetWindowEvent(string ObjectID)
        {
            TargetObjID = ObjectID;
        }

        public string TargetObjID{ get; private set; }
    }
    /// <summary>
    /// Captures the object's position and the skill's target search info at the moment of
    /// selection.
    /// </summary>
    public class ActionSkillSelectedObjectEvent : ObjectEvent, IActionSkillEvent
    {
        private string _objectID;
        private string _actionSkillID;

        public ActionSkillSelectedObjectEvent(string objectID, string actionSkillID, Vector3 objectPos, ActionSkillModel.ActionSkillTargetSearchInfo searchInfo)
        {
            _objectID = objectID;
            _actionSkillID = actionSkillID;
            ObjectPos = objectPos;
            SearchInfo = searchInfo;
        }

        public string ObjectID => _objectID;
        public string ActionSkillID => _actionSkillID;
        public ActionSkillModel.ActionSkillTargetSearchInfo SearchInfo { get; private set; }
        public Vector3 ObjectPos { get; private set; }
    }
}
