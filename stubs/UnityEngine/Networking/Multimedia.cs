// Stand-in for the Unity engine's DownloadHandlerAudioClip and UnityWebRequestMultimedia: MPEG audio is decoded through
// NLayer into a clip that keeps its samples.
using System.Collections.Generic;
using System.IO;
using NLayer;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string uri;
        readonly AudioType type;

        public DownloadHandlerAudioClip(string uri, AudioType audioType)
        {
            this.uri = uri;
            type = audioType;
        }

        public bool compressed { get; set; }
        public AudioClip audioClip { get; private set; }

        protected override void CompleteContent()
        {
            // This stub decodes only MPEG and throws for other types; Unity also decodes WAV and
            // OGG.
            if (type != AudioType.MPEG) throw new InvalidDataException("Only MPEG audio can be decoded here");
            using var file = new MpegFile(new MemoryStream(data));
            var samples = new List<float>();
            var buffer = new float[4096];
            for (int n; (n = file.ReadSamples(buffer, 0, buffer.Length)) > 0;) samples.AddRange(buffer[..n]);
            audioClip = new AudioClip(Path.GetFileNameWithoutExtension(uri), samples.ToArray(), file.Channels, file.SampleRate);
        }

        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
    }
}
