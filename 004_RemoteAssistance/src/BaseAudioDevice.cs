using System;
using UnityEngine;

namespace RemoteAssistance {

    /// <summary>
    /// An AudioSource implementation that converts input from a microphone to the expected
    /// format
    /// </summary>
    /// <see cref="https://docs.unity3d.com/2019.1/Documentation/ScriptReference/MonoBehaviour.OnAudioFilterRead.html"/>
    public abstract class BaseAudioDevice : MonoBehaviour {

        protected const int RECOMMENDED_SAMPLE_RATE = 48000;

        protected string deviceName = "unity_audio";
        protected bool isInitialized = false;
        /// <summary>
        /// Reference count of users: the first start begins recording and the last stop ends it.
        /// </summary>
        protected int accessCounter = 0;

        protected WebRtcCSharp.AudioInput audioInput;

        protected int sampleRate;

        // Recorded and internally converted output values of OnAudioFilterRead are converted here
        protected int lastSampleRate = 0;
        protected int lastChannels = 0;

        // Set to true after the first time a buffer exceeds 100ms for sample rate and device.
        protected bool largeBufferWarning = false;

        /// <summary>
        /// The name of the microphone assigned.
        /// </summary>
        public string DeviceName
        {
            get
            {
                return deviceName;
            }
        }

        public bool IsInitialized
        {
            get { return isInitialized; }
        }

        public bool IsAccessed
        {
            get { return accessCounter > 0; }
        }


        /// <summary>
        /// The sample rate Unity uses whenever writing to OnAudioFilterRead.
        /// Kept as a member variable to allow reading without Unity's API limits.
        /// It is updated each time the audio configuration changes.
        /// </summary>
        public int SampleRate
        {
            get { return sampleRate; }
        }

        /// <summary>
        /// OnAudioFilterRead runs on the audio thread, so it reads this cached rate, which the
        /// configuration-changed event keeps up to date.
        /// </summary>
        protected virtual void Awake() {

            sampleRate = AudioSettings.outputSampleRate;

            AudioSettings.OnAudioConfigurationChanged += AudioSettings_OnAudioConfigurationChanged;
        }

        /// <summary>
        /// The device is removed and the event handler detached, so the static event does not keep
        /// calling a destroyed object.
        /// </summary>
        protected virtual void OnDestroy() {

            RemoveDevice();

            AudioSettings.OnAudioConfigurationChanged -= AudioSettings_OnAudioConfigurationChanged;
        }

        /// <summary>
        /// Must be called first after the object is created to have a functional device.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="deviceName">Optional alternative device name. Useful when same sound device runs with distinct sources.</param>
        public virtual void SetupDevice(WebRtcCSharp.AudioInput input, string deviceName) {

            // Only the first call takes effect; later calls are ignored until RemoveDevice runs.
            if (!isInitialized) {

                this.deviceName = deviceName;

                audioInput = input;
                audioInput.AddDevice(this.deviceName);

                isInitialized = true;
            }
        }

        /// <summary>
        /// Called by OnDestroy automatically.
        /// </summary>
        public void RemoveDevice() {

            if (isInitialized) {

                audioInput.RemoveDevice(this.deviceName);

                audioInput = null;
                isInitialized = false;
            }
        }


        public void StartUseAudioDevice() {

            if (!isInitialized) {

                Debug.LogError("Attempted to access a microphone not yet initialized.");

                // Disables the component rather than counting a user that cannot be served.
                this.enabled = false;
                return;
            }

            accessCounter++;

            if (accessCounter == 1) {
                StartRecording();
            }
        }

        public void StopUseAudioDevice() {

            // Extra stops are ignored, so the count never goes below zero.
            if (accessCounter > 0) {
                accessCounter--;

                if (accessCounter == 0) {
                    StopRecording();
                }
            }
        }

        protected abstract void StartRecording();
        protected abstract void StopRecording();

        void AudioSettings_OnAudioConfigurationChanged(bool deviceWasChanged) {
            sampleRate = AudioSettings.outputSampleRate;
        }

        void OnAudioFilterRead(float[] data, int channels) {

            if (!isInitialized) {
                return;
            }

            // Both start at 0, so the first callback always logs the format.
            if (channels != lastChannels || sampleRate != lastSampleRate) {
                lastSampleRate = sampleRate;
                lastChannels = channels;

                Debug.Log($"Changed received sample rate {lastSampleRate} and channels {lastChannels}");

                if (lastSampleRate != RECOMMENDED_SAMPLE_RATE) {
                    Debug.LogWarning($"Sample rate {lastSampleRate} hasn't been tested yet. Use at own risk.");
                }

                if (lastChannels != 2) {
                    Debug.LogWarning($"Channels are set to {lastChannels}. This hasn't been tested yet. Use at own risk.");
                }
            }

            // Samples in -1..1 are scaled to 16 bit, e.g. 0.5 becomes 16383.
            short[] buffer = new short[data.Length];
            //Convert to 16 bit ints
            for (int i = 0; i < data.Length; ++i) {
                buffer[i] = (short)(data[i] * 32767);

                // Every sample is zeroed, even when nobody is using the device, so the captured
                // sound never reaches the speakers.
                data[i] = 0; // Prevents sound from output device
            }

            // Only need deep copy of the data if the device is being accessed.
            if (IsAccessed) {

                // Buffer recently written. Now needs to be consumed by MediaSources down the line.
                AddFrameData(buffer, lastSampleRate, lastChannels);
            }
        }

        /// <summary>
        /// Provides the microphone data to all MediaSources down the line.
        /// Does not include data from Unity audio layer.
        /// </summary>
        /// <param name="audio"></param>
        /// <param name="sampleRate"></param>
        /// <param name="channels"></param>
        /// <returns>the new buffer size, or -1 on failure</returns>
        int AddFrameData(short[] audio, int sampleRate, int channels) {
            // Returns -1 when the device is not initialised or not in use; otherwise it passes on
            // UpdateFrame's result, which may itself be negative.
            if (!isInitialized) {
                Debug.LogError("mIsInitialized called with uninitialized device. Frames are dropped.");
                return -1;
            }

            if (!IsAccessed) {
                Debug.LogWarning("AddFrameData called with inactive device (IsAccessed == false). Frames are dropped.");
                return -1;
            }

            int newCount = audioInput.UpdateFrame(deviceName, sampleRate, channels, audio, audio.Length);
            if (newCount < 0) {
                Debug.LogError("AddFrameData returned value < 0. Invalid input.");
            }

            // By default 10ms at a sample rate of 48,000hz with two channels give a buffer size of 1920.
            const float MAX_BUFFER_MS = 100;
            // 100 ms at 48000 Hz with two channels: 48000 × 2 × 0.1 = 9600.
            int bufferSizeCap = (int)(sampleRate * channels * (MAX_BUFFER_MS / 1000.0f));

            // Logged once per device lifetime.
            if (!largeBufferWarning && newCount > bufferSizeCap) {
                Debug.LogWarning($"AddFrameData buffer unusually large at ${newCount} bytes with ${sampleRate} and ${channels}");
                largeBufferWarning = true; // Prevent further occurrences of this warning.
            }

            return newCount;
        }
    }
}
