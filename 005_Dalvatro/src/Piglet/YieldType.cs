/*
 * Two yield results, Continue or Blocked; Continue is 0 and the default.
 */
namespace Piglet
{
    public enum YieldType
    {
        Continue,
        Blocked
    }
}
