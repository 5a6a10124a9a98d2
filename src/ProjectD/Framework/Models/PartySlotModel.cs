/*
 * Holds one party slot's mapped state ID and three vectors; "init_pos" and "init_dir" are exposed
 * as the current position and direction. Defaults are "RESTING" and zero vectors, and
 * InitTestValues overwrites all four fields directly without mapping.
 */
using Telreto.ObjectMapper;

using Telreto.ProjectD.Framework.Types;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class PartySlotModel
    {
        [MappingField("state_id", MappingFieldOption.Required)]
        private string _stateID = "RESTING";
        public string StateID => _stateID;

        [MappingField("init_pos"/*InitialPosition*/, MappingFieldOption.Required)]
        private Vector3 _curPos = Vector3.zero;
        public Vector3 CurrentPosition => _curPos;

        [MappingField("init_dir"/*InitialDirection*/, MappingFieldOption.Required)]
        private Vector3 _curDir = Vector3.zero;
        public Vector3 CurrentDirection => _curDir;

        // 이것이 진짜 위치
        [MappingField("rel_pos"/*RelativePosition*/, MappingFieldOption.Required)]
        private Vector3 _relPos = Vector3.zero;
        public Vector3 RelativePosition => _relPos;

        /// <summary>
        /// The Vector3 defaults use new Vector3() because a default parameter must be a
        /// compile-time constant and Vector3.zero is not; both give (0,0,0).
        /// </summary>
        public void InitTestValues(string stateID = "RESTING"
            , Vector3 currentPosition = new Vector3()
            , Vector3 currentDirection = new Vector3()
            , Vector3 relativePosition = new Vector3())
        {
            _stateID = stateID;
            _curDir = currentDirection;
            _curPos = currentPosition;
            _relPos = relativePosition;
        }
    }
}
