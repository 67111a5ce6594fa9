/*
 * Helpers for copying, reading back and repacking Unity textures channel by channel. Most channel
 * methods follow one pattern: read the source pixels as Color32, build a same-sized RGBA32 texture
 * through CreateTextureLike, fill a new pixel array, then call SetPixels32 and Apply(true) to
 * upload the pixels and rebuild mipmaps. Non-readable textures reach the CPU through
 * DuplicateTextureAsReadable, which renders them to a temporary RenderTexture and reads that back.
 * MergeTextureChannels relies on ConditionalGetMaxSize and ConditionalGetPixels to tolerate
 * missing inputs.
 */
namespace Dorlenia
{
    using System;
    using UnityEngine;

    public static class TexturesUtility
    {
        public static Texture2D RenderTextureToTexture2D(RenderTexture renderTexture, bool mipmapSupport = true)
        {
            // A null input gives null instead of throwing.
            if(renderTexture == null)
                return null;
            // The last argument flags the copy as linear when the render texture is not sRGB, so
            // the colour space follows the source.
            Texture2D format = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGBA32, mipmapSupport, !renderTexture.sRGB);
            format.filterMode = renderTexture.filterMode;
            format.wrapMode = renderTexture.wrapMode;
            // ReadPixels reads from RenderTexture.active, so the source is made active here and
            // the previous target is restored afterwards.
            RenderTexture active = RenderTexture.active;
            RenderTexture.active = renderTexture;
            format.ReadPixels(new Rect(0f, 0f, (float)renderTexture.width, (float)renderTexture.height), 0, 0);
            // ReadPixels fills only the CPU-side copy; Apply uploads it so the texture shows the
            // read pixels when used.
            format.Apply();
            RenderTexture.active = active;
            return format;
        }

        /// <summary>
        /// Packs one channel from each of up to four textures into one RGBA texture: red from r,
        /// green from g, blue from b, and alpha from the red channel of a. A null input leaves the
        /// matching channel of defaultColor, which is black (0,0,0,255) by default, so with no
        /// alpha texture every alpha is 255. Returns null when every input is null.
        /// </summary>
        public static Texture2D MergeTextureChannels(Texture2D r, Texture2D g, Texture2D b, Texture2D a = null, Color? defaultColor = null)
        {
            var defaultColor32 = (Color32) (defaultColor ?? Color.black);
            Vector2Int? nullable = null;
            // Sizes are taken in r, g, b, a order, and a null texture passes the previous size
            // through. A mismatch logs and returns null, and the next non-null texture then starts
            // over: for r 512x512, g 256x256 and b 512x512, the result is 512x512.
            nullable = ConditionalGetMaxSize(nullable, r);
            nullable = ConditionalGetMaxSize(nullable, g);
            nullable = ConditionalGetMaxSize(nullable, b);
            nullable = ConditionalGetMaxSize(nullable, a);
            var first = r ?? g ?? b ?? a;
            if(nullable.HasValue)
            {
                // The output is always created linear with mipmaps, whatever the inputs' colour
                // space.
                Texture2D texture2D = new Texture2D(nullable.Value.x, nullable.Value.y, TextureFormat.RGBA32, true, true);
                texture2D.filterMode = first.filterMode;
                texture2D.wrapMode = first.wrapMode;
                Color32[] pixels = new Color32[nullable.Value.x * nullable.Value.y];
                var pixelCount = pixels.Length;
                // Each array must match the output pixel count. One that does not comes back null
                // and its channel falls back to the default, as g would in the 512 example above.
                var pixels2 = ConditionalGetPixels(r, true, pixelCount);
                var pixels3 = ConditionalGetPixels(g, true, pixelCount);
                var pixels4 = ConditionalGetPixels(b, true, pixelCount);
                var pixels5 = ConditionalGetPixels(a, true, pixelCount);
                for(int index = 0; index < pixels.Length; ++index)
                {
                    // Example: with the default black, an r pixel with red 200, an a pixel with
                    // red 90, and no g or b gives (200,0,0,90).
                    Color32 color = defaultColor32;
                    if(pixels2 != null)
                        color.r = pixels2[index].r;
                    if(pixels3 != null)
                        color.g = pixels3[index].g;
                    if(pixels4 != null)
                        color.b = pixels4[index].b;
                    // The alpha source is read from its red channel, which matches the greyscale
                    // textures the split methods produce.
                    if(pixels5 != null)
                        color.a = pixels5[index].r;
                    pixels[index] = color;
                }

                texture2D.SetPixels32(pixels);
                texture2D.Apply(true);
                return texture2D;
            }

            return null;
        }

        /// <summary>
        /// Breaks a readable texture into four greyscale textures, one per channel, each the source
        /// size with opaque alpha. A source pixel (10,20,30,40) gives (10,10,10,255),
        /// (20,20,20,255), (30,30,30,255) and (40,40,40,255).
        /// </summary>
        public static void SplitTextureChannels(Texture2D sourceTexture, out Texture2D rTexture, out Texture2D gTexture, out Texture2D bTexture, out Texture2D aTexture)
        {
            Color32[] pixels32 = sourceTexture.GetPixels32();
            rTexture = CreateTextureLike(sourceTexture, TextureFormat.RGBA32, true, true);
            var rPixels = new Color32[pixels32.Length];
            gTexture = CreateTextureLike(sourceTexture, TextureFormat.RGBA32, true, true);
            var gPixels =  new Color32[pixels32.Length];
            bTexture = CreateTextureLike(sourceTexture, TextureFormat.RGBA32, true, true);
            var bPixels =  new Color32[pixels32.Length];
            aTexture = CreateTextureLike(sourceTexture, TextureFormat.RGBA32, true, true);
            var aPixels =  new Color32[pixels32.Length];
            for(int i = 0; i < pixels32.Length; ++i)
            {
                Color32 color32 = pixels32[i];
                rPixels[i] = new Color32(color32.r, color32.r, color32.r, byte.MaxValue);
                gPixels[i] = new Color32(color32.g, color32.g, color32.g, byte.MaxValue);
                bPixels[i] = new Color32(color32.b, color32.b, color32.b, byte.MaxValue);
                aPixels[i] = new Color32(color32.a, color32.a, color32.a, byte.MaxValue);
            }

            rTexture.SetPixels32(rPixels);
            rTexture.Apply(true);
            gTexture.SetPixels32(gPixels);
            gTexture.Apply(true);
            bTexture.SetPixels32(bPixels);
            bTexture.Apply(true);
            aTexture.SetPixels32(aPixels);
            aTexture.Apply(true);
        }

        /// <summary>
        /// Same as the four-output overload without the alpha texture.
        /// </summary>
        public static void SplitTextureChannels(Texture2D sourceTexture, out Texture2D rTexture, out Texture2D gTexture, out Texture2D bTexture)
        {
            Color32[] pixels32 = sourceTexture.GetPixels32();
            rTexture = CreateTextureLike(sourceTexture, TextureFormat.RGBA32, true, true);
            var rPixels = new Color32[pixels32.Length];
            gTexture = CreateTextureLike(sourceTexture, TextureFormat.RGBA32, true, true);
            var gPixels =  new Color32[pixels32.Length];
            bTexture = CreateTextureLike(sourceTexture, TextureFormat.RGBA32, true, true);
            var bPixels =  new Color32[pixels32.Length];
            for(int i = 0; i < pixels32.Length; ++i)
            {
                Color32 color32 = pixels32[i];
                rPixels[i] = new Color32(color32.r, color32.r, color32.r, byte.MaxValue);
                gPixels[i] = new Color32(color32.g, color32.g, color32.g, byte.MaxValue);
                bPixels[i] = new Color32(color32.b, color32.b, color32.b, byte.MaxValue);
            }

            rTexture.SetPixels32(rPixels);
            rTexture.Apply(true);
            gTexture.SetPixels32(gPixels);
            gTexture.Apply(true);
            bTexture.SetPixels32(bPixels);
            bTexture.Apply(true);
        }

        /// <summary>
        /// Returns one channel as a greyscale texture with opaque alpha. A channel value outside
        /// the enum leaves every pixel as an all-zero Color32.
        /// </summary>
        public static Texture2D SplitTextureSingleChannel(Texture2D sourceTexture, SingleTextureChannel channel)
        {
            Color32[] pixels32 = sourceTexture.GetPixels32();
            Texture2D texture2D = CreateTextureLike(sourceTexture, TextureFormat.RGBA32, true, true);
            var pixels =  new Color32[pixels32.Length];
            switch (channel)
            {
                case SingleTextureChannel.R:
                    for (int i = 0; i < pixels32.Length; ++i)
                    {
                        Color32 color32 = pixels32[i];
                        pixels[i] = new Color32(color32.r, color32.r, color32.r, byte.MaxValue);
                    }
                    break;
                case SingleTextureChannel.G:
                    for (int i = 0; i < pixels32.Length; ++i)
                    {
                        Color32 color32 = pixels32[i];
                        pixels[i] = new Color32(color32.g, color32.g, color32.g, byte.MaxValue);
                    }
                    break;
                case SingleTextureChannel.B:
                    for (int i = 0; i < pixels32.Length; ++i)
                    {
                        Color32 color32 = pixels32[i];
                        pixels[i] = new Color32(color32.b, color32.b, color32.b, byte.MaxValue);
                    }
                    break;
                case SingleTextureChannel.A:
                    for (int i = 0; i < pixels32.Length; ++i)
                    {
                        Color32 color32 = pixels32[i];
                        pixels[i] = new Color32(color32.a, color32.a, color32.a, byte.MaxValue);
                    }
                    break;
            }
            texture2D.SetPixels32(pixels);
            texture2D.Apply(true);
            return texture2D;
        }

        /// <summary>
        /// Turns a normal map packed with X in alpha and Y in green into an RGB map, so pixel
        /// (10,20,30,40) becomes (40,20,255,255). Blue is filled with 255 rather than rebuilt, and
        /// the output is created non-linear.
        /// </summary>
        public static Texture2D GetRgbNormalFromCompressed(Texture2D sourceTexture)
        {
            Color32[] pixels32 = sourceTexture.GetPixels32();
            Texture2D texture2D = CreateTextureLike(sourceTexture, TextureFormat.RGBA32, true, false);
            var pixels =  new Color32[pixels32.Length];
            for(int i = 0; i < pixels32.Length; ++i)
            {
                Color32 color32 = pixels32[i];
                pixels[i] = new Color32(color32.a, color32.g, byte.MaxValue, byte.MaxValue);
            }

            texture2D.SetPixels32(pixels);
            texture2D.filterMode = FilterMode.Trilinear;
            texture2D.Apply(true);
            return texture2D;
        }

        /// <summary>
        /// Inverse packing: red moves into alpha, green stays, and red and blue become 255, so
        /// (10,20,30,40) becomes (255,20,255,10). GetRgbNormalFromCompressed applied to that result
        /// gives (10,20,255,255).
        /// </summary>
        public static Texture2D GetCompressedNormalFromRgb(Texture2D sourceTexture)
        {
            Color32[] pixels32 = sourceTexture.GetPixels32();
            Texture2D texture2D = CreateTextureLike(sourceTexture, TextureFormat.RGBA32, true, true);
            var pixels =  new Color32[pixels32.Length];
            for(int i = 0; i < pixels32.Length; ++i)
            {
                Color32 color32 = pixels32[i];
                pixels[i] = new Color32(byte.MaxValue, color32.g, byte.MaxValue, color32.r);
            }

            texture2D.SetPixels32(pixels);
            texture2D.filterMode = FilterMode.Trilinear;
            texture2D.Apply(true);
            return texture2D;
        }

        /// <summary>
        /// Produces a CPU-readable copy of a texture, even one not marked readable, by blitting it
        /// to a temporary RenderTexture and reading that back. The mode sets the conversion used on
        /// the blit and whether the copy is flagged linear.
        /// </summary>
        public static Texture2D DuplicateTextureAsReadable(Texture2D source, RenderTextureReadWrite mode)
        {
            RenderTexture temporary = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.Default, mode);
            Graphics.Blit(source, temporary);
            RenderTexture active = RenderTexture.active;
            RenderTexture.active = temporary;
            Texture2D texture2D = new Texture2D(source.width, source.height, TextureFormat.RGBA32, true, mode == RenderTextureReadWrite.Linear);
            texture2D.filterMode = FilterMode.Trilinear;
            texture2D.wrapMode = TextureWrapMode.Repeat;
            texture2D.ReadPixels(new Rect(0f, 0f, (float)temporary.width, (float)temporary.height), 0, 0);
            texture2D.Apply();
            // Restored before the release so RenderTexture.active never points at a released
            // temporary.
            RenderTexture.active = active;
            RenderTexture.ReleaseTemporary(temporary);
            return texture2D;
        }

        public static Texture2D DuplicateTextureAsReadable(Texture2D source, bool linear)
        {
            return DuplicateTextureAsReadable(source, linear ? RenderTextureReadWrite.Linear : RenderTextureReadWrite.sRGB);
        }

        public enum SingleTextureChannel
        {
            R,
            G,
            B,
            A
        }

        /// <summary>
        /// Loads an image file into a new texture. Returns null when the file is missing or, with
        /// useEncryption, when header decryption yields null.
        /// </summary>
        public static Texture2D LoadTextureFromPath(string FilePath, bool useEncryption = false)
        {
            if(!System.IO.File.Exists(FilePath))
                return null;
            byte[] buffer = System.IO.File.ReadAllBytes(FilePath);
            // The 4x4 size is only a placeholder, because LoadImage resizes the texture to the
            // decoded image.
            Texture2D texture2D = new Texture2D(4, 4, TextureFormat.RGB24, true);
            if(useEncryption)
            {
                byte[] data = Dorlenia.HTTP.FileHeaderEncrypter.DecryptDataHeader(buffer);
                if(data == null)
                    return null;
                texture2D.LoadImage(data);
            }
            else
            {
                texture2D.LoadImage(buffer);
            }

            texture2D.filterMode = FilterMode.Trilinear;
            texture2D.wrapMode = TextureWrapMode.Clamp;
            texture2D.Apply(true);
            return texture2D;
        }
        
        /// <summary>
        /// Extension method: the sprite covers the whole texture, with the pivot at the centre, 100
        /// pixels per unit, a full-rect mesh and no border.
        /// </summary>
        public static Sprite CreateSpriteFromTexture(this Texture2D texture)
        {
            return Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect, Vector4.zero, false);
        }

        /// <summary>
        /// Copies only the size, filter mode and wrap mode from the source; format, mipmaps and
        /// colour space come from the arguments.
        /// </summary>
        private static Texture2D CreateTextureLike(Texture2D sourceTexture, TextureFormat format, bool mipmapSupport, bool linear)
        {
            Texture2D texture2D = new Texture2D(sourceTexture.width, sourceTexture.height, format, mipmapSupport, linear);
            texture2D.filterMode = sourceTexture.filterMode;
            texture2D.wrapMode = sourceTexture.wrapMode;
            return texture2D;
        }

        /// <summary>
        /// Returns the texture's size when it is the first seen or matches prevSize, passes
        /// prevSize through for a null texture, and returns null on any mismatch.
        /// </summary>
        internal static Vector2Int? ConditionalGetMaxSize(Vector2Int? prevSize, Texture texture)
        {
            if(texture == null)
                return prevSize;
            var size = new Vector2Int(texture.width, texture.height);
            if(prevSize.HasValue)
            {
                if(size.x != prevSize.Value.x || size.y != prevSize.Value.y)
                {
                    Debug.LogWarning("mismatching size, prev was " + prevSize.Value.ToString() + ", new is " + (size.ToString()));
                    if(size.x < prevSize.Value.x)
                        size.x = prevSize.Value.x;
                    if(size.y < prevSize.Value.y)
                        size.y = prevSize.Value.y;
                    return null;
                }
            }
            return size;
        }

        /// <summary>
        /// Gets pixels for MergeTextureChannels and goes through a temporary readable copy when the
        /// texture is not readable; a null texture gives null.
        /// </summary>
        private static Color32[] ConditionalGetPixels(Texture2D texture, bool linear, int expectedLength = 0)
        {
            Color32[] texturePixels = null;
            if(texture != null)
            {
                if(texture.isReadable)
                {
                    texturePixels = texture.GetPixels32();
                }
                else
                {
                    var readableTexture = DuplicateTextureAsReadable(texture, linear);
                    texturePixels = readableTexture.GetPixels32();
                    // Destroy cannot be used outside play mode, so DestroyImmediate frees the
                    // temporary copy there.
                    if(Application.isPlaying)
                        UnityEngine.Object.Destroy(readableTexture);
                    else
                        UnityEngine.Object.DestroyImmediate(readableTexture);
                    
                }
                // With expectedLength 0 the check is skipped; otherwise a length mismatch returns
                // null.
                if(expectedLength > 0 && texturePixels.Length != expectedLength)
                {
                    Debug.LogWarning("size mismatch");
                    return null;
                }
            }
            return texturePixels;
        }
    }
}
