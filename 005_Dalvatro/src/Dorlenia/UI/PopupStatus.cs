/*
 * Two popup states; OPEN is 0, so an unset PopupStatus reads as OPEN.
 */
namespace Dorlenia.UI
{
    public enum PopupStatus
    {
        OPEN,
        CLOSED
    }
}
