/*
 * Keeps one MicrophoneAudioInput per Unity microphone device, keyed by device name, each on its
 * own GameObject under a "Microphones" parent. Init must run first, because it stores the audio
 * input and creates the parent that spawning needs. UpdateMicrophones syncs the dictionary with
 * Microphone.devices by destroying entries whose device is gone and spawning missing ones. Start
 * and stop look up entries by name, ignoring case.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WebRtcCSharp;

namespace RemoteAssistance
{
    public class MicrophonesManager
    {
        Dictionary<string, MicrophoneAudioInput> microphones = new Dictionary<string, MicrophoneAudioInput>();
        WebRtcCSharp.AudioInput audioInput;
        GameObject microphoneParents;

        public void Init(WebRtcCSharp.AudioInput audioInput, Transform parent)
        {
            this.audioInput = audioInput;
            this.microphoneParents = new GameObject("Microphones");
            microphoneParents.transform.SetParent(parent);
            UpdateMicrophones();
        }

        public void UpdateMicrophones()
        {
            // The keys are copied because DestroyMicrophone removes entries, and changing a
            // dictionary while enumerating it throws.
            foreach (var microphone in new List<string>(microphones.Keys))
            {
                // This check is an exact, case-sensitive match, unlike FindMicrophoneByName.
                if(!Microphone.devices.Contains(microphone))
                {
                    DestroyMicrophone(microphone);
                }
            }

            foreach (var device in Microphone.devices)
            {
                if(!microphones.ContainsKey(device))
                {
                    SpawnMicrophone(device);
                }
            }
        }

        public void StartUseMicrophone(string microphoneName)
        {
            var microphone = FindMicrophoneByName(microphoneName);
            if (microphone != null)
                microphone.StartUseAudioDevice();
        }

        public void StopUseMicrophone(string microphoneName)
        {
            var microphone = FindMicrophoneByName(microphoneName);
            if (microphone != null)
                microphone.StopUseAudioDevice();
        }

        #region Private method
        private MicrophoneAudioInput SpawnMicrophone(string deviceName)
        {
            var go = new GameObject(deviceName);
            go.transform.SetParent(microphoneParents.transform);
            var audioIn = go.AddComponent<MicrophoneAudioInput>();
            audioIn.SetupDevice(audioInput, deviceName);
            // Add throws on a duplicate key. UpdateMicrophones only calls this for names that are
            // not yet stored.
            microphones.Add(deviceName, audioIn);
            return audioIn;
        }

        private void DestroyMicrophone(string deviceName)
        {
            if (microphones.ContainsKey(deviceName))
            {
                var microphone = microphones[deviceName];
                // The device is stopped before its GameObject is destroyed and the entry removed.
                StopUseMicrophone(deviceName);
                MonoBehaviour.Destroy(microphone.gameObject);
                microphones.Remove(deviceName);
            }
        }

        /// <summary>
        /// Returns null for a null or empty name. Otherwise it returns the first key equal ignoring
        /// case in the current culture, so "usb mic" finds "USB Mic".
        /// </summary>
        MicrophoneAudioInput FindMicrophoneByName(string microphoneName)
        {
            if (string.IsNullOrEmpty(microphoneName))
                return null;

            foreach (var name in microphones.Keys)
            {
                if (name.Equals(microphoneName, System.StringComparison.CurrentCultureIgnoreCase))
                    return microphones[name];
            }

            return null;
        }
        #endregion
    }
}
