/*
 * Two command directions; Forward is 0 and so the default.
 */
namespace Dorlenia.DorleniaCommand
{
    public enum DorleniaCommandDirection
    {
        Forward,
        Backward
    }
}
