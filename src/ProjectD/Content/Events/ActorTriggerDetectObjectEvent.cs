using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Content.Events
{
    /// <summary>
    /// 액터의 트리거가 다른 객체를 탐지했을 때 던지는 이벤트
    /// </summary>
    public class ActorTriggerDetectObjectEvent : ObjectEvent
    {
        /// <summary>
        /// ActorTriggerDetectObjectEvent 생성자
        /// </summary>
        /// <param name="objectID">이벤트를 받을 액터가 들어간 객체 ID</param>
        /// <param name="detectObjID">탐지된 객체 아이디</param>
        /// <param name="triggerType">이벤트 타입</param>
        public ActorTriggerDetectObjectEvent(
            string objectID,
            string detectObjID,
            TriggerType triggerType)
        {
            // The trigger type travels with the event so a receiver can tell which trigger fired.
            ObjectID = objectID;
            DetectObjectID = detectObjID;
            TriggerType = triggerType;
        }

        public string ObjectID { get; private set; }
        public string DetectObjectID { get; private set; }
        public TriggerType TriggerType { get; private set; }
    }
}
