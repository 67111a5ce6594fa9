// Stand-in for the Unity engine's audio: clips keep their samples, a source keeps its play state for the clip's length
// on a real clock, the microphone records silence; nothing is heard.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

    public sealed class AudioClip : Object
    {
        readonly float[] data;

        internal AudioClip(string name, float[] data, int channels, int frequency)
        {
            this.name = name;
            this.data = data;
            this.channels = channels;
            this.frequency = frequency;
        }

        public int channels { get; }
        public int frequency { get; }
        public int samples => data.Length / channels;
        public float length => (float)samples / frequency;

        /// <summary>Reads from offsetSamples on, wrapping to the start of the clip as the engine does.</summary>
        public bool GetData(float[] buffer, int offsetSamples)
        {
            for (int i = 0; i < buffer.Length; i++) buffer[i] = data[(offsetSamples * channels + i) % data.Length];
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        readonly Stopwatch playing = new Stopwatch();

        public AudioClip clip { get; set; }
        public bool spatialize { get; set; }
        public float spatialBlend { get; set; }
        public float maxDistance { get; set; } = 500f;
        public bool loop { get; set; }

        /// <summary>True from Play until the clip's length has passed (never, when it loops) or Stop.</summary>
        public bool isPlaying => playing.IsRunning && clip != null && (loop || playing.Elapsed.TotalSeconds < clip.length);

        public void Play() => playing.Restart();
        public void Stop() => playing.Reset();
        public void PlayOneShot(AudioClip clip) { }
    }

    public static class Microphone
    {
        static readonly Dictionary<string, (AudioClip clip, bool loop, Stopwatch clock)> recordings = new Dictionary<string, (AudioClip, bool, Stopwatch)>();

        public static string[] devices => new[] { "Microphone" };

        /// <summary>Records silence into a clip of lengthSec seconds; a null or empty name is the default device.</summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            var clip = new AudioClip("Microphone", new float[lengthSec * frequency], 1, frequency);
            lock (recordings) recordings[deviceName ?? ""] = (clip, loop, Stopwatch.StartNew());
            return clip;
        }

        public static void End(string deviceName) { lock (recordings) recordings.Remove(deviceName ?? ""); }

        /// <summary>The sample the recording has reached in its clip.</summary>
        public static int GetPosition(string deviceName)
        {
            lock (recordings)
            {
                if (!recordings.TryGetValue(deviceName ?? "", out var r)) return 0;
                long written = (long)(r.clock.Elapsed.TotalSeconds * r.clip.frequency);
                return (int)(r.loop ? written % r.clip.samples : Math.Min(written, r.clip.samples));
            }
        }
    }

    public static class AudioSettings
    {
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);

        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;
        public static int outputSampleRate => 48000;
    }
}
