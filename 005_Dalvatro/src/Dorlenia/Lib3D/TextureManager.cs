/*
 * Loads textures by path and shares them through reference counts, so repeated requests for one
 * path return the same Texture. CreateTextureFromPath finds or creates an entry in allTextures and
 * adds a reference to it. FreeTexture finds the entry by texture and drops one reference,
 * releasing the texture when the count reaches zero. A texture comes either from Resources or from
 * a PNG file, and is released in the matching way.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dorlenia.Lib3D
{
    /// <summary>
    /// manages texture retrieval
    /// </summary>
    [AddComponentMenu("Dorlenia/Lib3D/Materials/TextureManager")]
    public class TextureManager : SingleAccessPoint<TextureManager>
    {

        /// <summary>
        /// One cache entry. path is the lookup key, refCount counts outstanding requests, and
        /// textureSource decides how the texture is released.
        /// </summary>
        class TextureData
        {
            public string path = "";
            public int refCount;
            public Texture tex;
            public TextureFileSource textureSource;
        }

        /// <summary>
        /// defines where to load texture from
        /// </summary>
        public enum TextureFileSource
        {
            Resources,
            Persistent
        }

        public Texture CreateTextureFromPath(string path, TextureFileSource sourcePath = TextureFileSource.Resources)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            // Example: two calls for the same path return one texture with refCount 2, and it is
            // released only after two FreeTexture calls.
            return AddTex(path, sourcePath).tex;
        }

        public void FreeTexture(Texture tex)
        {
            if (tex == null)
            {
                return;
            }
            RemoveTex(tex);
        }

        void DebugPrintAllTextures()
        {
            for (int i = 0; i < allTextures.Count; i++)
            {
                TextureData curMat = allTextures[i];
                VerbosePrint("mat[" + i + "] count=" + curMat.refCount + " id='" + curMat.path);
            }
        }

        /// <summary>
        /// Both lookups are linear searches over the cache. Looking up by texture is what lets
        /// callers free a texture without knowing its path.
        /// </summary>
        TextureData FindTex(Texture tex)
        {
            return allTextures.Find(delegate (TextureData x)
            {
                return x.tex == tex;
            });
        }

        TextureData FindTex(string path)
        {
            return allTextures.Find(delegate (TextureData x)
            {
                return x.path == path;
            });
        }

        Texture LoadTexFromResources(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            VerbosePrint("LoadTexFromResources " + path);
            Texture asset = Resources.Load<Texture>(path);
            // A missing asset is logged and returned as null, and the caller still records an
            // entry for that path.
            if (asset == null)
            {
                Debug.LogError("Texture " + path + " not found");
            }
            return asset;
        }

        Texture LoadTexFromPersistent(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            VerbosePrint("LoadTexFromPersistent " + path);
            Texture2D asset = PNGUtility.LoadPNG(path);
            if (asset == null)
            {
                Debug.LogError("Texture " + path + " not found");
            }
            return asset;
        }

        /// <summary>
        /// adds a reference to the texture at the given path, loading it from the given source on first use
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        TextureData AddTex(string path, TextureFileSource sourcePath)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            VerbosePrint("AddTex " + path);
            // The cache is keyed by path alone, so a later request for a cached path returns the
            // existing texture whatever source it names.
            TextureData textureData = FindTex(path);
            if (textureData == null)
            {
                VerbosePrint("\tnew entry");
                textureData = new TextureData();
                textureData.path = path;
                if (sourcePath == TextureFileSource.Resources)
                {
                    textureData.tex = LoadTexFromResources(path);
                    textureData.textureSource = TextureFileSource.Resources;
                }
                else
                if (sourcePath == TextureFileSource.Persistent)
                {
                    textureData.tex = LoadTexFromPersistent(path);
                    textureData.textureSource = TextureFileSource.Persistent;
                }
                else
                {
                    textureData.tex = null;
                    Debug.LogError("sourcePath type not implemented: " + sourcePath);
                }
                allTextures.Add(textureData);
            }
            // The count increases for new and existing entries alike, so each call needs one
            // matching release.
            textureData.refCount ++;
            return textureData;
        }

        /// <summary>
        /// tries to free texture (when the refcount reach 0 the texture is released) ; if the texture does not exists, nothing happens (already freed) ;
        /// used for internal use only
        /// </summary>
        /// <param name="data"></param>
        void ReleaseTex(TextureData data)
        {
            if (data == null)
            {
                return;
            }
            VerbosePrint("ReleaseTex " + data.tex.name);
            // The count is decremented first, and the texture is released once it reaches zero or
            // below. Resources assets are unloaded, and PNG-loaded textures are destroyed as
            // runtime objects.
            if (--data.refCount <= 0)
            {
                VerbosePrint("\tdestroy texture");
                if (data.tex != null)
                {
                    if (data.textureSource == TextureFileSource.Resources)
                    {
                        Resources.UnloadAsset(data.tex);
                    }
                    else
                    if (data.textureSource == TextureFileSource.Persistent)
                    {
                        Destroy(data.tex);
                    }
                }
                data.tex = null;
                // Removing the entry means a later request for the same path loads the texture
                // again.
                allTextures.Remove(data);
            }
        }

        void RemoveTex(Texture toRemove)
        {
            if (toRemove == null)
            {
                return;
            }
            VerbosePrint("RemoveTex " + toRemove.name);
            TextureData data = FindTex(toRemove);
            if (data == null)
            {
                // Freeing a texture that the manager did not load, or has already freed, is logged
                // and otherwise ignored.
                Debug.LogError("Texture " + toRemove.name + " not found");
                return;
            }
            ReleaseTex(data);
        }

        List<TextureData> allTextures = new List<TextureData>();

        static void VerbosePrint(string msg)
        {
        }
    }
}
