/*
 * Drives the chat panel for an AI assistant. It keeps the list of question and answer messages
 * that MessageScroller reads to build its rows, and it passes typed or dictated questions to the
 * inherited aiHelper. Showing the popup for a different bot id empties that list, and each write
 * or clear reloads the scroller, which then jumps to the bottom. The overridden Write, Lock/Unlock
 * and status methods copy request, speech and microphone state onto the button lists.
 * SetSpeakerStatus and SetMicrophoneStatus both switch the idle mic buttons, so whichever is
 * called last decides whether they are visible.
 */
using System;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using FrameS;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Dorlenia;
using Dorlenia.UI;
using PopupManager = Dorlenia.UI.PopupManager;

namespace Dalvatro
{
    public class AIPopup : AbstractAiChatUI
    {
        [SerializeField]
        private AbstractAiManager aiManager;
        
        [SerializeField]
        private GameObject rootPanel;
        [SerializeField]
        private GameObject compactChatButtonsContainer;
        [SerializeField]
        private TMP_Text headerText;

        [Header("Chat Area")]
        [SerializeField]
        private GameObject chatPopup;
        
        [Header("Drag Button")]
        [SerializeField]
        private List<AbstractButton> openChatButtons = new List<AbstractButton>();

        [SerializeField]
        private List<AbstractButton> closeChatButtons = new List<AbstractButton>();
        [SerializeField]
        private List<AbstractButton> closeButtons = new List<AbstractButton>();

        /// <summary>
        /// Public so MessageScroller can index it. In this class, entries are added only by
        /// WriteMessage and removed only by ClearChat.
        /// </summary>
        public List<MessageData> chatMessages = new List<MessageData>();
        [SerializeField]
        protected MessageScroller messageScroller;
        [SerializeField]
        private TMP_InputField chatInputField;
        [SerializeField]
        private List<AbstractButton> sendMessageButtons = new List<AbstractButton>();
        
        [Header("Audio Buttons")]
        [SerializeField]
        private List<AbstractButton> speakerButtons = new List<AbstractButton>();

        [SerializeField]
        private List<AbstractButton> micIdleButtons = new List<AbstractButton>();
        [SerializeField]
        private List<AbstractButton> micSelectedButtons = new List<AbstractButton>();
        
        /// <summary>
        /// Set by SetMicrophoneEnable, and nothing else here reads it.
        /// </summary>
        private bool micEnabled = true;
        

        /// <summary>
        /// Starts empty, so the first ShowPopup with a non-empty bot id clears the chat, while a
        /// first call with an empty id keeps it.
        /// </summary>
        private string lastAssistantId = "";
        
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Return) 
                || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                // Enter sends only while the chat input field is the selected object, so pressing
                // it elsewhere in the UI does nothing here.
                if (EventSystem.current.currentSelectedGameObject == chatInputField.gameObject)
                {
                    SendQuestionFromUI();
                }
            }
        }
              
        public override void ShowPopup(string botName, string botId)
        {
            // Each bot keeps its own conversation: switching to another bot id discards the
            // current messages, while reopening the same bot keeps them.
            if (botId != lastAssistantId)
            {
                ClearChat();
            
                lastAssistantId = botId;
            }

            if (string.IsNullOrEmpty(botName))
            {
                // A missing bot name falls back to the translated generic assistant title.
                headerText.text = Dorlenia.TextManager.Translate("AI_ASSISTANT");
            }
            else
            {
                headerText.text = botName;
            }

            rootPanel.SetActive(true);
            OpenCloseChat(true);
            InitButtonsStatus();
            // Selecting the input field lets the user type and press Enter at once, since Update
            // sends only from the selected field.
            EventSystem.current.SetSelectedGameObject(chatInputField.gameObject);

            // Passing null disables the send buttons even if the field still holds text, and they
            // stay disabled until OnMessageChange is next called with text.
            OnMessageChange(null);
        }

        public override void HidePopup()
        {
            rootPanel.SetActive(false);
        }

        public override void ClearChat()
        {
            chatMessages.Clear();
            messageScroller.ReloadData();
        }
        
        private void InitButtonsStatus()
        {
            micIdleButtons.ForEach(m => m.gameObject.SetActive(true));
            micSelectedButtons.ForEach(m => m.gameObject.SetActive(false));
            speakerButtons.ForEach(m => m.gameObject.SetActive(false));
        }
        
        public void ClosePopup()
        {
            // Closing goes through the manager with fromPopupCloseButton set, instead of hiding
            // rootPanel directly.
            aiManager.CloseProcedureAssistant(true);
        }
        
        public void ToggleChat()
        {
            // activeInHierarchy is also false when a parent such as rootPanel is inactive, and in
            // that case this call opens the chat.
            OpenCloseChat(!chatPopup.activeInHierarchy);
        }
        
        public void OpenCloseChat(bool open)
        {
            // The chat area and the compact button strip are shown in turn, never together, and
            // the open and close buttons follow the same switch.
            chatPopup.SetActive(open);
            compactChatButtonsContainer.SetActive(!open);
            openChatButtons.ForEach(o => o.gameObject.SetActive(!open));
            closeChatButtons.ForEach(o => o.gameObject.SetActive(open));
        }
        
        public void OnMessageChange(string message)
        {
            // Send buttons are enabled for any non-empty string. Whitespace-only text still
            // enables them, but SendQuestionFromUI then sends nothing.
            sendMessageButtons.ForEach(o => o.SetInteractable(!string.IsNullOrEmpty(message)));
        }

        public override void ToggleRecording()
        {
            // Without microphone permission, an alert is shown and recording is not toggled.
            if (!PermissionChecker.HasMicPermission())
            {
                PopupManager.GetPopup("MainPopup").Open("MIC_PERMISSION_REQUIRED", PopupManager.PopupType.alert);
                
                return;
            }
            
            base.ToggleRecording();
        }
        
        public override void SendQuestionFromUI()
        {
            var text = chatInputField.text.Trim();

            if (!string.IsNullOrWhiteSpace(text))
            {
                SendQuestion(text);
            }
            
            // Focus returns to the field whether or not anything was sent.
            UI_Utils.SetFocus(chatInputField);
        }
        
        protected override void SendQuestion(string text, bool dictated = false)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // The field is cleared only after a non-empty question has been handed to
                // aiHelper. This method does not add the question to chatMessages.
                aiHelper.ShareQuestion(text, dictated, false, true);

                chatInputField.text = "";
            }
        }

        public override void TranscriveMessage(string text, bool final)
        {
            // Partial transcripts overwrite whatever was typed. The final one is sent as dictated,
            // which also clears the field when the text is non-empty.
            chatInputField.text = text;

            if (final)
            {
                SendQuestion(text, true);
            }
        }

        public override void WriteAnswer(string text)
        {
            WriteMessage(text, false);
        }


        public override void WriteQuestion(string text)
        {
            WriteMessage(text, true);
        }

        private void WriteMessage(string text, bool isQuestion)
        {
            var messageData = new MessageData();
            messageData.isQuestion = isQuestion;
            // Text is trimmed before it is stored, so text must not be null.
            messageData.message = text.Trim();

            chatMessages.Add(messageData);
            // Each new message reloads every row and scrolls to the newest one.
            messageScroller.ReloadData();
        }

        /// <summary>
        /// Only the send, close and idle mic buttons are locked. The selected mic buttons are left
        /// unchanged.
        /// </summary>
        public override void LockSendButtons()
        {
            sendMessageButtons.ForEach(o => o.SetInteractable(false));
            
            closeButtons.ForEach(o => o.SetInteractable(false));
            micIdleButtons.ForEach(m => m.SetInteractable(false));
        }

        public override void UnlockSendButtons()
        {
            sendMessageButtons.ForEach(o => o.SetInteractable(true));
            
            closeButtons.ForEach(o => o.SetInteractable(true));
            // Unlocking makes the idle mic buttons interactable even if SetMicrophoneEnable(false)
            // was called earlier.
            micIdleButtons.ForEach(m => m.SetInteractable(true));
        }

        public override void SetSpeakerStatus(bool talking)
        {
            // While speech plays, the speaker buttons replace the idle mic buttons.
            micIdleButtons.ForEach(m => m.gameObject.SetActive(!talking));
            speakerButtons.ForEach(s => s.gameObject.SetActive(talking));
        }

        public override void SetMicrophoneStatus(bool listening)
        {
            micIdleButtons.ForEach(m => m.gameObject.SetActive(!listening));
            micSelectedButtons.ForEach(m => m.gameObject.SetActive(listening));
        }
        

        public override void SetMicrophoneEnable(bool enable)
        {
            micEnabled = enable;
            // Enabling or disabling applies to both mic button sets, the idle ones and the
            // selected ones.
            micIdleButtons.ForEach(i => i.SetInteractable(micEnabled));
            micSelectedButtons.ForEach(s => s.SetInteractable(micEnabled));
        }
    }
}
