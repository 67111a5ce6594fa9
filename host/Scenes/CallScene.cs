// The call screen: the operator's (Dalvatro_AppSettings' call scene) loaded over home and kept across scenes
// (PersistentObject), the assistant's (assistant-call scene) on its own. The call UI on its call manager, the video
// panels (the remote one full screen on demand), the chat, file sharing with the received image's viewer, the leave
// button and the call popup.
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
            Ui.Button("LeaveCall", buttons, call.LeaveCall);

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
