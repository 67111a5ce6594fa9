// The AI assistants of the 3D player (ManagersHUB.aiManager): the manager with its two prefabs, the chat panel that
// stands beside the model and the avatar's helper (chatbot messaging at the config's bot API, its voice and the
// animator), the bridge to the microphone and speech to text, and the microphone chooser.
using System.Collections.Generic;
using Dalvatro;
using Dorlenia;
using Dorlenia.UI;
using EnhancedUI.EnhancedScroller;
using FrameS;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;
using Zallevel.Unity;
using Zallevel.Unity.Audio;
using Zallevel.Unity.Audio.Stt;

namespace Host.Scenes
{
    public static class Assistants
    {
        public static AiManager Build()
        {
            var bridge = new GameObject("AiBridge").AddComponent<AiBridge>();
            bridge.voiceProcessor = bridge.gameObject.AddComponent<ZallevelVoiceProcessor>();
            bridge.speechToText = bridge.gameObject.AddComponent<ZallevelSpeechToText>();
            bridge.speechToText.VoiceProcessor = bridge.voiceProcessor;
            bridge.aiSpeaker = bridge.gameObject.AddComponent<AiMicrophone>();
            var manager = bridge.gameObject.AddComponent<AiAvatarManager_Dalvatro>();
            manager.aiBridge = bridge;
            Transform prefabs = Ui.Panel("AiPrefabs", null, false).transform;

            var panel = Ui.Add<AIPopup>("AiPanel", prefabs);
            var panel3d = panel.gameObject.AddComponent<AiPanel3D>();
            Ui.Set(panel, "headerText", panel3d.botName = Ui.Text("BotName", panel.transform));
            Ui.Set(panel, "rootPanel", panel.gameObject);
            GameObject chat = Ui.Panel("Chat", panel.transform);
            Ui.Set(Ui.Set(panel, "chatPopup", chat), "compactChatButtonsContainer", Ui.Panel("CompactChat", panel.transform, false));
            Ui.Set(panel, "chatInputField", Ui.Input("ChatInput", chat.transform));
            Ui.Set(panel, "sendMessageButtons", new List<AbstractButton> { Shared.RowButton("Send", chat.transform, panel.SendQuestionFromUI) });
            var messages = Ui.Scroll("Messages", chat.transform).gameObject.AddComponent<MessageScroller>();
            messages.aiPopup = panel;
            messages.enhancedScroller = messages.gameObject.AddComponent<EnhancedScroller>();
            messages.messageElemPrefab = Message("Message", prefabs);
            messages.sizeCalculationCell = Message("MeasuredMessage", Ui.Panel("Measure", chat.transform, false).transform);
            Ui.Set(panel, "messageScroller", messages);
            manager.aiCanvasPrefab = panel;

            // Inactive, as AbstractAiHelper.Init wakes it once the bot is set.
            var helper = new GameObject("AiHelper");
            helper.transform.SetParent(prefabs);
            helper.SetActive(false);
            var ai = helper.AddComponent<AiHelper3D_Dalvatro>();
            ai.audioPlayer = helper.AddComponent<ZallevelAudioPlayer>();
            ai.audioPlayer.audioSource = ai.audioSource = helper.AddComponent<AudioSource>();
            ai.messaging = helper.AddComponent<ZallevelMessaging>();
            ai.messaging.ApiUrl = GenericSettings<Configuration>.instance.config.aiBotApiUrl;
            ai.animationController = helper.AddComponent<AiAnimator>();
            manager.aiHelperPrefab = ai;
            Microphones(prefabs);
            return manager;
        }

        /// <summary>The microphone chooser (AudioOptions), whose choice the assistants' microphone follows.</summary>
        static void Microphones(Transform prefabs)
        {
            var options = Ui.Add<AudioOptions>("AudioOptions", null);
            Ui.Set(options, "selectedMicText", Ui.Text("Microphone", Ui.Button("MicrophoneButton", options.transform, options.ToggleDropdown).transform));
            Ui.Set(Ui.Set(options, "openArrow", Ui.Panel("OpenArrow", options.transform)), "closeArrow", Ui.Panel("CloseArrow", options.transform));
            GameObject list = Ui.Scroll("Microphones", options.transform).gameObject;
            Ui.Set(options, "dropdownContainer", list);
            var item = Ui.Add<MicrophoneItem>("MicrophoneItem", prefabs);
            foreach (string state in new[] { "Idle", "Selected" })
            {
                Button button = Ui.Button("button" + state, item.transform);
                UnityEventTools.AddPersistentListener(button.onClick, item.OnSelectMicrophone);
                Ui.Set(Ui.Set(item, "button" + state, button.gameObject), "text" + state, Ui.Text("text" + state, button.transform));
            }
            var scroller = list.AddComponent<MicrophoneScroller>();
            Ui.Set(Ui.Set(Ui.Set(scroller, "audioOptions", options), "microphoneItemPrefab", item), "enhancedScroller", list.AddComponent<EnhancedScroller>());
            Ui.Set(options, "microphoneScroller", scroller);
        }

        /// <summary>A chat line: the question's and the answer's text, each in its container.</summary>
        static MessageElem Message(string name, Transform parent)
        {
            var message = Ui.Add<MessageElem>(name, parent);
            foreach (string side in new[] { "question", "answer" })
            {
                GameObject container = Ui.Panel(side, message.transform);
                Ui.Set(Ui.Set(message, side + "Container", container), side + "Text", Ui.Text(side + "Text", container.transform));
            }
            return message;
        }
    }
}
