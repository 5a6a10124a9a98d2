/*
 * Reports a wave state change with the current and maximum wave index. Both indexes are stored as
 * given, with no check that the current one stays within the maximum.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Telreto.ProjectD.Framework.States;

    public class WaveStateChangedObjectEvent : ObjectEvent
    {
        public WaveStateChangedObjectEvent(WaveState waveState, int curWaveIndex, int maxWaveIndex)
        {
            WaveState = waveState;
            CurrentWaveIndex = curWaveIndex;
            MaxWaveIndex = maxWaveIndex;
        }

        public WaveState WaveState { get; private set; }
        public int CurrentWaveIndex { get; private set; }
        public int MaxWaveIndex { get; private set; }
    }
}
