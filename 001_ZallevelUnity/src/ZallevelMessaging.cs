/*
 * A Unity component in front of a Chatbot: Awake builds it from the inspector fields, and Start
 * loads history and, optionally, a welcome message. Each Conversate and LoadHistoryMessages call
 * runs one request on a thread-pool task. Workers never raise the message events themselves; they
 * queue actions that Update drains on the main thread, so OnSendMessage, OnReceiveMessages and
 * OnReceiveHistoryMessages handlers run there. OnStatusUpdated and OnReady are forwarded at once,
 * on whichever thread Chatbot raises them. Failures are only logged through ZallevelLogger.
 */
using Zallevel.Unity.Audio;
using Zallevel.Unity.Chat;
using Zallevel.Unity.Chat.Legacy;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using UnityEngine;
using ActionHandler = System.Action<Zallevel.Unity.ZallevelMessaging>;
using OnReceiveMessages = System.Action<Zallevel.Unity.ZallevelMessaging, System.Collections.Generic.List<Zallevel.Unity.Chat.Message>>;
using StatusHandler = System.Action<string>;

namespace Zallevel.Unity
{
    public class ZallevelMessaging : MonoBehaviour
    {
        public event ActionHandler OnReady;

        public event OnReceiveMessages OnReceiveMessages;

        public event OnReceiveMessages OnReceiveHistoryMessages;

        public event ActionHandler OnSendMessage;

        public event StatusHandler OnStatusUpdated;

        /// <summary>
        /// Use Welcome Message.
        /// </summary>
        [Tooltip("Use Welcome Message.")]
        public bool WelcomeMessage = true;

        /// <summary>
        /// Use History.
        /// </summary>
        [Tooltip("Use History.")]
        public bool UseHistory = false;

        /// <summary>
        /// The Zallevel BotId.
        /// </summary>
        [Tooltip("The Zallevel BotId.")]
        public string BotId = "";

        /// <summary>
        /// The Zallevel UserId.
        /// </summary>
        [Tooltip("The Zallevel UserId.")]
        public string UserId = "";

        /// <summary>
        /// The Zallevel Api Url.
        /// </summary>
        [Tooltip("The Zallevel Api Url.")]
        public string ApiUrl = "https://assistant.example";

        /// <summary>
        /// The Zallevel Audio Player.
        /// </summary>
        [Tooltip("The Zallevel Audio Player.")]
        public ZallevelAudioPlayer AudioPlayer = null;

        /// <summary>
        /// The Custom Game Object.
        /// </summary>
        [Tooltip("The Custom Game Object.")]
        public GameObject CustomGameObject = null;

        private Chatbot chat = null;

        /// <summary>
        /// FIFO queue filled by worker tasks and emptied by Update; being concurrent, it accepts
        /// items while Update drains it.
        /// </summary>
        private readonly ConcurrentQueue<Action> mainThreadActions = new ConcurrentQueue<Action>();

        /// <summary>
        /// Reads BotId, UserId, ApiUrl and UseHistory once, so inspector changes after Awake don't
        /// reach chat; the members that use chat rely on Awake, which Unity calls before Start.
        /// </summary>
        private void Awake()
        {
            chat = new Chatbot(ApiUrl, BotId, UserId, UseHistory);
            chat.OnStatusUpdated += OnStatusUpdateInternal;
            chat.OnReady += OnReadyInternal;
        }

        // Use this for initialization
        private void Start()
        {
            Init();
        }

        private void Init()
        {
            Task.Run(new Action(delegate {
                try
                {
                    // With the welcome message on, handlers see OnSendMessage, then the history,
                    // then the start messages, since the queue keeps that order; with it off,
                    // OnSendMessage isn't raised.
                    if (WelcomeMessage)
                    {
                        FireSendMessage();
                        List<Message> history = chat.Init();
                        FireMessages(history, OnReceiveHistoryMessages);

                        List<Message> messages = chat.GetStartMessage();
                        FireMessages(messages, OnReceiveMessages);
                    }
                    else
                    {
                        List<Message> history = chat.Init();
                        FireMessages(history, OnReceiveHistoryMessages);
                    }
                }
                catch (Exception ex)
                {
                    // Only logged; a send signal already queued still fires, so OnSendMessage may
                    // arrive with no reply after it.
                    ZallevelLogger.Log(LogLevel.Error, "Error: " + ex.Message);
                    ZallevelLogger.Log(LogLevel.Error, "Stack trace: " + ex.StackTrace);
                }
            }));
        }

        // Update is called once per frame
        private void Update()
        {
            if (!mainThreadActions.IsEmpty)
            {
                // Drains everything, including actions queued during the loop; if one throws, the
                // exception leaves Update and the rest wait for the next frame.
                while (mainThreadActions.TryDequeue(out Action mainThreadAction))
                    mainThreadAction?.Invoke();
            }
        }

        private void OnStatusUpdateInternal(string status)
        {
            OnStatusUpdated?.Invoke(status);
        }

        private void OnReadyInternal()
        {
            OnReady?.Invoke(this);
        }

        /// <summary>
        /// The action argument is the event's delegate as read at the call, so handlers added after
        /// the enqueue but before Update miss these messages.
        /// </summary>
        public void FireMessages(List<Message> messages, OnReceiveMessages action)
        {
            mainThreadActions.Enqueue(new Action(() => {
                action?.Invoke(this, messages);
            }));
        }

        public void FireSendMessage()
        {
            // Unlike FireMessages, this reads OnSendMessage when the action runs, so handlers
            // subscribed up to that frame receive it.
            mainThreadActions.Enqueue(new Action(() => {
                OnSendMessage?.Invoke(this);
            }));
        }

        /// <summary>
        /// Each call gets its own task, so two quick calls run in parallel and their replies may be
        /// queued in either order.
        /// </summary>
        public void Conversate(string text, bool dictated)
        {
            Task.Run(new Action(delegate {
                try
                {
                    FireSendMessage();
                    List<Message> messages = chat.Conversate(text, dictated);
                    FireMessages(messages, OnReceiveMessages);
                }
                catch (Exception ex)
                {
                    ZallevelLogger.Log(LogLevel.Error, "Error: " + ex.Message);
                    ZallevelLogger.Log(LogLevel.Error, "Stack trace: " + ex.StackTrace);
                }
            }));
        }

        public void Conversate(Message.SuggestionData suggestion)
        {
            Task.Run(new Action(delegate {
                try
                {
                    FireSendMessage();
                    List<Message> messages = chat.Conversate(suggestion);
                    FireMessages(messages, OnReceiveMessages);
                }
                catch (Exception ex)
                {
                    ZallevelLogger.Log(LogLevel.Error, "Error: " + ex.Message);
                    ZallevelLogger.Log(LogLevel.Error, "Stack trace: " + ex.StackTrace);
                }
            }));
        }

        public void Conversate(int intentId)
        {
            Task.Run(new Action(delegate {
                try
                {
                    FireSendMessage();
                    List<Message> messages = chat.Conversate(intentId);
                    FireMessages(messages, OnReceiveMessages);
                }
                catch (Exception ex)
                {
                    ZallevelLogger.Log(LogLevel.Error, "Error: " + ex.Message);
                    ZallevelLogger.Log(LogLevel.Error, "Stack trace: " + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// History results go to OnReceiveHistoryMessages, after an OnSendMessage signal like the
        /// other requests.
        /// </summary>
        public void LoadHistoryMessages()
        {
            Task.Run(new Action(delegate {
                try
                {
                    FireSendMessage();
                    List<Message> messages = chat.LoadHistory();
                    FireMessages(messages, OnReceiveHistoryMessages);
                }
                catch (Exception ex)
                {
                    ZallevelLogger.Log(LogLevel.Error, "Error: " + ex.Message);
                    ZallevelLogger.Log(LogLevel.Error, "Stack trace: " + ex.StackTrace);
                }
            }));
        }

        public List<Message> Messages
        {
            get
            {
                // Reads straight from chat, so it throws NullReferenceException if used before
                // Awake.
                return chat.Messages;
            }
        }

        /// <summary>
        /// Runs on the caller's thread, without the queue, and returns null after logging if
        /// Chatbot.GetBotInfo throws.
        /// </summary>
        public static BotInfo GetBotInfo(string apiUrl, string botId)
        {
            BotInfo botInfo = null;
            try
            {
                botInfo = Chatbot.GetBotInfo(apiUrl, botId);
            }
            catch (Exception ex)
            {
                ZallevelLogger.Log(LogLevel.Error, "Error: " + ex.Message);
                ZallevelLogger.Log(LogLevel.Error, "Stack trace: " + ex.StackTrace);
            }
            return botInfo;
        }
    }
}
