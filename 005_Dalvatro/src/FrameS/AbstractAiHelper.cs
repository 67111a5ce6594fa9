/*
 * Connects one chatbot's messaging and audio player to its animator and chat panel, and tracks how
 * far the current question has got. Init must run first, because it stores the panel and the
 * bridge and subscribes to the audio player's events. The status moves from READY to WAIT_ANSWER
 * when ShareQuestion sends text. It moves to WAIT_AUDIO_PLAY when the audio player raises
 * OnPlayMessage, and back to READY when playback stops or StopMessage or StopSpeaker is called.
 * Replies come back through AiBridge into ReceivedMessages, which hands them to the audio player
 * by default.
 */
using System.Collections.Generic;
using Zallevel.Unity;
using Zallevel.Unity.Audio;
using Zallevel.Unity.Chat;
using UnityEngine;

namespace FrameS
{
    /// <summary>
    /// Base for a chatbot avatar: wires the Zallevel messaging and audio player to an animator and a
    /// chat panel, and tracks whether an answer is still pending or playing.
    /// </summary>
    public class AbstractAiHelper : MonoBehaviour
    {
        /// <summary>
        /// Any value other than READY makes StillWaitingAnswerCompletion return true.
        /// </summary>
        protected enum Status { READY, WAIT_ANSWER, WAIT_AUDIO_PLAY }

        [Header("Zallevel DLL"), SerializeField]
        public ZallevelAudioPlayer audioPlayer;
        [SerializeField]
        public ZallevelMessaging messaging;
        
        [Header("SceneElements"), SerializeField]
        public AiAnimator animationController;
        [SerializeField]
        public AudioSource audioSource;
        public AbstractAiChatUI aiCanvas { get; protected set; }

        [HideInInspector]
        public bool destroying { get; private set; }

        private AiBridge aiBridge;
        
        protected Status status = Status.READY;

        /// <summary>
        /// The bot id is only overwritten when a non-empty id is given; otherwise the messaging
        /// object keeps the BotId it already has.
        /// </summary>
        public void Init(string userId, string botId, GameObject avatar, AbstractAiChatUI aiCanvas, AiBridge aiBridge)
        {
            this.aiCanvas = aiCanvas;
            this.aiBridge = aiBridge;
            messaging.UserId = userId;
            if (!string.IsNullOrEmpty(botId))
            {
                messaging.BotId = botId;
            }
            // When avatar is null a null Animation is passed, and AiAnimator.Init then logs a
            // warning and disables itself.
            animationController?.Init(this, avatar?.gameObject?.GetComponent<Animation>());
            aiCanvas?.Init(this);
            gameObject.SetActive(true);

            audioPlayer.OnPlayMessage += OnAudioPlayMessage;
            audioPlayer.OnPlayStop += OnAudioPlayStop;
        }
        
        void OnAudioPlayStop()
        {
            status = Status.READY;
        }

        void OnAudioPlayMessage(ZallevelMessaging zallevel, Message message)
        {
            status = Status.WAIT_AUDIO_PLAY;
        }


        public bool StillWaitingAnswerCompletion()
        {
           return   status != Status.READY ;
        }

        /// <summary>
        /// The base version only logs a warning; a subclass that supports 3D placement must
        /// override it.
        /// </summary>
        public virtual void Init3D(DatiNave objData, AbstractAiChatUI aiCanvas, AiBridge aiBridge, Vector3 pos)
        {
            Debug.LogWarning("AbstractAiHelper.Init3D unimplemented in base class");
        }

        public virtual void Close()
        {
            animationController?.Close();
            aiCanvas?.Close();
            destroying = true;
        }


        public void StopMessage()
        {
            status = Status.READY;
            StopSpeaker();
        }

        /// <summary>
        /// AiBridge calls this for replies from this helper's messaging object.
        /// </summary>
        public virtual void ReceivedMessages(List<Message> messages)
        {
            ReadAssistantAnswer(messages);
        }

        public virtual void ReadAssistantAnswer(List<Message> messages)
        {
            audioPlayer.StartPlay(messaging, messages);
        }

        /// <summary>
        /// When showQuestion is false the text is only sent, so nothing is written to the panel and
        /// current playback is not stopped.
        /// </summary>
        public virtual void ShareQuestion(string text, bool dictated, bool fromProcedure = false, bool showQuestion = true)
        {
            status = Status.WAIT_ANSWER;
            SendAiQuestion(text, dictated);
            if(showQuestion)
                ShowAiQuestion(text, dictated);
        }

        public void SendAiQuestion(string text, bool fromVoice)
        {
            messaging.Conversate(text, fromVoice);
        }

        /// <summary>
        /// Playback is stopped before the question is written, so an earlier answer does not keep
        /// speaking over the new question; aiCanvas must be set.
        /// </summary>
        public void ShowAiQuestion(string text, bool fromVoice)
        {
            if (audioPlayer.IsPlaying)
            {
                audioPlayer.StopPlay();
            }
            aiCanvas.WriteQuestion(text);
        }

        public void StopSpeaker()
        {
            status = Status.READY;
            if (audioPlayer.IsPlaying)
            {
                audioPlayer.StopPlay();
            }
        }

        /// <summary>
        /// Setting currentHelper first makes AiBridge route the speech-to-text events that follow
        /// to this helper.
        /// </summary>
        public void ToggleRecording()
        {
            aiBridge.currentHelper = this;
            aiBridge.speechToText.ToggleRecording();
        }

        public void StopRecording()
        {
            aiBridge.currentHelper = this;
            aiBridge.speechToText.StopRecording();
        }
    }
}
