// Stand-in for the Unity engine's cameras and render targets: projection math and pixel copies; nothing is rendered.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum RenderTextureFormat { Default = 7 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindAll(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }

        /// <summary>Nothing is drawn: the target only receives the cleared background.</summary>
        public void Render()
        {
            if (targetTexture == null || clearFlags == CameraClearFlags.Nothing) return;
            for (int i = 0; i < targetTexture.pixels.Length; i++) targetTexture.pixels[i] = backgroundColor;
        }

        /// <summary>
        /// Always the screen size, even with a targetTexture, where Unity uses the texture's size.
        /// </summary>
        static int pixelWidth => Screen.width;
        static int pixelHeight => Screen.height;
        static float aspect => (float)pixelWidth / pixelHeight;
        float TanHalfFov => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);
        public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z);

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = local.z * TanHalfFov;
            return new Vector3(local.x / (h * aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));

        /// <summary>A ray from the camera through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 p)
        {
            var local = new Vector3((p.x - 0.5f) * 2f * TanHalfFov * aspect, (p.y - 0.5f) * 2f * TanHalfFov, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position, dir);
        }

        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));
    }

    public class RenderTexture : Texture
    {
        internal Color32[] pixels;

        public RenderTexture(int width, int height, int depth) : this(width, height) { }

        RenderTexture(int width, int height)
        {
            widthValue = width; heightValue = height;
            pixels = new Color32[width * height];
        }

        public static RenderTexture active { get; set; }

        public bool sRGB { get; private set; } = true;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default) =>
            new RenderTexture(width, height) { sRGB = readWrite != RenderTextureReadWrite.Linear };

        public void Release() { }

        public static void ReleaseTemporary(RenderTexture temp) { if (active == temp) active = null; }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, Vector2.one, Vector2.zero);

        /// <summary>Copies the source into the target, scaled to its size, reading at uv * scale + offset.</summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                {
                    float u = (x + 0.5f) / dest.width * scale.x + offset.x, v = (y + 0.5f) / dest.height * scale.y + offset.y;
                    dest.pixels[y * dest.width + x] = Sample(source, Mathf.Clamp01(u), Mathf.Clamp01(v));
                }
        }

        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
        {
            // Only a Texture2D to Texture2D copy does anything here, and elements and mips are
            // ignored; Unity also copies render textures.
            if (src is Texture2D s && dst is Texture2D d) d.SetPixels32(s.GetPixels32());
        }

        internal static Color32 Sample(Texture t, float u, float v)
        {
            int x = Math.Min((int)(u * t.width), t.width - 1), y = Math.Min((int)(v * t.height), t.height - 1);
            switch (t)
            {
                case Texture2D t2: return t2.GetPixel(x, y);
                case RenderTexture rt: return rt.pixels[y * rt.width + x];
                case WebCamTexture cam: return cam.color;
                default: return default;
            }
        }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
    }

    /// <summary>A camera that gives frames of one fixed colour while it plays.</summary>
    public class WebCamTexture : Texture
    {
        internal Color32 color = new Color32(128, 128, 128, 255);

        /// <summary>Before it plays the texture is 16 × 16, as in the engine.</summary>
        public WebCamTexture(string deviceName) { widthValue = heightValue = 16; }

        public static WebCamDevice[] devices => new[] { new WebCamDevice { name = "Stand-in Camera" } };

        public int requestedWidth { get; set; } = 640;
        public int requestedHeight { get; set; } = 480;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// True on every frame while playing; in Unity it is true only on frames that bring a new
        /// camera image.
        /// </summary>
        public bool didUpdateThisFrame => isPlaying;
        public int videoRotationAngle => 0;

        public void Play() { isPlaying = true; widthValue = requestedWidth; heightValue = requestedHeight; }
        public void Stop() => isPlaying = false;
    }
}
