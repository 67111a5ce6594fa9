/*
 * Five status values, with IDLE as 0 and so the default.
 */
namespace FrameS
{
    public enum StatusComponentStatus
    {
        IDLE,
        CUSTOM,
        CORRECT,
        WARNING,
        ERROR
    }
}
