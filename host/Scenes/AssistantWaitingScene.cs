// The assistant's waiting screen (Dalvatro_AppSettings' assistant-waiting scene): waiting, an incoming call to accept,
// or the call the operator cancelled; the back button and the main popup.
using Dalvatro;
using Dorlenia.UI;
using UnityEngine.SceneManagement;

namespace Host.Scenes
{
    public static class AssistantWaitingScene
    {
        public const string Name = "AssistantWaiting";

        public static void Build(Scene scene)
        {
            Shared.EventSystem();
            var waiting = Ui.Add<AssistantWaiting>("AssistantWaiting", null);
            Ui.Set(waiting, "waitingPanel", Ui.Panel("Waiting", waiting.transform));
            var incoming = Ui.Panel("IncomingCall", waiting.transform, false);
            Ui.Button("AcceptCall", incoming.transform, waiting.AcceptCallButton);
            Ui.Set(waiting, "notificationPanel", incoming);
            var cancelled = Ui.Panel("CallCancelled", waiting.transform, false);
            Ui.Button("ConfirmCancelled", cancelled.transform, waiting.ConfirmOtherUserCancelCall);
            Ui.Set(waiting, "otherUserCancelCallPanel", cancelled);
            Ui.Button("Back", waiting.transform, waiting.gameObject.AddComponent<BackButtonSelectAssistance>().OnClick);
            Shared.Popup<PopupInstanceTMPro>("MainPopup");
        }
    }
}
