/*
 * Shared hub between the Zallevel voice components and the chat helpers. Awake turns on Zallevel
 * debug logging and forwards only its warnings and errors to the Unity console, and Start
 * initialises the microphone and subscribes to voice-processor and speech-to-text events. Each
 * helper registers through SubscribeAssistantToEvents, which also counts users of the one voice
 * processor. Message and playback events are routed back to a helper by calling GetComponent on
 * the messaging object that raised them. Speech events go to currentHelper, which the helper's
 * ToggleRecording or StopRecording sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zallevel.Unity;
using Zallevel.Unity.Audio;
using Zallevel.Unity.Audio.Stt;
using Zallevel.Unity.Chat;
using UnityEngine;
using Dorlenia;

namespace FrameS
{
    /// <summary>
    /// Shared hub between the Zallevel voice and speech-to-text components and the helpers; speech
    /// events go to currentHelper, message events to the helper on the sending messaging object.
    /// </summary>
    public class AiBridge : MonoBehaviour
    {
        [Header("Zallevel DLL"), SerializeField]
        public ZallevelVoiceProcessor voiceProcessor;
        [SerializeField]
        public ZallevelSpeechToText speechToText;
        
        [Header("Audio"), SerializeField]
        public AiMicrophone aiSpeaker;
        [SerializeField]
        public AudioClip micIn;
        [SerializeField]
        public AudioClip micOut;

        [Header("Assistants")]
        public AbstractAiHelper currentHelper;

        /// <summary>
        /// Number of subscribe calls minus unsubscribe calls; recording stops when it falls to
        /// zero.
        /// </summary>
        private int voiceProcessorUsers;

        void Awake()
        {
            ZallevelLogger.Enabled = true;
            ZallevelLogger.Level = LogLevel.Debug;
            ZallevelLogger.OnReceiveLog += OnReceiveLog;
        }

        void OnDestroy()
        {
            ZallevelLogger.OnReceiveLog -= OnReceiveLog;
        }

        void Start()
        {
            aiSpeaker.Init(voiceProcessor);
            voiceProcessor.OnRecordingStart += OnRecordingStart;
            voiceProcessor.OnRecordingStop += OnRecordingStop;
            voiceProcessor.OnDeviceChanged += OnDeviceChanged;
            voiceProcessor.OnFrameCaptured += OnFrameCaptured;
            speechToText.OnStatusUpdated += OnStatusUpdate;
            speechToText.OnRecognitionStart += OnSttRecognitionStart;
            speechToText.OnRecognitionStop += OnSttRecognitionStop;
            speechToText.OnTranscriptionResult += OnTranscriptionResult;
        }

        /// <summary>
        /// Returns false when recording was not already running and the current device is not in
        /// Microphone.devices. The user count still rises and the helper's events are still
        /// subscribed in that case.
        /// </summary>
        public bool SubscribeAssistantToEvents(AbstractAiHelper helper)
        {
            bool ret = StartVoiceProcessor();
            helper.messaging.OnReceiveMessages += OnReceiveMessages;
            helper.messaging.OnSendMessage += OnSendMessage;
            helper.messaging.OnReady += OnReady;
            helper.messaging.OnReceiveHistoryMessages += OnReceiveHistoryMessages;
            helper.messaging.OnStatusUpdated += OnStatusUpdate;
            helper.audioPlayer.OnPlayMessage += OnPlayMessage;
            return ret;
        }

        /// <summary>
        /// currentHelper is cleared only when it is this helper, so other helpers' speech routing
        /// is untouched.
        /// </summary>
        public void UnsubscribeAssistantToEvents(AbstractAiHelper helper)
        {
            StopVoiceProcessor();
            helper.messaging.OnReceiveMessages -= OnReceiveMessages;
            helper.messaging.OnSendMessage -= OnSendMessage;
            helper.messaging.OnReady -= OnReady;
            helper.messaging.OnReceiveHistoryMessages -= OnReceiveHistoryMessages;
            helper.messaging.OnStatusUpdated -= OnStatusUpdate;
            helper.audioPlayer.OnPlayMessage -= OnPlayMessage;
            if (currentHelper == helper)
            {
                currentHelper = null;
            }
        }

        void OnReady(ZallevelMessaging messaging)
        {
            Debug.Log("AiBridge: Bot ready: " + messaging.BotId);
        }

        void OnReceiveLog(LogEntity log)
        {
            string text = "AiBridge: LOGGER: " + log;
            // Log entries below Warning are dropped here.
            if (log.Level == LogLevel.Error)
            {
                Debug.LogError(text);
            }
            else if (log.Level == LogLevel.Warning)
            {
                Debug.LogWarning(text);
            }
        }

        void OnStatusUpdate(string status)
        {
            Debug.Log("AiBridge: STATUS: " + status);
        }

        void OnRecordingStart() 
        {
        }

        void OnRecordingStop() 
        {
        }

        void OnDeviceChanged()
        {
            Debug.Log("AiBridge: Device Changed");
        }

        void OnFrameCaptured(short[] obj)
        {
        }

		void OnSttRecognitionStart()
		{
            // The spoken answer is stopped when the user starts talking, and the micIn cue plays.
            // The ?. skips only a null currentHelper; its audioSource and aiCanvas are used
            // directly.
            currentHelper?.audioPlayer.StopPlay();
            currentHelper?.audioSource.PlayOneShot(micIn);
            currentHelper?.aiCanvas.SetMicrophoneStatus(true);
		}

		void OnSttRecognitionStop()
		{
            currentHelper?.audioSource.PlayOneShot(micOut);
            currentHelper?.aiCanvas.SetMicrophoneStatus(false);
        }

		void OnTranscriptionResult(string text, bool final)
		{
            // Every transcription result goes to the panel together with its final flag.
            currentHelper?.aiCanvas.TranscriveMessage(text, final);
        }

        void OnPlayMessage(ZallevelMessaging zallevel, Message message)
        {
			DebugMessage(message);
			if (message != null && !string.IsNullOrEmpty(message.Text))
            {
                // The helper must sit on the same GameObject as the messaging object that raised
                // the event, or the message is not shown or lip-synced.
                AbstractAiHelper helper = zallevel.GetComponent<AbstractAiHelper>();
                if(helper != null)
                {
                    helper.animationController?.StartLipAnimation(helper.audioSource, message);
                    // The answer's HTML is converted for TextMesh before it is written, while lip
                    // sync runs on the helper's own audioSource.
                    helper.aiCanvas?.WriteAnswer(ZallevelHtmlConverter.ConvertoToTextMesh(message.Html));
                }
			}
            else
            {
				Debug.LogError("Empty message received!");
			}
        }

        void OnSendMessage(ZallevelMessaging messaging)
        {
            Debug.Log("AiBridge: Wait response...");
        }

        void OnReceiveMessages(ZallevelMessaging messaging, List<Message> messages)
        {
            // This hands the replies to the helper; by default they are then played by its audio
            // player, which raises OnPlayMessage for each played message.
            AbstractAiHelper helper = messaging.GetComponent<AbstractAiHelper>();
            if (helper != null)
            {
                helper.ReceivedMessages(messages);
            }
        }

        void OnReceiveHistoryMessages(ZallevelMessaging messaging, List<Message> messages)
        {
            // Walks the list from its last element to its first; MySelf entries are written as
            // questions and the rest as answers. An empty list writes nothing.
            for (int i = messages.Count; i > 0 ; i--)
            {
                AbstractAiHelper helper = messaging.GetComponent<AbstractAiHelper>();
                if (helper != null)
                {
                    if (messages[i - 1].MySelf)
                    {
                        helper.aiCanvas?.WriteQuestion(ZallevelHtmlConverter.ConvertoToTextMesh(messages[i - 1].Html));
                    }
                    else
                    {
                        helper.aiCanvas?.WriteAnswer(ZallevelHtmlConverter.ConvertoToTextMesh(messages[i - 1].Html));
                    }
                }
            }
        }

        bool StartVoiceProcessor()
        {
            voiceProcessorUsers++;
            if (!voiceProcessor.IsRecording)
            {
                if (Microphone.devices.Contains(voiceProcessor.CurrentDeviceName))
                {
                    // Recording starts only if the device chosen on the voice processor is
                    // connected.
                    voiceProcessor.StartRecording();
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        void StopVoiceProcessor()
        {
            // Recording stops only when the last user leaves.
            if (--voiceProcessorUsers == 0 && voiceProcessor.IsRecording)
            {
                voiceProcessor.StopRecording();
            }
        }

        void DebugMessage(Message message)
        {
        }
    }
}
