using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zallevel.Unity.Audio
{
    /// <summary>
    /// ZallevelVoiceProcessor records the chosen microphone into a looping clip and hands it on in
    /// frames of 16-bit samples, as the speech recognisers read them.
    /// </summary>
    public class ZallevelVoiceProcessor : MonoBehaviour
    {
        /// <summary>
        /// Triggered on the main thread for each frame of samples captured.
        /// </summary>
        public event Action<short[]> OnFrameCaptured;

        /// <summary>
        /// Triggered when the recording starts.
        /// </summary>
        public event Action OnRecordingStart;

        /// <summary>
        /// Triggered when the recording stops.
        /// </summary>
        public event Action OnRecordingStop;

        /// <summary>
        /// Triggered when another microphone is chosen.
        /// </summary>
        public event Action OnDeviceChanged;

        private AudioClip _audioClip;
        private Coroutine _recording;
        private int _sampleRate = 16000;
        private int _frameSize = 512;

        public bool IsRecording => _audioClip != null;

        public IList<string> Devices => Microphone.devices;

        public int CurrentDeviceIndex { get; private set; }

        public string CurrentDeviceName =>
            CurrentDeviceIndex < Devices.Count ? Devices[CurrentDeviceIndex] : null;

        /// <summary>
        /// Records at 16 kHz in frames of 512 samples.
        /// </summary>
        public void StartRecording()
        {
            StartRecording(16000, 512);
        }

        public void StartRecording(int sampleRate, int frameSize)
        {
            if (IsRecording)
                return;

            _sampleRate = sampleRate;
            _frameSize = frameSize;
            // A one-second looping clip: frames are read behind the microphone's position.
            _audioClip = Microphone.Start(CurrentDeviceName, true, 1, sampleRate);
            _recording = StartCoroutine(RecordData());
            OnRecordingStart?.Invoke();
        }

        public void StopRecording()
        {
            if (!IsRecording)
                return;

            StopCoroutine(_recording);
            Microphone.End(CurrentDeviceName);
            _audioClip = null;
            OnRecordingStop?.Invoke();
        }

        /// <summary>
        /// A recording in progress goes on with the new device.
        /// </summary>
        public void ChangeDevice(int deviceIndex)
        {
            if (deviceIndex < 0 || deviceIndex >= Devices.Count)
            {
                ZallevelLogger.Log(LogLevel.Error, "No microphone at index " + deviceIndex);
                return;
            }

            bool wasRecording = IsRecording;
            StopRecording();
            CurrentDeviceIndex = deviceIndex;
            if (wasRecording)
                StartRecording(_sampleRate, _frameSize);
            OnDeviceChanged?.Invoke();
        }

        private IEnumerator RecordData()
        {
            float[] samples = new float[_frameSize];
            int readPosition = 0;
            while (true)
            {
                int position = Microphone.GetPosition(CurrentDeviceName);
                if (position < readPosition)
                    position += _audioClip.samples;

                if (position - readPosition < _frameSize)
                {
                    yield return null;
                    continue;
                }

                _audioClip.GetData(samples, readPosition);
                readPosition = (readPosition + _frameSize) % _audioClip.samples;

                short[] frame = new short[_frameSize];
                for (int i = 0; i < _frameSize; i++)
                    frame[i] = (short)(samples[i] * short.MaxValue);
                OnFrameCaptured?.Invoke(frame);
            }
        }
    }
}
