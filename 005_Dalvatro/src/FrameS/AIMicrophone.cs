/*
 * Binds a voice processor to the microphone the user saved and keeps it recording when the audio
 * configuration changes. Init must be called first, because it sets the processor the handlers
 * rely on. It also subscribes to two events that are reached through their types, and OnDestroy
 * removes those subscriptions.
 */
using System.Linq;
using Zallevel.Unity.Audio;
using UnityEngine;
using Dorlenia.UI;

namespace FrameS
{
    public class AiMicrophone : MonoBehaviour
    {
        private ZallevelVoiceProcessor voiceProcessor;
        
        public void Init(ZallevelVoiceProcessor voiceProcessor)
        {
            this.voiceProcessor = voiceProcessor;
            SetSavedMicrophone();
            AudioSettings.OnAudioConfigurationChanged += AudioConfigChanged;
            AudioOptions.onMicrophoneSelected += SelectMicrophone;
        }

        /// <summary>
        /// Both events are reached through their types, not an instance. Unsubscribing here stops
        /// them from calling into a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            AudioSettings.OnAudioConfigurationChanged -= AudioConfigChanged;
            AudioOptions.onMicrophoneSelected -= SelectMicrophone;
        }

        /// <summary>
        /// If the current device is still listed, recording restarts only when it has stopped. If
        /// not, an alert is shown and the device is left unchanged.
        /// </summary>
        private void AudioConfigChanged(bool deviceWasChanged)
        {
            if (Microphone.devices.Contains(voiceProcessor.CurrentDeviceName))
            {
                if (!voiceProcessor.IsRecording)
                {
                    voiceProcessor.StartRecording(16000, 512);
                }
            }
            else
            {
                PopupManager.mainPopup.Open("ERROR_MIC_NOT_FOUND", PopupManager.PopupType.alert, false, false);
            }
        }

        /// <summary>
        /// A null or empty saved name, or one that matches no device, keeps the current device. The
        /// first device with that name is chosen.
        /// </summary>
        private void SetSavedMicrophone()
        {
            var savedMic = AudioOptions.GetSaveMicrophoneName();
            if (!string.IsNullOrEmpty(savedMic))
            {
                for (int i = 0; i < voiceProcessor.Devices.Count; i++)
                {
                    if (savedMic == voiceProcessor.Devices[i])
                    {
                        voiceProcessor.ChangeDevice(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The option index is passed straight through as the device index.
        /// </summary>
        private void SelectMicrophone(int optionIndex)
        {
            Debug.Log("Selected microphone: " + optionIndex + ", old: " + voiceProcessor.CurrentDeviceIndex);

            voiceProcessor.ChangeDevice(optionIndex);
        }
    }
}
