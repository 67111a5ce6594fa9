// Stand-in for the awrtc library's native layer (Byn.Awrtc.Native, WebRtcCSharp): the native factory with its audio
// manager and the audio input of custom devices, which takes their samples and plays nothing.
using System.Collections.Generic;

namespace Byn.Awrtc.Native
{
    public class NativeAwrtcFactory
    {
        public WebRtcCSharp.PeerConnectionFactory NativeFactory { get; } = new WebRtcCSharp.PeerConnectionFactory();
    }

    public class AudioOptions
    {
        public bool echo_cancellation;
    }

    public class NativeMediaConfig : MediaConfig
    {
        public AudioOptions AudioOptions { get; private set; } = new AudioOptions();
        public string AudioDeviceName { get; set; }

        public override MediaConfig DeepClone()
        {
            var clone = (NativeMediaConfig)base.DeepClone();
            clone.AudioOptions = new AudioOptions { echo_cancellation = AudioOptions.echo_cancellation };
            return clone;
        }
    }
}

namespace WebRtcCSharp
{
    public class PeerConnectionFactory
    {
        readonly AudioManager audioManager = new AudioManager();
        readonly AudioInput audioInput = new AudioInput();

        public AudioManager GetAudioManager() => audioManager;
        public AudioInput GetAudioInput() => audioInput;
    }

    public class AudioManager
    {
        public bool AllowRecording { get; private set; } = true;
        public void SetAllowRecording(bool allow) => AllowRecording = allow;
    }

    /// <summary>Custom audio devices: they take the samples they are given, which nothing plays.</summary>
    public class AudioInput
    {
        readonly HashSet<string> devices = new HashSet<string>();

        public void AddDevice(string name) { lock (devices) devices.Add(name); }
        public void RemoveDevice(string name) { lock (devices) devices.Remove(name); }

        /// <summary>Returns the number of samples taken, or -1 for a device never added.</summary>
        public int UpdateFrame(string name, int sampleRate, int channels, short[] data, int length)
        {
            lock (devices) return devices.Contains(name) ? length : -1;
        }
    }
}
