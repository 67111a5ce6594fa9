// The AI assistants of the 3D player (ManagersHUB.aiManager): the manager with its two prefabs, the chat panel that
// stands beside the model and the avatar's helper (chatbot messaging at the config's bot API, its voice and the
// animator), the bridge to the microphone and speech to text, and the microphone chooser; and the home pages' assistant
// of the selected model (AiManager2D) with the same bridge, panel and helper.
using System.Collections.Generic;
using Dalvatro;
using Dorlenia;
using Dorlenia.UI;
using EnhancedUI.EnhancedScroller;
using FrameS;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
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
            AiBridge bridge = Bridge();
            var manager = bridge.gameObject.AddComponent<AiAvatarManager_Dalvatro>();
            manager.aiBridge = bridge;
            Transform prefabs = Ui.Panel("AiPrefabs", null, false).transform;
            AIPopup panel = Panel(prefabs, null);
            panel.gameObject.AddComponent<AiPanel3D>().botName = panel.transform.Find("BotName").GetComponent<TMP_Text>();
            manager.aiCanvasPrefab = panel;
            var ai = Helper<AiHelper3D_Dalvatro>(prefabs);
            ai.animationController = ai.gameObject.AddComponent<AiAnimator>();
            manager.aiHelperPrefab = ai;
            Shared.Microphones(null);
            return manager;
        }

        /// <summary>The selected model's own assistant on the home pages (AiManager2D, which the top bar's AI button
        /// opens): its bridge, its chat panel, hidden until opened, and its helper, with no avatar.</summary>
        public static AiManager2D Build2D()
        {
            AiBridge bridge = Bridge();
            var manager = bridge.gameObject.AddComponent<AiManager2D>();
            manager.aiBridge = bridge;
            AIPopup panel = Panel(null, manager, false);
            Ui.Set(panel.gameObject.AddComponent<AiPopupTopBarIntegration>(), "aiManager", manager);
            manager.chatUI = panel;
            manager.aiHelperPrefab = Helper<AbstractAiHelper>(null);
            return manager;
        }

        /// <summary>The bridge to the microphone and speech to text.</summary>
        static AiBridge Bridge()
        {
            var bridge = new GameObject("AiBridge").AddComponent<AiBridge>();
            bridge.voiceProcessor = bridge.gameObject.AddComponent<ZallevelVoiceProcessor>();
            bridge.speechToText = bridge.gameObject.AddComponent<ZallevelSpeechToText>();
            bridge.speechToText.VoiceProcessor = bridge.voiceProcessor;
            bridge.aiSpeaker = bridge.gameObject.AddComponent<AiMicrophone>();
            return bridge;
        }

        /// <summary>The chat panel: the bot's name, the chat (input, send, messages) or its compact form, the buttons
        /// that open and close the chat, the microphone's (idle, listening) and the speaker's, and, where a manager
        /// owns the assistant, the button that closes it.</summary>
        static AIPopup Panel(Transform parent, AbstractAiManager manager, bool active = true)
        {
            var panel = Ui.Add<AIPopup>("AiPanel", parent, active);
            Ui.Set(Ui.Set(panel, "aiManager", manager), "headerText", Ui.Text("BotName", panel.transform));
            Ui.Set(panel, "rootPanel", panel.gameObject);
            GameObject chat = Ui.Panel("Chat", panel.transform);
            Ui.Set(Ui.Set(panel, "chatPopup", chat), "compactChatButtonsContainer", Ui.Panel("CompactChat", panel.transform, false));
            TMP_InputField input = Ui.Input("ChatInput", chat.transform);
            UnityEventTools.AddPersistentListener(input.onValueChanged, panel.OnMessageChange);
            Ui.Set(panel, "chatInputField", input);
            Ui.Set(panel, "sendMessageButtons", new List<AbstractButton> { Shared.RowButton("Send", chat.transform, panel.SendQuestionFromUI) });
            foreach (var (field, name, onClick, shown) in new (string, string, UnityAction, bool)[] {
                ("openChatButtons", "OpenChat", panel.ToggleChat, false), ("closeChatButtons", "CloseChat", panel.ToggleChat, true),
                ("micIdleButtons", "MicIdle", panel.ToggleRecording, true), ("micSelectedButtons", "MicSelected", panel.StopRecording, false),
                ("speakerButtons", "Speaker", panel.StopSpeaker, false), ("closeButtons", "CloseAssistant", panel.ClosePopup, manager != null) })
            {
                UnityCanvasButton button = Shared.RowButton(name, panel.transform, onClick);
                button.gameObject.SetActive(shown);
                Ui.Set(panel, field, new List<AbstractButton> { button });
            }
            var messages = Ui.Scroll("Messages", chat.transform).gameObject.AddComponent<MessageScroller>();
            messages.aiPopup = panel;
            messages.enhancedScroller = messages.gameObject.AddComponent<EnhancedScroller>();
            messages.messageElemPrefab = Message("Message", Ui.Panel("Templates", panel.transform, false).transform);
            messages.sizeCalculationCell = Message("MeasuredMessage", Ui.Panel("Measure", chat.transform, false).transform);
            Ui.Set(panel, "messageScroller", messages);
            return panel;
        }

        /// <summary>The assistant's helper, inactive, as AbstractAiHelper.Init wakes it once the bot is set: chatbot
        /// messaging at the config's bot API and its voice.</summary>
        static T Helper<T>(Transform parent) where T : AbstractAiHelper
        {
            var helper = new GameObject("AiHelper");
            helper.transform.SetParent(parent);
            helper.SetActive(false);
            var ai = helper.AddComponent<T>();
            ai.audioPlayer = helper.AddComponent<ZallevelAudioPlayer>();
            ai.audioPlayer.audioSource = ai.audioSource = helper.AddComponent<AudioSource>();
            ai.messaging = helper.AddComponent<ZallevelMessaging>();
            ai.messaging.ApiUrl = GenericSettings<Configuration>.instance.config.aiBotApiUrl;
            return ai;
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
