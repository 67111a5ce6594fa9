/*
 * Adapts the RACallUI lifecycle callbacks to this app. The callbacks show messages in the popup
 * shared under RA_POPUP_GUID, which CreateCallEventsHandler also uses, and they navigate by
 * session role. As coded, WebRTCReady runs SetupCall, ConnectingToOtherUser runs Join, and
 * Connected closes the popup, restores the saved microphone and turns off local video for
 * assistant and administrator roles. Closing a call either happens at once or waits for
 * confirmation in the popup. Each role then leaves the call differently, and the server status is
 * set to DISCONNECTED. File-transfer progress, the screenshare panel, the minimized camera and
 * full-screen video are passed on to popups or to the serialized components.
 */
using System.Linq;
using FrameS;
using RemoteAssistance;
using UnityEngine;
using Dorlenia;
using Dorlenia.Services;
using Dorlenia.UI;

namespace Dalvatro
{
    public class RemoteAssistanceCallUI : RACallUI
    {
        [Header("Dalvatro")]
        [SerializeField] private TMPro.TMP_Text ourNameText;
        [SerializeField] private TMPro.TMP_Text otherUserNameText;



        [SerializeField] private UnityEngine.GameObject screenshareContainer;

        /// <summary>
        /// Abrir archivos automaticamente cuando se reciben
        /// </summary>
        [SerializeField] private bool openImmediatlyReceivedFiles;

        [SerializeField] MinimizedCameraRA minimizedCamera;
        [SerializeField] FullScreenRemoteVideoRA fullScreenRemoteVideo;

        public const string RA_POPUP_GUID = "RAMainPopup";

        protected override void Awake()
        {
            base.Awake();

            // Both names are read once at Awake, from the session user and from the manager's
            // CallData. Later changes to either are not shown.
            if (ourNameText)
                ourNameText.text = ServicesManager.Instance.dorleniaSettings.Session.user.user;

            if (otherUserNameText)
                otherUserNameText.text = RemoteAssistanceManager.instance.CallData.OtherUserClientName;

            callManager.OnFileReceived += ShowReceivedFileOnScreen;
            AudioOptions.onMicrophoneSelected += MicrophoneSelected;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The callManager is checked because it may already be destroyed when this component
            // is. The static AudioOptions event is removed unconditionally.
            if (callManager)
                callManager.OnFileReceived -= ShowReceivedFileOnScreen;

            AudioOptions.onMicrophoneSelected -= MicrophoneSelected;
        }

        protected virtual void ShowReceivedFileOnScreen(RAFile file)
        {
            // Abrimos el archivo automaticamente?
            if (openImmediatlyReceivedFiles)
            {
                mediaManager.OpenFile(file);
            }
        }

        /// <summary>
        /// The device list is refreshed before indexing. micIndex must be a valid index into
        /// Microphone.devices, or the lookup throws.
        /// </summary>
        protected virtual void MicrophoneSelected(int micIndex) {
            // Actualizar lista de microfonos
            callManager.MicrophonesManager.UpdateMicrophones();
            ChangeMicrophone(UnityEngine.Microphone.devices[micIndex]);
        }

        protected override void WebRTCReady()
        {
            Dorlenia.UI.PopupManager.GetPopup(RA_POPUP_GUID).Open("RA_INITIALIZE_CALL", Dorlenia.UI.PopupManager.PopupType.waiting, false, false);
            callManager.SetupCall();
        }

        protected override void ConnectingToOtherUser()
        {
            Dorlenia.UI.PopupManager.GetPopup(RA_POPUP_GUID).Open("RA_CONNECTING", Dorlenia.UI.PopupManager.PopupType.waiting, false, false);
            callManager.Join();
        }

        protected override void Connected()
        {
            Dorlenia.UI.PopupManager.GetPopup(RA_POPUP_GUID).Close(false);

            // Get stored mic
            string storedMic = AudioOptions.GetSaveMicrophoneName();
            // A saved microphone is applied only if it is non-empty and still among the current
            // devices. Otherwise the current microphone stays in use.
            if (!string.IsNullOrEmpty(storedMic) && UnityEngine.Microphone.devices.Contains(storedMic)) {
                ChangeMicrophone(storedMic);
            }

            // Assistant and administrator roles disable their own video and apply the change.
            // Operator, and any role not listed, keeps the media configuration as it is.
            switch (ServicesManager.Instance.dorleniaSettings.Session.role.role) {
                case "assistant":
                case "administrator":
                    callManager.MediaConfigInUse.Video = false;
                    callManager.ApplyChanges();
                    break;
                case "operator":
                    // Do nothing
                    break;
            }
        }

        protected override void StartCloseCall(bool closedBySelf)
        {
            // A call closed by this user ends at once. A call closed from the other side first
            // shows an alert, and closing waits for its ok action.
            if (closedBySelf)
            {
                CloseCall(closedBySelf);
            }
            else
            {
                PopupInstance ins = PopupManager.GetPopup(RA_POPUP_GUID);
                // The popup is shared, so the handler is registered once and removes itself when
                // it runs.
                ins.okAction -= OnCloseCallConfirmed;
                ins.okAction += OnCloseCallConfirmed;
                ins.Open("RA_CLOSE_CALL", PopupManager.PopupType.alert, false, false);
            }
        }

        private void OnCloseCallConfirmed()
        {
            PopupManager.GetPopup(RA_POPUP_GUID).okAction -= OnCloseCallConfirmed;
            CloseCall(false);
        }

        protected override void CloseCall(bool closedBySelf)
        {
            // Assistants and administrators return to the waiting screen. Operators leave the
            // websocket and unload the remote assistance scene. Any other role does not navigate,
            // but the server status below is still set for every role.
            switch (ServicesManager.Instance.dorleniaSettings.Session.role.role) {
                case "assistant":
                case "administrator":
                    GenericSettings<Dalvatro_AppSettings>.instance.GoToAssistantWaiting();
                    break;
                case "operator":
                    RemoteAssistanceManager.instance.QuitWebSocket();
                    GenericSettings<Dalvatro_AppSettings>.instance.UnloadSceneRa();
                    break;
            }

            RemoteAssistanceManager.instance.SetUserStatusOnServer(RemoteAssistance.EStatus.DISCONNECTED, null);
        }

        protected override void OnStartSelectFile()
        {
        }

        protected override void OnSuccessSelectFile(RAFile file)
        {
        }

        protected override void OnFailSelectFile(string error)
        {
            // The error string is shown directly as the popup text.
            Dorlenia.UI.PopupManager.GetPopup(RA_POPUP_GUID).Open(error, Dorlenia.UI.PopupManager.PopupType.alert, false, false);
        }

        protected override void OnStartSendFile(RAFile file)
        {
            // Opens a progress popup at 0. OnProgressSendFile then updates it, and a success or
            // failure alert replaces it.
            Dorlenia.UI.PopupManager.GetPopup(RA_POPUP_GUID).Open("RA_SENDINGFILE", Dorlenia.UI.PopupManager.PopupType.progress, true, false).SetProgress(0);
        }

        protected override void OnProgressSendFile(RAFile file, float progress)
        {
            Dorlenia.UI.PopupManager.GetPopup(RA_POPUP_GUID).SetProgress(progress);
        }

        protected override void OnSuccessSendFile(RAFile file)
        {
            Dorlenia.UI.PopupManager.GetPopup(RA_POPUP_GUID).Open("RA_SENTFILE", Dorlenia.UI.PopupManager.PopupType.alert, false, false);
        }

        protected override void OnFailSendFile(RAFile file)
        {
            // The failure message is built from a translated key with the file name as its
            // argument.
            string text = Dorlenia.TextManager.Translate("RA_FAIL_SENTFILE", file.FileName);
            Dorlenia.UI.PopupManager.GetPopup(RA_POPUP_GUID).Open(text, Dorlenia.UI.PopupManager.PopupType.alert, false, false);
        }

        protected override void OnStartReceiveScreenshare()
        {
            // The screenshare panel is optional; when it is not assigned, both screenshare
            // callbacks do nothing.
            if (screenshareContainer)
                screenshareContainer.SetActive(true);
        }

        protected override void OnStopReceiveScreenshare()
        {
            if (screenshareContainer)
                screenshareContainer.SetActive(false);
        }

        protected override void OnFailConnection()
        {
            PopupManager.GetPopup(RA_POPUP_GUID).Open("RA_CONNECTION_FAILED", PopupManager.PopupType.alert, false, false);
        }

        public void MinimizeCall() {
            minimizedCamera.StartMinimizedCamera();
        }

        public void MaximizeCall() {
            minimizedCamera.StopMinimizedCamera();
        }

        public void SetFullScreenVideo(bool setFullScreen) {
            if (setFullScreen) {
                fullScreenRemoteVideo.StartFullScreen();
            } else {
                fullScreenRemoteVideo.StopFullScreen();
            }
        }

        public void TestChangeVideo(bool isActive) {
            // Follows the same pattern as Connected: the video flag is written, and then
            // ApplyChanges is called.
            callManager.MediaConfigInUse.Video = isActive;
            callManager.ApplyChanges();
        }
    }
}
