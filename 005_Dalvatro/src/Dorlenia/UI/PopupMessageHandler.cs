/*
 * Shows each message as an alert in the popup named by popupGuid, or in GetPopup's fallback.
 */
namespace Dorlenia.UI {
    public class PopupMessageHandler : MessageHandler {
        public string popupGuid = PopupManager.MAIN_POPUP_GUID;
        
        public override void ShowMessage(string message) {
            PopupManager.GetPopup(popupGuid).Open(message);
        }
    }
}
