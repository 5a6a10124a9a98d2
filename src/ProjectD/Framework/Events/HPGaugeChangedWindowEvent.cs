namespace Telreto.ProjectD.Framework.Events
{
    using Models;

    /// <summary>
    /// Asks for an actor's HP gauge to be updated by ChangedValue.
    /// </summary>
    public class HPGaugeChangedWindowEvent : WindowEvent
    {
        public HPGaugeChangedWindowEvent(ActorModel actorModel, float changedValue)
        {
            ActorModel = actorModel;
            ChangedValue = changedValue;
        }

        public ActorModel ActorModel { get; private set; }
        public float ChangedValue { get; private set; }
    }
}
