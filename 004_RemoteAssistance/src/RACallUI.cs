using Byn.Awrtc.Unity;
using Dorlenia;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RemoteAssistance
{
    /// <summary>
    /// Base for call screens. It wires CallManager and RemoteAssistanceManager events to the
    /// abstract handlers that subclasses implement.
    /// </summary>
    public abstract class RACallUI : MonoBehaviour
    {
        //UI for video
        [SerializeField]
        protected RawImage localVideoImage;
        [SerializeField]
        protected RawImage remoteVideoImage;
        [SerializeField]
        protected BaseVideoDevice screenshareVirtualCamera;


        //UI for chat
        [Space]
        [SerializeField]
        protected TMP_InputField messageInputField;
        [SerializeField]
        protected ChatBox chatBox;
        //UI for media player
        [SerializeField]
        protected BaseMediaManager mediaManager;
        [SerializeField]
        protected Texture2D noCameraTexture;

        [Space]
        [SerializeField]
        protected BaseFileBrowser shareFileBrowser;

        [Space]
        [SerializeField]
        protected CallManager callManager;


        #region Events fomr CallManager

        protected abstract void CloseCall(bool closedBySelf);
        protected abstract void Connected();
        protected abstract void ConnectingToOtherUser();
        protected abstract void WebRTCReady();


        protected abstract void OnStartSelectFile();
        protected abstract void OnSuccessSelectFile(RAFile file);
        protected abstract void OnFailSelectFile(string error);

        protected abstract void OnStartSendFile(RAFile file);
        protected abstract void OnProgressSendFile(RAFile file, float progress);
        protected abstract void OnSuccessSendFile(RAFile file);
        protected abstract void OnFailSendFile(RAFile file);

        protected abstract void OnStartReceiveScreenshare();
        protected abstract void OnStopReceiveScreenshare();

        protected abstract void OnFailConnection();

        #endregion


        /// <summary>
        /// Subclasses overriding Awake or OnDestroy must call the base, or these subscriptions are
        /// not made or not released.
        /// </summary>
        protected virtual void Awake()
        {
            //Events from CallManager
            callManager.OnSetupDoneWebRTC += WebRTCReady;
            callManager.OnStartConnectingWebRTC += ConnectingToOtherUser;
            callManager.OnConnectedWebRTC += Connected;

            callManager.OnChatMessageReceived += ShowChatMessage;
            callManager.OnFileReceived += ShowReceivedFile;
            callManager.OnProgressSendFile += OnProgressSendFile;
            callManager.OnSuccessSendFile += OnSuccessSendFile;
            callManager.OnFailSendFile += OnFailSendFile;

            callManager.OnLocalFrameReceived += UpdateLocalTexture;
            callManager.OnRemoteFrameReceived += UpdateRemoteTexture;

            callManager.OnFailConnection += OnFailConnection;

            // These events are reached through the type, not an instance, so they outlive this
            // object and must be removed in OnDestroy.
            RemoteAssistanceManager.OnGetScreenshareFromOtherUser += ReceiveScreenshareNotification;
            RemoteAssistanceManager.OnOtherUserQuitCall += OtherUserLeftCall;
        }

        protected virtual void OnDestroy()
        {
            // callManager may already be destroyed during teardown, and Unity's null check covers
            // that case.
            if (callManager)
            {
                callManager.OnSetupDoneWebRTC -= WebRTCReady;
                callManager.OnStartConnectingWebRTC -= ConnectingToOtherUser;
                callManager.OnConnectedWebRTC -= Connected;

                callManager.OnChatMessageReceived -= ShowChatMessage;
                callManager.OnFileReceived -= ShowReceivedFile;
                callManager.OnProgressSendFile -= OnProgressSendFile;
                callManager.OnSuccessSendFile -= OnSuccessSendFile;
                callManager.OnFailSendFile -= OnFailSendFile;

                callManager.OnLocalFrameReceived -= UpdateLocalTexture;
                callManager.OnRemoteFrameReceived -= UpdateRemoteTexture;

                callManager.OnFailConnection -= OnFailConnection;
            }

            // Removed unconditionally, since these subscriptions do not depend on callManager.
            RemoteAssistanceManager.OnGetScreenshareFromOtherUser -= ReceiveScreenshareNotification;
            RemoteAssistanceManager.OnOtherUserQuitCall -= OtherUserLeftCall;
        }

        /// <summary>
        /// Marks this user available on the server before the subclass closes its UI, for both
        /// local and remote hang-ups.
        /// </summary>
        protected virtual void StartCloseCall(bool closedBySelf)
        {
            LazyCreateSingleton<RemoteAssistanceManager>.instance.SetUserStatusOnServer(EStatus.available, null);
            CloseCall(closedBySelf);
        }

        /// <summary>
        /// Unlike LeaveCall, this does not call RemoteAssistanceManager.LeaveCall. Only the local
        /// call is reset.
        /// </summary>
        protected void OtherUserLeftCall()
        {
            callManager.ResetCall();
            StartCloseCall(false);
        }

        /// <summary>
        /// Called on buttonLeaveCall
        /// </summary>
        public void LeaveCall()
        {
            callManager.ResetCall();

            LazyCreateSingleton<RemoteAssistanceManager>.instance.LeaveCall();
            StartCloseCall(true);
        }

        #region Call

        /// <summary>
        /// Called from SliderVolume
        /// </summary>
        public void SetVolume(float value)
        {
            callManager.SetRemoteVolume(value);
        }

        /// <summary>
        /// Called from buttonMute to mute the microphone
        /// </summary>
        public void SetMuted(bool isMuted)
        {
            callManager.SetMute(isMuted);
        }

        /// <summary>
        /// Manage loud speaker on/off
        /// </summary>
        public void SetMutedLoudspeaker(bool isOn)
        {
            callManager.SetLoudspeakerStatus(isOn);
        }


        #endregion

        #region Chat

        public void SendButtonPressed()
        {
            string msg = messageInputField.text;
            SendMsg(msg);
        }

        /// <summary>
        /// Send the message if you press enter
        /// </summary>
        public void InputOnEndEdit()
        {
            // End-edit also fires when the field loses focus, so checking Return sends only on
            // Enter.
            if (Input.GetKey(KeyCode.Return))
            {
                string msg = messageInputField.text;
                SendMsg(msg);
                StartCoroutine(FocusInputFieldAgain());
            }
        }

        private System.Collections.IEnumerator FocusInputFieldAgain()
        {
            //Wait a frame is needed to focus the cleared input field
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            yield return null;
            messageInputField.Select();
        }

        /// <summary>
        /// Show a new message send in the chat
        /// </summary>
        public void ShowChatMessage(string msg)
        {
            if (chatBox != null)
            {
                chatBox.AddTextEntry(msg);
            }
        }

        private void ShowReceivedFile(RAFile file)
        {
            if (chatBox)
            {
                // Clicking the entry opens the file through mediaManager.
                chatBox.AddFileEntry(file.FileName, () =>
                {
                    mediaManager.OpenFile(file);
                });
            }
        }
        #endregion

        #region Video

        /// <summary>
        /// Set the frame you want to see to the image
        /// </summary>
        /// <param name="frame">Frame with available aEditor only, for image texture, or the c++ video frame on other platforms</param>
        public void UpdateLocalTexture(ProcessedFrame frame)
        {
            if (localVideoImage != null)
            {
                // A null frame fails the type check and hides the local preview.
                if (frame is ProcessedFrame processedFrame)
                {
                    if (!string.IsNullOrEmpty(processedFrame.material))
                    {
                        Debug.LogWarning("FrameProcessor returned a texture that requires a specific material. The UI is not prepared for this!");
                    }
                    localVideoImage.texture = processedFrame.texture;
                    if (!localVideoImage.gameObject.activeSelf)
                    {
                        localVideoImage.gameObject.SetActive(true);
                    }

                    //Check and re-align video if needed
                    localVideoImage.transform.localRotation = Quaternion.Euler(0, 0, processedFrame.MetaData.Rotation);
                }
                else
                {
                    //Need to destroy the texture if it is not the noCameraTexture
                    if (localVideoImage.texture != null && localVideoImage.texture != noCameraTexture)
                        Destroy(localVideoImage.texture);

                    // The local preview is hidden when there is no frame.
                    localVideoImage.texture = null;
                    localVideoImage.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    localVideoImage.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Set the frame you want to see to the image
        /// </summary>
        /// <param name="frame">Frame with available aEditor only, for image texture, or the c++ video frame on other platforms</param>
        public void UpdateRemoteTexture(ProcessedFrame frame)
        {
            if (remoteVideoImage != null)
            {
                if (frame is ProcessedFrame processedFrame)
                {
                    if (!string.IsNullOrEmpty(processedFrame.material))
                    {
                        Debug.LogWarning("FrameProcessor returned a texture that requires a specific material. The UI is not prepared for this!");
                    }
                    remoteVideoImage.texture = processedFrame.texture;

                    //Check and re-align video if needed
                    remoteVideoImage.transform.localRotation = Quaternion.Euler(0, 0, processedFrame.MetaData.Rotation * -1);
                }
                else
                {
                    //Need to destroy the texture if it is not the noCameraTexture
                    if (remoteVideoImage.texture != null && remoteVideoImage.texture != noCameraTexture)
                        Destroy(remoteVideoImage.texture);

                    // Unlike the local preview, the remote image stays visible with
                    // noCameraTexture and its default material.
                    remoteVideoImage.texture = noCameraTexture;
                    remoteVideoImage.material = remoteVideoImage.defaultMaterial;
                    remoteVideoImage.transform.localRotation = Quaternion.Euler(0, 0, 0);
                }
            }
        }

        public void SendMsg(string msg)
        {
            // Whitespace-only text is not sent. A sent message clears and refocuses the field.
            if (string.IsNullOrEmpty(msg) || string.IsNullOrWhiteSpace(msg)) return;
            ShowChatMessage(msg);
            callManager.Send(msg);
            messageInputField.text = "";
            messageInputField.Select();
        }

        /// <summary>
        /// Called from button in UI to start sharing your screen and camera
        /// </summary>
        public void StartScreenShare()
        {
            // The virtual camera switches before the other user is notified.
            screenshareVirtualCamera.StartUseVideoDevice(callManager);
            LazyCreateSingleton<RemoteAssistanceManager>.instance.Screenshare(true);
        }

        /// <summary>
        /// Called from button in UI to stop sharing your screen and camera
        /// </summary>
        public void StopScreenShare()
        {
            screenshareVirtualCamera.StopUseVideoDevice(callManager);
            LazyCreateSingleton<RemoteAssistanceManager>.instance.Screenshare(false);
        }

        /// <summary>
        /// Manage received notification regarding screenshare
        /// </summary>
        private void ReceiveScreenshareNotification(NotificationScreenshare screenshareNotification)
        {
            // Only the statuses "start" and "stop" are handled, and anything else is ignored.
            if (screenshareNotification.status == "start")
            {
                OnStartReceiveScreenshare();
            }
            else if (screenshareNotification.status == "stop")
            {
                OnStopReceiveScreenshare();
            }
        }
        #endregion

        #region File

        /// <summary>
        /// Start the process of sharing files
        /// </summary>
        public void ShareFile()
        {
            OnStartSelectFile();
            //Select the file to send using the file browser plugged
            shareFileBrowser.SelectFileToShare((file) =>
            {
                // The selected file is sent before OnSuccessSelectFile is raised.
                SendFile(file);
                OnSuccessSelectFile(file);
            }, OnFailSelectFile);
        }

        public void SendFile(RAFile file)
        {
            //Show it like you got the file
            OnStartSendFile(file);
            ShowReceivedFile(file);
            // Progress and outcome come back through OnProgressSendFile, OnSuccessSendFile and
            // OnFailSendFile.
            callManager.Send(file);
        }
        #endregion

        #region Microphone
        /// <summary>
        /// Change microphone in use from microphoneManager
        /// </summary>
        /// <param name="microphoneName">Microphone name</param>
        public void ChangeMicrophone(string microphoneName)
        {
            // With any other media config, nothing changes.
            if (callManager.MediaConfigInUse is Byn.Awrtc.Native.NativeMediaConfig nativeMediaConfig)
            {
                string oldName = nativeMediaConfig.AudioDeviceName;
                // The old device is released before the new one is opened. ApplyChanges runs last
                // so the call picks up the new AudioDeviceName.
                callManager.MicrophonesManager.StopUseMicrophone(oldName);
                callManager.MicrophonesManager.StartUseMicrophone(microphoneName);
                nativeMediaConfig.AudioDeviceName = microphoneName;
                callManager.ApplyChanges();
            }
        }
        #endregion
    }
}
