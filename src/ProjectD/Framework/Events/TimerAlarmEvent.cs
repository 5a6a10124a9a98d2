/*
 * Carries a timer alarm's type as a base event; the type is fixed at construction.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Types;

    public class TimerAlarmEvent : BaseEvent
    {
        public TimerAlarmEvent(TimerAlarmType alarmType)
        {
            AlarmType = alarmType;
        }

        public TimerAlarmType AlarmType { get; private set; }
    }
}
