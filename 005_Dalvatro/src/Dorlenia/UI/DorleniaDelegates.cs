/*
 * Delegate type for a handler that takes one float value.
 */
namespace Dorlenia.UI
{
    public delegate void FloatEventHandler(float val);
}
