/*
 * Delegate type for an event handler with no parameters and no return value.
 */
namespace Dorlenia
{
    public delegate void VoidEvent();
}
