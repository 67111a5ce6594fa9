/*
 * Loads PNG files into Texture2D objects and writes Texture2D or RenderTexture content out as PNG,
 * creating the target folder when needed. The RenderTexture path copies the pixels into a new
 * Texture2D and then reuses the Texture2D writer.
 */
using System.IO;
using UnityEngine;

namespace Dorlenia
{
    public static class PNGUtility
    {
        public static Texture2D LoadPNG(string filePath)
        {

            Texture2D tex = null;
            // A missing file returns null rather than throwing.
            if (File.Exists(filePath))
            {
                byte[] fileData = File.ReadAllBytes(filePath);
                tex = new Texture2D(2, 2);
                tex.LoadImage(fileData); //..this will auto-resize the texture dimensions.
            }
            return tex;
        }

        public static void SavePNG(Texture2D texture, string filePath)
        {
            if (texture == null)
            {
                Debug.LogError("called SavePNG with texture null");
                return;
            }

            byte[] bytes = texture.EncodeToPNG();

            string parent = Path.GetDirectoryName(filePath);
            // A file name with no directory part gives an empty parent, so the file is written
            // relative to the working directory and no folder is created.
            if (!string.IsNullOrEmpty(parent) && !Directory.Exists(parent))
                Directory.CreateDirectory(parent);

            File.WriteAllBytes(filePath, bytes);
        }

        public static void SavePNG(RenderTexture renderTexture, string filePath)
        {
            if (renderTexture == null)
            {
                Debug.LogError("called SavePNG with texture null");
                return;
            }

            Texture2D tex = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;

            // ReadPixels copies from whichever RenderTexture is active, so the source is made
            // active for the read and the previous one is restored afterwards.
            RenderTexture oldrt = RenderTexture.active;
            RenderTexture.active = renderTexture;
            tex.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            tex.Apply();
            RenderTexture.active = oldrt;

            SavePNG(tex, filePath);
        }

        /// <summary>
        /// Marked obsolete with error set, so any call fails to compile. It copies the sprite's
        /// texture rectangle into a new texture only when the sprite's width differs from its
        /// texture's, and otherwise returns the sprite's texture itself.
        /// </summary>
        [System.Obsolete("DONT USE this, sprite.texture is both faster and better...", true)]
        public static Texture2D SpriteToTexture(Sprite sprite)
        {
            if (sprite == null)
            {
                Debug.LogError("called SpriteToTexture with sprite null");
                return null;
            }

            if (sprite.rect.width != sprite.texture.width)
            {
                Texture2D tex2d = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height);
                var pixels = sprite.texture.GetPixels((int)sprite.textureRect.x, (int)sprite.textureRect.y, (int)sprite.textureRect.width, (int)sprite.textureRect.height);
                tex2d.SetPixels(pixels);
                tex2d.Apply();
                return tex2d;
            }
            else
            {
                return sprite.texture;
            }
        }
    }
}
