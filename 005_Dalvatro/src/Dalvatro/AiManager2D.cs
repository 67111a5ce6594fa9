/*
 * Gates an AI procedure assistant on call state: while a remote-assistance call is active, any
 * open assistant is closed and its entry points (the top bar AI control and the listed UI objects)
 * are made non-interactable. InitProcedureAssistant reads the selected model's assistant settings
 * and validates the assistant ID with an asynchronous download behind a wait popup. On success it
 * instantiates the helper, wires it to the bridge and chat UI, and shows the chat popup. Showing
 * the popup subscribes to connection changes and disables the listed objects; hiding it reverses
 * both. A non-null aiHelper is what marks the assistant as open.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    using FrameS;
    using RemoteAssistance;

    public class AiManager2D : AbstractAiManager
    {
        /// <summary>
        /// Controls disabled both during a call and while the chat popup is shown; ClosePopup
        /// re-enables them.
        /// </summary>
        [SerializeField]
        private List<AiUiObject> uiObjects = new();
        public AiBridge aiBridge;
        public AbstractAiChatUI chatUI;
        public AbstractAiHelper aiHelperPrefab;
        public AbstractAiHelper aiHelper { get; private set; }
        /// <summary>
        /// Set before validation finishes. Close does nothing unless a helper exists, so after a
        /// failed or pending validation the next Init simply overwrites this value.
        /// </summary>
        private AiAssistantSettings curAssistant;

        /// <summary>
        /// Subscribes to the four call events, then applies the current call state at once instead
        /// of waiting for the first event.
        /// </summary>
        private void Awake()
        {
            RemoteAssistanceManager.OnAcceptIncomingCall += CheckAIOnRAEevents;
            RemoteAssistanceManager.OnOtherUserJoinCall += CheckAIOnRAEevents;
            RemoteAssistanceManager.OnQuitCall += CheckAIOnRAEevents;
            RemoteAssistanceManager.OnOtherUserQuitCall += CheckAIOnRAEevents;
            CheckAIOnRAEevents();
        }

        /// <summary>
        /// Also drops the connection handler, because OpenPopup leaves it subscribed while the
        /// assistant is open; removing a handler that was never added is a no-op.
        /// </summary>
        private void OnDestroy()
        {
            RemoteAssistanceManager.OnAcceptIncomingCall -= CheckAIOnRAEevents;
            RemoteAssistanceManager.OnOtherUserJoinCall -= CheckAIOnRAEevents;
            RemoteAssistanceManager.OnQuitCall -= CheckAIOnRAEevents;
            RemoteAssistanceManager.OnOtherUserQuitCall -= CheckAIOnRAEevents;
            ConnectionManager.onConnectionChange -= OnConnectionChange;
        }

        /// <summary>
        /// Recomputes from IsInCall rather than from which event fired, so the same handler serves
        /// joining, accepting and both kinds of quitting.
        /// </summary>
        private void CheckAIOnRAEevents()
        {
            bool isEnabled = !RemoteAssistanceManager.instance.IsInCall;

            if (!isEnabled)
            {
                // This must run before the loop below: ClosePopup re-enables every UI object, and
                // the loop then sets them back to match the call state.
                CloseProcedureAssistant();
            }

            // The top bar may not exist in every scene, so it is only updated when present.
            if (SingleAccessPoint<Topbar>.instanceIsValid)
            {
                SingleAccessPoint<Topbar>.instance.EnableAI(isEnabled);
            }

            uiObjects.ForEach(o => o.SetInteractable(isEnabled));
        }

        /// <summary>
        /// An already open assistant is torn down before a new one is set up.
        /// </summary>
        public override void InitProcedureAssistant()
        {
            if (curAssistant != null)
            {
                CloseProcedureAssistant();
            }

            // A null value means the selected model has no assistant, and nothing else happens.
            curAssistant = StatusHolder.instance.selectedModel.assistantSettings;
            if (curAssistant != null)
            {
                // The success path closes this wait popup after showing the chat; each failure
                // path opens an alert on the same main popup instead.
                PopupManager.mainPopup.Open("GENERIC_WAIT", PopupManager.PopupType.waiting);

                AiBotInfoDownloader validator = new AiBotInfoDownloader(curAssistant.assistantId);
                validator.successEvent += () =>
                {
                    BotInfo botInfo = validator.GetContent();
                    // A download that succeeds but yields no content is treated the same as an
                    // invalid ID.
                    if (botInfo != null)
                    {
                        Debug.Log("Bot ID found, Bot name "+ botInfo.name);

                        FrameS.User user = UserManager.instance.loggedUser;
                        // Built from a fixed prefix, the customer name and the username, so the ID
                        // depends only on the logged-in user.
                        string userId = IOUtility.StringToAlphaNum("Dalvatro" + user.customerName + user.username);

                        aiHelper = Instantiate(aiHelperPrefab);
                        aiHelper.Init(userId, curAssistant.assistantId, null, chatUI, aiBridge);

                        //SubscribeAssistantToEvents
                        bool isMicAvailable = aiBridge.SubscribeAssistantToEvents(aiHelper);
                        // The microphone control follows whatever the bridge subscription reports.
                        chatUI.SetMicrophoneEnable(isMicAvailable);

                        OpenPopup(botInfo.name, curAssistant.assistantId);
                        PopupManager.mainPopup.Close();
                    }
                    else
                    {
                        PopupManager.mainPopup.Open("INVALID_BOT_ID", PopupManager.PopupType.alert);
                    }
                };

                validator.failureEvent += (a, b) =>
                {
                    PopupManager.mainPopup.Open("INVALID_BOT_ID", PopupManager.PopupType.alert);
                };

                validator.Run();
            }
        }

        public override void CloseProcedureAssistant(bool fromPopupCloseButton = false)
        {
            if (IsAssistantOpen())
            {
                // ClosePopup runs first so the connection handler and UI state are restored. The
                // helper is then detached from the bridge before it is closed and destroyed.
                ClosePopup();

                //UnsubscribeAssistantToEvents
                aiBridge.UnsubscribeAssistantToEvents(aiHelper);

                aiHelper.Close();
                Destroy(aiHelper.gameObject);
                // Clearing the reference is what makes IsAssistantOpen return false.
                aiHelper = null;

                curAssistant = null;
            }
        }

        public override bool IsAssistantOpen()
        {
            return aiHelper != null;
        }

        private void OpenPopup(string botName, string botId)
        {
            chatUI.ShowPopup(botName, botId);
            // The connection handler stays subscribed only while the chat popup is shown.
            ConnectionManager.onConnectionChange += OnConnectionChange;
            uiObjects.ForEach(o => o.SetInteractable(false));
        }
        
        private void ClosePopup()
        {
            chatUI.HidePopup();
            ConnectionManager.onConnectionChange -= OnConnectionChange;
            uiObjects.ForEach(o => o.SetInteractable(true));
        }

        /// <summary>
        /// Only going offline acts; coming back online leaves the assistant closed.
        /// </summary>
        private void OnConnectionChange()
        {
            if (UserManager.instance.offlineMode)
            {
                CloseProcedureAssistant();
            }
        }

    }
}
