using System;
using System.Collections.Generic;        // For List
using System.Linq;        // For List
using UnityEngine;

using TMPro;          // For Dropdown
using Dorlenia;
using Dalvatro;

namespace FrameS {
    /// <summary>
    /// Class to manage options for audio settings in the application.
    /// Generally this script is on the AudioOptions UI element.
    /// </summary>
    public class AudioOptions : MonoBehaviour {
        private const string PREFS_AUDIO_OPTIONS_MICROPHONE    = "microphone";

        public delegate void IntEvent(int micIndex);
        public static event IntEvent onMicrophoneSelected;

        // List of selectable devices (microphones for now)
        [HideInInspector]
        public List<string> selectableDevices    = new List<string>();
        // Reference to UI elements for selected path
        [SerializeField] TMP_Text    selectedMicText;

        // Container for arrows button to know if dropdown is open or not
        [SerializeField] GameObject    openArrow;
        [SerializeField] GameObject    closeArrow;

        // Dropdown container to disable when dropdown closed
        [SerializeField] GameObject    dropdownContainer;

        // Reference to path display container
        [SerializeField] MicrophoneScroller    microphoneScroller;

        void OnEnable() {
            OpenCloseDropdown(false);

            string microphoneName = GetSaveMicrophoneName();
            if (string.IsNullOrEmpty(microphoneName))
                selectedMicText.text = TextManager.Translate("SELECT_MICROPHONE");
            else
                selectedMicText.text = microphoneName;        
        }

        public void RefreshMicrophonesList() {
            selectableDevices.Clear();
            // Replaces the list with a new copy of Microphone.devices, so the Clear above does not
            // touch the new list.
            selectableDevices = Microphone.devices.ToList();
            // IndexOf returns -1 when the saved microphone is empty or no longer connected.
            microphoneScroller.RefreshView(selectableDevices.IndexOf(GetSaveMicrophoneName()));
        }

        /// <summary>
        /// optionIndex must be valid for selectableDevices as it was last refreshed; listeners get
        /// the index before the name is saved.
        /// </summary>
        public void SelectMicrophone(int optionIndex) {
            if (onMicrophoneSelected != null)
                onMicrophoneSelected(optionIndex);

            var micName = selectableDevices[optionIndex];
            SaveMicrophone(micName);
            SelectUI(micName);
        }

    // Same as SelectMicrophone but using the device name.
        public void SelectMicrophone(string microphoneName) {
            // Same steps as the index version, but an unknown name only logs an error and changes
            // nothing.
            int index = selectableDevices.IndexOf(microphoneName);

            if (index < 0) {
                Debug.LogError("Cannot find device named: " + microphoneName);
                return;
            }

            if (onMicrophoneSelected != null)
                onMicrophoneSelected(index);

            SaveMicrophone(microphoneName);
            SelectUI(microphoneName);
        }

        public static string GetSaveMicrophoneName() {
            return PlayerPrefs.GetString(PREFS_AUDIO_OPTIONS_MICROPHONE, string.Empty);
        }

        /// <summary>
        /// Falls back to 0 when nothing is saved or the saved device is missing, so it can point at
        /// a different microphone.
        /// </summary>
        static int GetSavedMicrophoneIndex() {       
            string microphoneName = GetSaveMicrophoneName();
            if (!string.IsNullOrEmpty(microphoneName)) {
                var MicDevices = Microphone.devices;
                for (int i = 0; i < MicDevices.Length; i++) {
                    if (MicDevices[i] == microphoneName) {
                        return i;
                    }
                }
            }       

            // Default to index 0
            return 0;
        }

        static void SaveMicrophone(string microphoneName) {
            Debug.Log("Saving Mic: " + microphoneName);
            PlayerPrefs.SetString(PREFS_AUDIO_OPTIONS_MICROPHONE, microphoneName);
        }

        void SelectUI(string micName) {        
            selectedMicText.text = micName;
            OpenCloseDropdown(false);
        }

        /// <summary>
        /// Opening the dropdown reloads the device list, so newly connected microphones appear.
        /// </summary>
        public void OpenCloseDropdown(bool open) {
            openArrow.SetActive(!open);
            closeArrow.SetActive(open);
            dropdownContainer.SetActive(open);

            if (open)
                RefreshMicrophonesList();
        }

        public void ToggleDropdown() {
            // Uses activeInHierarchy, so a container hidden by an inactive parent counts as
            // closed.
            bool dropdownOpen = dropdownContainer.activeInHierarchy;
            OpenCloseDropdown(!dropdownOpen);
        }
    }
}
