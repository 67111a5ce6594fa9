/*
 * Switches a waiting screen between three mutually exclusive panels in response to call events
 * from RemoteAssistanceManager: waiting, an incoming-call notification, and a notice that the
 * other user cancelled. Start subscribes to the manager's static events and OnDestroy removes the
 * same handlers. The buttons either accept the call and move to the call screen, or acknowledge
 * the cancellation and go back to waiting.
 */
using RemoteAssistance;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class AssistantWaiting : MonoBehaviour
    {
        [SerializeField] private GameObject waitingPanel;

        [SerializeField] private GameObject notificationPanel;

        [SerializeField] private GameObject otherUserCancelCallPanel;

        void Start()
        {
            RemoteAssistanceManager.OnReceivedCallNotification += NotifyAssistant;
            RemoteAssistanceManager.OnCancelCallFromOtherUser += OnCancelCallFromOtherUser;
        }

        void OnDestroy()
        {
            // The events are static, so without this they would keep calling handlers on this
            // destroyed component and its panels.
            RemoteAssistanceManager.OnReceivedCallNotification -= NotifyAssistant;
            RemoteAssistanceManager.OnCancelCallFromOtherUser -= OnCancelCallFromOtherUser;
        }

        private void NotifyAssistant()
        {
            waitingPanel.SetActive(false);
            notificationPanel.SetActive(true);
            otherUserCancelCallPanel.SetActive(false);
        }

        private void OnCancelCallFromOtherUser()
        {
            waitingPanel.SetActive(false);
            notificationPanel.SetActive(false);
            otherUserCancelCallPanel.SetActive(true);
        }

        public void AcceptCallButton()
        {
            Dorlenia.LazyCreateSingleton<RemoteAssistanceManager>.instance.AcceptIncomingCall();
            GenericSettings<Dalvatro_AppSettings>.instance.GoToAssistantCall();
        }

        public void ConfirmOtherUserCancelCall()
        {
            waitingPanel.SetActive(true);
            notificationPanel.SetActive(false);
            otherUserCancelCallPanel.SetActive(false);
        }
    }
}
