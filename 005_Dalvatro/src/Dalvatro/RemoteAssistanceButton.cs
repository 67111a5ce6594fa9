/*
 * Home-menu entry that starts a remote assistance session. The button tracks
 * RemoteAssistanceManager call events and stays enabled only while online, with a session and not
 * in a call. A click builds the connection config from Configuration, shows a waiting popup and
 * connects. The connected and failure handlers are attached for that attempt and detach
 * themselves, then either route by session role or show the error.
 */
using RemoteAssistance;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Dorlenia;
using Dorlenia.Services;
using Dorlenia.UI;

namespace Dalvatro
{
    [RequireComponent(typeof(AbstractButton))]
    public class RemoteAssistanceButton : AbstractMenuOptionButton
    {
        [SerializeField] private TMP_Text definitionText;
        /// <summary>
        /// Passed to GoToSelectAssistant when an operator connects.
        /// </summary>
        [SerializeField] protected bool additiveRaWhenPossible = true;
        /// <summary>
        /// Hidden whenever the button is inactive.
        /// </summary>
        [SerializeField] private GameObject objectToHide;

        void Awake()
        {
            // The role text is set once, in Awake. Roles other than the three listed leave
            // definitionText as authored. Each check in the chain skips this step when a service,
            // its settings or its session is missing.
            if (definitionText && ServicesManager.Instance &&
                ServicesManager.Instance.dorleniaSettings != null &&
                ServicesManager.Instance.dorleniaSettings.Session != null)
            {
                switch (ServicesManager.Instance.dorleniaSettings.Session.role.role)
                {
                    case "operator":
                        definitionText.text = TextManager.Translate("RA_MESSAGE_OPERATOR");
                        break;
                    case "assistant":
                    case "administrator":
                        definitionText.text = TextManager.Translate("RA_MESSAGE_ASSISTANT");
                        break;
                }
            }

            // Call events are bound from Awake to OnDestroy rather than only while enabled, so the
            // button keeps up with calls that start or end while it is hidden.
            RemoteAssistanceManager.OnAcceptIncomingCall += UpdateButtonStatus;
            RemoteAssistanceManager.OnOtherUserJoinCall += UpdateButtonStatus;
            RemoteAssistanceManager.OnQuitCall += UpdateButtonStatus;
            RemoteAssistanceManager.OnOtherUserQuitCall += UpdateButtonStatus;
        }

        void OnDestroy()
        {
            RemoteAssistanceManager.OnAcceptIncomingCall -= UpdateButtonStatus;
            RemoteAssistanceManager.OnOtherUserJoinCall -= UpdateButtonStatus;
            RemoteAssistanceManager.OnQuitCall -= UpdateButtonStatus;
            RemoteAssistanceManager.OnOtherUserQuitCall -= UpdateButtonStatus;
            // Removing a handler that was never added does nothing, so these lines also cover a
            // connect attempt still pending when the button is destroyed.
            RemoteAssistanceManager.OnConnected -= OnRAConnected;
            RemoteAssistanceManager.OnFailConnectToWebSocket -= OnRAConnectionFail;
        }

        public override void UpdateButtonStatus()
        {
            // "active" means online with a session. The main button also requires that no call is
            // in progress, while the message, contact button and objectToHide follow "active"
            // alone.
            bool active = !Dorlenia.LazyCreateSingleton<FrameS.UserManager>.instance.offlineMode && ServicesManager.Instance.dorleniaSettings.Session != null;
            mainButton.SetInteractable(active && !Dorlenia.LazyCreateSingleton<RemoteAssistanceManager>.instance.IsInCall);
            if (objectToHide != null)
            {
                objectToHide.SetActive(active);
            }
            if (message != null)
            {
                message.gameObject.SetActive(active);
            }
            if (contactButton != null)
            {
                contactButton.SetActive(!active);
            }
        }

        public override void OnClick()
        {
            Debug.Log("clik on Remote Assistance...");
            // Server addresses come from Configuration, and the ICE server setting gets a "turn:"
            // scheme prepended here.
            RemoteAssistanceConfig config = new RemoteAssistanceConfig
            {
                notificationServerUri = GenericSettings<Configuration>.instance.config.ra_ws_url,
                signalingServerUri = GenericSettings<Configuration>.instance.config.ra_signaling_url,
                iceServerUri = "turn:" + GenericSettings<Configuration>.instance.config.ra_ice_server_url,
                iceServerUsername = "YOUR_TURN_USERNAME",
                iceServerPassword = "YOUR_TURN_PASSWORD",
                iceServerUri2 = "stun:stun.l.google.com:19302",
            };
            PopupManager.mainPopup.Open("RA_INITIALIZE", PopupManager.PopupType.waiting);
            Dorlenia.LazyCreateSingleton<RemoteAssistanceManager>.instance.Init(config);
            // Handlers are attached after Init and just before Connect, so the outcome of this
            // attempt reaches them.
            RemoteAssistanceManager.OnConnected += OnRAConnected;
            RemoteAssistanceManager.OnFailConnectToWebSocket += OnRAConnectionFail;
            Dorlenia.LazyCreateSingleton<RemoteAssistanceManager>.instance.Connect();
        }

        /// <summary>
        /// Unsubscribes first so later connections don't re-enter this handler, then routes by
        /// role. Operators go to assistant selection; assistants and administrators go to the
        /// waiting screen. Any other role only gets the popup closed.
        /// </summary>
        protected virtual void OnRAConnected()
        {
            RemoteAssistanceManager.OnConnected -= OnRAConnected;
            RemoteAssistanceManager.OnFailConnectToWebSocket -= OnRAConnectionFail;
            PopupManager.mainPopup.Close();
            switch (ServicesManager.Instance.dorleniaSettings.Session.role.role)
            {
                case "operator":
                    GenericSettings<Dalvatro_AppSettings>.instance.GoToSelectAssistant(additiveRaWhenPossible);
                    break;
                case "assistant":
                case "administrator":
                    GenericSettings<Dalvatro_AppSettings>.instance.GoToAssistantWaiting();
                    break;
            }
        }

        /// <summary>
        /// Detaches both handlers, like the success path, and shows the error string as the alert's
        /// message.
        /// </summary>
        protected virtual void OnRAConnectionFail(string error)
        {
            RemoteAssistanceManager.OnConnected -= OnRAConnected;
            RemoteAssistanceManager.OnFailConnectToWebSocket -= OnRAConnectionFail;
            PopupManager.mainPopup.Open(error, PopupManager.PopupType.alert);
        }
    }
}
