// The call screen: the operator's (Dalvatro_AppSettings' call scene) loaded over home and kept across scenes
// (PersistentObject), the assistant's (assistant-call scene) on its own. The call UI on its call manager, the video
// panels (the remote one full screen on demand, a sign while the other side shares its screen), the call's buttons
// (microphone mute, loudspeaker, the other side's volume, screen share start and stop, leave), the microphone chooser,
// the chat, file sharing with the received image's viewer and the call popup.
using Dalvatro;
using Dorlenia.UI;
using EnhancedUI.EnhancedScroller;
using RemoteAssistance;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class CallScene
    {
        public const string Name = "Call";

        public static void Build(Scene scene) => Screen().AddComponent<PersistentObject>();

        public static GameObject Screen()
        {
            var root = Ui.Panel("Call", null);
            var call = root.AddComponent<RemoteAssistanceCallUI>();
            Ui.Set(call, "callManager", root.AddComponent<CallManager>());
            Ui.Set(call, "ourNameText", Ui.Text("OurName", root.transform));
            Ui.Set(call, "otherUserNameText", Ui.Text("OtherUserName", root.transform));

            GameObject normal = Ui.Panel("NormalScreen", root.transform), full = Ui.Panel("FullScreen", root.transform, false);
            RawImage remote = Ui.Add<RawImage>("RemoteVideo", normal.transform);
            Ui.Set(call, "remoteVideoImage", remote);
            Ui.Set(call, "localVideoImage", Ui.Add<RawImage>("LocalVideo", normal.transform));
            Transform buttons = Ui.Panel("CallButtons", normal.transform).transform;
            var fullScreen = root.AddComponent<FullScreenRemoteVideoRA>();
            foreach (var (field, value) in new (string, object)[] { ("fullScreenScreenContainer", full), ("normalScreenContainer", normal),
                ("textureToMove", remote.transform), ("fullScreenTextureParent", full.transform), ("normalScreenTextureParent", normal.transform),
                ("fullScreenButtonsContainer", full.transform), ("normalScreenButtonsContainer", normal.transform), ("buttons", new[] { buttons }) })
                Ui.Set(fullScreen, field, value);
            Ui.Set(call, "fullScreenRemoteVideo", fullScreen);
            Ui.Toggle("FullScreenVideo", buttons, call.SetFullScreenVideo);
            Ui.Toggle("Mute", buttons, call.SetMuted);
            Ui.Toggle("Loudspeaker", buttons, call.SetMutedLoudspeaker);
            var volume = Ui.Add<Slider>("Volume", buttons);
            volume.value = 1;
            volume.onValueChanged.AddListener(call.SetVolume);
            var screenshare = Ui.Add<ScreenshareVirtualCamera>("ScreenshareCamera", root.transform);
            Ui.Set(screenshare, "screenshareEncoder", screenshare.gameObject.AddComponent<GameViewEncoder>());
            Ui.Set(call, "screenshareVirtualCamera", screenshare);
            Ui.Button("StartScreenShare", buttons, call.StartScreenShare);
            Ui.Button("StopScreenShare", buttons, call.StopScreenShare);
            Ui.Set(call, "screenshareContainer", Ui.Panel("OtherUserScreenshare", normal.transform, false));
            Ui.Button("LeaveCall", buttons, call.LeaveCall);
            Shared.Microphones(root.transform);

            var chat = Ui.Scroll("Chat", root.transform).gameObject.AddComponent<ChatBox>();
            Ui.Set(chat, "enhancedScroller", chat.gameObject.AddComponent<EnhancedScroller>());
            Ui.Set(chat, "messagePrefab", Message("ChatMessage", Ui.Panel("Prefabs", root.transform, false).transform));
            Ui.Set(chat, "messageInSceneForCalculateHeight", Message("MeasuredMessage", chat.transform));
            Ui.Set(call, "chatBox", chat);
            Ui.Set(call, "messageInputField", Ui.Input("ChatInput", root.transform));
            Ui.Button("SendChat", root.transform, call.SendButtonPressed);

            var media = root.AddComponent<MediaManager>();
            GameObject viewer = Ui.Panel("ReceivedImage", root.transform, false);
            Ui.Set(Ui.Set(media, "imageContainer", viewer), "rawImage", Ui.Add<RawImage>("Image", viewer.transform));
            Ui.Button("CloseImage", viewer.transform, () => viewer.SetActive(false));
            Ui.Set(call, "mediaManager", media);
            Ui.Set(call, "shareFileBrowser", root.AddComponent<ShareFileBrowser>());
            Ui.Button("ShareFile", root.transform, call.ShareFile);
            Shared.Popup<PopupInstanceTMPro>(RemoteAssistanceCallUI.RA_POPUP_GUID, root.transform);
            return root;
        }

        /// <summary>A chat line, which opens its file when clicked.</summary>
        static ChatMessage Message(string name, Transform parent)
        {
            var message = Ui.Add<ChatMessage>(name, parent);
            Ui.Set(message, "messageText", Ui.Text("Text", message.transform));
            UnityEventTools.AddPersistentListener(message.gameObject.AddComponent<Button>().onClick, message.OnClick);
            return message;
        }
    }

    /// <summary>The assistant's call screen (Dalvatro_AppSettings' assistant-call scene), loaded on its own.</summary>
    public static class AssistantCallScene
    {
        public const string Name = "AssistantCall";

        public static void Build(Scene scene)
        {
            Shared.EventSystem();
            Shared.Popup<PopupInstanceTMPro>("MainPopup");
            CallScene.Screen();
        }
    }
}
