/*
 * Six execution states, from ready through completed or aborted; ready is 0 and the default.
 */
namespace Dalvatro
{
    public enum ExecutionStatus
    {
        ready,
        in_progress,
        to_validate,
        to_sign,
        completed,
        aborted
    }
}
