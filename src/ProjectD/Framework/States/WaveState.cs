/*
 * Five wave phases, numbered MOVE_START 0 through WAVE_END 4 in declaration order.
 */
namespace Telreto.ProjectD.Framework.States
{
    public enum WaveState
    {
        MOVE_START,
        MOVING,
        WAVE_ENTER,
        WAVE_PROGRESS,
        WAVE_END,
    }
}
