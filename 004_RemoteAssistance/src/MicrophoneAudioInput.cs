using UnityEngine;

namespace RemoteAssistance
{
    /// <summary>
    /// A microphone of the device as an audio input of the call: while it is used, it records into a looping
    /// AudioSource on this object, whose samples reach the call through OnAudioFilterRead.
    /// </summary>
    public class MicrophoneAudioInput : BaseAudioDevice
    {
        AudioSource source;

        protected override void StartRecording()
        {
            if (source == null)
                source = gameObject.AddComponent<AudioSource>();

            source.clip = Microphone.Start(deviceName, true, 1, sampleRate);
            source.loop = true;
            source.Play();
        }

        protected override void StopRecording()
        {
            Microphone.End(deviceName);
            if (source != null)
                source.Stop();
        }
    }
}
