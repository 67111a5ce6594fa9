/*
 * Drives the shared popup and the scene change through the creation of a call room, in response to
 * static events on RemoteAssistanceManager. When creation starts, a waiting popup is shown. When
 * the room exists, that popup is reopened with its delete action wired to cancel the room. When
 * the other user joins, the popup closes and the app moves into the call. Handlers are added in
 * Awake and removed in OnDestroy, because static events would otherwise keep calling this
 * component after it is destroyed.
 */
using RemoteAssistance;
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    /// <summary>
    /// El componente gestiona los eventos de la llamada.
    /// </summary>
    public class CreateCallEventsHandler : MonoBehaviour
    {
        /// <summary>
        /// Passed unchanged to GoToCall when the other user joins.
        /// </summary>
        [SerializeField] private bool additiveRaWhenPossible = true;

        private void Awake()
        {
            RemoteAssistanceManager.OnStartCreatingCallRoom += StartCreatingCallRoom;
            RemoteAssistanceManager.OnCallRoomCreated += CallRoomCreated;
            RemoteAssistanceManager.OnOtherUserJoinCall += OtherUserJoinCall;
        }

        private void OnDestroy()
        {
            RemoteAssistanceManager.OnStartCreatingCallRoom -= StartCreatingCallRoom;
            RemoteAssistanceManager.OnCallRoomCreated -= CallRoomCreated;
            RemoteAssistanceManager.OnOtherUserJoinCall -= OtherUserJoinCall;
        }

        private void StartCreatingCallRoom()
        {
            PopupManager.GetPopup(RemoteAssistanceCallUI.RA_POPUP_GUID).Open("OPERATOR_CREATING_CALL", PopupManager.PopupType.waiting, false, false);
        }

        private void CallRoomCreated()
        {
            // The popup's delete action cancels the room, so dismissing the waiting popup tears
            // down the room that was just created.
            PopupManager.GetPopup(RemoteAssistanceCallUI.RA_POPUP_GUID).deleteAction += OnCancelCall;
            PopupManager.GetPopup(RemoteAssistanceCallUI.RA_POPUP_GUID).Open(
                "OPERATOR_WAITING",
                PopupManager.PopupType.waiting,
                false,
                true
            );
        }

        private void OnCancelCall()
        {
            // Remove callroom
            CallData callData = RemoteAssistanceManager.instance.CallData;
            // Cancels with whatever client id and room id the manager's CallData holds at the
            // moment of cancelling.
            RemoteAssistanceManager.instance.CancelCall(callData.OtherUserClientID, callData.RoomCallID);
        }

        private void OtherUserJoinCall()
        {

            // The popup is closed before the call is loaded, so the waiting message does not stay
            // over the call UI.
            PopupManager.GetPopup(RemoteAssistanceCallUI.RA_POPUP_GUID).Close(false);

            GenericSettings<Dalvatro_AppSettings>.instance.GoToCall(additiveRaWhenPossible);
        }

    }
}
