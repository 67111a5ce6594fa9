// Stand-in for the Unity engine's rendering settings, probes and SystemInfo: values kept, nothing rendered.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { AlphaTest = 2450, Transparent = 3000 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2 }
    [Flags] public enum CopyTextureSupport { None = 0 }
}

namespace UnityEngine
{
    public enum RenderingPath { UsePlayerSettings = -1, Forward = 1, DeferredShading = 3 }
    public enum DeviceType { Desktop = 3 }

    public sealed class ReflectionProbe : Behaviour
    {
        int lastRender;

        /// <summary>Nothing is rendered: each render is finished as soon as it starts.</summary>
        public int RenderProbe() => ++lastRender;
        public bool IsFinishedRendering(int renderId) => renderId <= lastRender;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; } =
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
        public static string deviceModel => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "None";
        public static string graphicsDeviceVersion => "NULL 1.0";
        /// <summary>
        /// Always 0 here, whereas Unity reports the graphics device's memory in megabytes.
        /// </summary>
        public static int graphicsMemorySize => 0;
        public static int maxTextureSize => 16384;
        public static CopyTextureSupport copyTextureSupport => CopyTextureSupport.None;
    }
}
