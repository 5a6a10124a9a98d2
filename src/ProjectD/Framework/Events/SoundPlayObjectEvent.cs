/*
 * Requests a sound by ID with a delay that defaults to zero; the delay is stored as given, with no
 * check.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class SoundPlayObjectEvent : ObjectEvent
    {
        public SoundPlayObjectEvent(string soundID, float delay = 0f)
        {
            SoundID = soundID;
            Delay = delay;
        }

        public string SoundID { get; private set; }
        public float Delay { get; private set; }
    }
}
