// Stand-in for the Unity engine's AudioSettings: a fixed output configuration that never changes.
namespace UnityEngine
{
    public static class AudioSettings
    {
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);

        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;

        public static int outputSampleRate => 48000;
    }
}
