// Stand-in for the awrtc library's Unity layer (Byn.Awrtc.Unity): the call factory object, the video input of custom
// devices and the frame processor. Devices are the engine stand-in's cameras; nothing is captured or drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Byn.Awrtc.Native;
using UnityEngine;

namespace Byn.Awrtc.Unity
{
    public class UnityCallFactory : MonoBehaviour
    {
        public enum LogLevel { Info, Warning, Error }

        static LogLevel logLevel = LogLevel.Warning;
        bool loudspeaker;

        public static UnityCallFactory Instance { get; private set; }
        public NativeAwrtcFactory InternalFactory { get; } = new NativeAwrtcFactory();
        public UnityVideoInput VideoInput { get; } = new UnityVideoInput();

        public static void RequestLogLevelStatic(LogLevel level) => logLevel = level;

        /// <summary>Creates the factory object once (it outlives scene loads) and reports it ready.</summary>
        public static void EnsureInit(Action onSuccess, Action<string> onFailure)
        {
            if (!Instance)
            {
                var go = new GameObject("UnityCallFactory");
                DontDestroyOnLoad(go);
                Instance = go.AddComponent<UnityCallFactory>();
            }
            onSuccess?.Invoke();
        }

        public ICall Create(NetworkConfig config) => new SignalingCall(config.SignalingUrl);

        public string[] GetVideoDevices() => WebCamTexture.devices.Select(d => d.name).ToArray();
        public bool IsFrontFacing(string deviceName) => false;
        public bool CanSelectVideoDevice() => true;
        public bool GetLoudspeakerStatus() => loudspeaker;
        public void SetLoudspeakerStatus(bool state) => loudspeaker = state;
    }

    /// <summary>Video devices fed by the application: each keeps its size, rate and the last frame it was given.</summary>
    public class UnityVideoInput
    {
        readonly Dictionary<string, Texture2D> frames = new Dictionary<string, Texture2D>();

        public TextureFormat Format => TextureFormat.RGBA32;

        public void AddDevice(string name, int width, int height, int fps) => frames[name] = new Texture2D(width, height, Format, false);
        public void RemoveDevice(string name) => frames.Remove(name);

        public bool UpdateFrame(string name, Texture2D texture, int rotation, bool firstRowIsBottom)
        {
            if (!frames.ContainsKey(name)) return false;
            frames[name] = texture;
            return true;
        }
    }

    public class ProcessedFrame
    {
        public class FrameMetaData
        {
            public bool IsRemote;
            public int Rotation;
        }

        public Texture texture;
        public string material;
        public FrameMetaData MetaData = new FrameMetaData();
    }

    /// <summary>Turns the call's frame events into textures, one per connection.</summary>
    public class FrameProcessor : MonoBehaviour
    {
        readonly Dictionary<(ConnectionId, bool), Texture2D> textures = new Dictionary<(ConnectionId, bool), Texture2D>();

        public event Action<ProcessedFrame> FrameProcessed;

        public void Process(FrameUpdateEventArgs e)
        {
            if (!textures.TryGetValue((e.ConnectionId, e.IsRemote), out Texture2D texture))
                textures[(e.ConnectionId, e.IsRemote)] = texture = new Texture2D(16, 16);
            FrameProcessed?.Invoke(new ProcessedFrame { texture = texture, MetaData = { IsRemote = e.IsRemote } });
        }

        public void FreeConnection(ConnectionId id)
        {
            textures.Remove((id, true));
            textures.Remove((id, false));
        }

        public void FreeAll() => textures.Clear();
    }
}
