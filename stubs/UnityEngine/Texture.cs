// Stand-in for the Unity engine's Texture, Texture2D, Sprite and ImageConversion: pixels are kept, PNG/JPG are
// decoded and encoded through StbImageSharp/StbImageWriteSharp; nothing is drawn.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, ETC_RGB4 = 34, ETC2_RGBA8 = 47, ASTC_4x4 = 48, R8 = 63 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum SpritePackingMode { Tight = 0, Rectangle = 1 }

    public class Texture : Object
    {
        protected int widthValue, heightValue;

        public virtual int width { get => widthValue; set => widthValue = value; }
        public virtual int height { get => heightValue; set => heightValue = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        /// <summary>
        /// U and V share one wrap mode in this stub, so setting either changes both; in Unity each
        /// axis keeps its own.
        /// </summary>
        public TextureWrapMode wrapModeU { get => wrapMode; set => wrapMode = value; }
        public TextureWrapMode wrapModeV { get => wrapMode; set => wrapMode = value; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public virtual bool isReadable => true;
        public virtual int mipmapCount => 1;
        /// <summary>
        /// Always zero here, while Unity returns the graphics API's native handle for the texture.
        /// </summary>
        public Vector2 texelSize => new Vector2(width == 0 ? 0f : 1f / width, height == 0 ? 0f : 1f / height);
        public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
        public static int masterTextureLimit { get; set; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        bool readable = true;
        int mips = 1;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain ? -1 : 1, linear) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear)
        {
            format = textureFormat;
            Allocate(width, height);
            mips = mipCount;
        }

        void Allocate(int w, int h)
        {
            widthValue = Math.Max(0, w);
            heightValue = Math.Max(0, h);
            pixels = new Color32[widthValue * heightValue];
        }

        public TextureFormat format { get; private set; }
        public override bool isReadable => readable;
        public override int mipmapCount => mips < 0 ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : mips;
        public override int width { get => widthValue; set => throw new NotSupportedException("Texture width can't be set"); }
        public override int height { get => heightValue; set => throw new NotSupportedException("Texture height can't be set"); }

        /// <summary>
        /// Each access builds a new 4x4 texture, while Unity hands back one shared built-in
        /// texture.
        /// </summary>
        public static Texture2D whiteTexture => Filled(Color.white);
        public static Texture2D blackTexture => Filled(Color.black);
        public static Texture2D grayTexture => Filled(Color.gray);
        public static Texture2D normalTexture => Filled(new Color(0.5f, 0.5f, 1f, 0.5f));

        static Texture2D Filled(Color c)
        {
            var t = new Texture2D(4, 4);
            for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = c;
            return t;
        }

        void CheckReadable() { if (!readable) throw new ArgumentException($"Texture '{name}' is not readable, the texture memory can not be accessed from scripts."); }

        public Color GetPixel(int x, int y)
        {
            CheckReadable();
            if (width == 0 || height == 0) return Color.clear;
            // Out-of-range coordinates are always clamped here, whatever wrapMode says; Unity
            // repeats them when the wrap mode is Repeat.
            x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        /// <summary>
        /// No interpolation: this samples the single pixel under the truncated coordinate, unlike
        /// Unity, which blends four neighbours.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) => GetPixel((int)(u * width), (int)(v * height));
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        public Color[] GetPixels() => GetPixels(0, 0, width, height);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckReadable();
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = pixels[(y + j) * width + x + i];
            return result;
        }

        /// <summary>
        /// Only one mip level is kept, so miplevel is ignored and level 0 comes back; Unity returns
        /// that level's pixels.
        /// </summary>
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color32[] GetPixels32() { CheckReadable(); return (Color32[])pixels.Clone(); }
        public Color32[] GetPixels32(int miplevel) => GetPixels32();

        public void SetPixels(Color[] colors) => SetPixels(0, 0, width, height, colors);
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);

        /// <summary>
        /// Always four bytes per pixel in RGBA order, whatever format says; Unity returns the data
        /// in the texture's own format.
        /// </summary>
        public byte[] GetRawTextureData()
        {
            var raw = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++) { raw[i * 4] = pixels[i].r; raw[i * 4 + 1] = pixels[i].g; raw[i * 4 + 2] = pixels[i].b; raw[i * 4 + 3] = pixels[i].a; }
            return raw;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int stride = format == TextureFormat.RGB24 ? 3 : 4;
            if (data.Length < pixels.Length * stride) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new Color32(data[i * stride], data[i * stride + 1], data[i * stride + 2], stride == 4 ? data[i * stride + 3] : (byte)255);
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) readable = false; }
        public void Compress(bool highQuality) { }
        public bool Reinitialize(int width, int height) { Allocate(width, height); return true; }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; Allocate(width, height); return true; }
        public bool Resize(int width, int height) => Reinitialize(width, height);
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) => Reinitialize(width, height, format, hasMipMap);

        /// <summary>Reads from RenderTexture.active; with none (the screen, where nothing is rendered) the block reads as clear.</summary>
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int x = (int)source.x + i, y = (int)source.y + j;
                    RenderTexture rt = RenderTexture.active;
                    bool inside = rt != null && x >= 0 && y >= 0 && x < rt.width && y < rt.height;
                    SetPixel(destX + i, destY + j, inside ? rt.pixels[y * rt.width + x] : Color.clear);
                }
        }

        // ---- ImageConversion ----
        public bool LoadImage(byte[] data) => LoadImage(data, false);

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            ImageResult image;
            try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { Allocate(8, 8); Fill(new Color32(255, 0, 255, 255)); return false; }
            Allocate(image.Width, image.Height);
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    int s = ((image.Height - 1 - y) * image.Width + x) * 4;
                    pixels[y * image.Width + x] = new Color32(image.Data[s], image.Data[s + 1], image.Data[s + 2], image.Data[s + 3]);
                }
            format = TextureFormat.RGBA32;
            readable = !markNonReadable;
            return true;
        }

        void Fill(Color32 c) { for (int i = 0; i < pixels.Length; i++) pixels[i] = c; }

        byte[] TopDownRgba()
        {
            var raw = new byte[pixels.Length * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[(height - 1 - y) * width + x];
                    int d = (y * width + x) * 4;
                    raw[d] = c.r; raw[d + 1] = c.g; raw[d + 2] = c.b; raw[d + 3] = c.a;
                }
            return raw;
        }

        public byte[] EncodeToPNG()
        {
            CheckReadable();
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(TopDownRgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public byte[] EncodeToJPG() => EncodeToJPG(75);

        public byte[] EncodeToJPG(int quality)
        {
            CheckReadable();
            using var stream = new MemoryStream();
            new ImageWriter().WriteJpg(TopDownRgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, Mathf.Clamp(quality, 1, 100));
            return stream.ToArray();
        }

        public byte[] EncodeToTGA()
        {
            using var stream = new MemoryStream();
            new ImageWriter().WriteTga(TopDownRgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data) => tex.LoadImage(data);
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data, markNonReadable);
        public static byte[] EncodeToPNG(Texture2D tex) => tex.EncodeToPNG();
        public static byte[] EncodeToJPG(Texture2D tex) => tex.EncodeToJPG();
        public static byte[] EncodeToJPG(Texture2D tex, int quality) => tex.EncodeToJPG(quality);
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 textureRectOffset => Vector2.zero;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public bool packed => false;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            if (rect.xMax > texture.width || rect.yMax > texture.height || rect.x < 0 || rect.y < 0)
                throw new ArgumentException("Could not create sprite: the rect lies outside the texture.");
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, border = border, name = texture.name };
        }
    }

    public static partial class Resources
    {
        static partial void ReadMedia(string file, Type type, ref Object result)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext != ".png" && ext != ".jpg" && ext != ".jpeg") return;
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(File.ReadAllBytes(file))) return;
            if (type == typeof(Sprite)) result = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            else if (type.IsAssignableFrom(typeof(Texture2D))) result = tex;
        }
    }
}
