/*
 * Describes a material as serialized data: a version, names, a shader type mapped to a shader
 * name, UV tiling, offset and rotation, and a list of per-channel texture and parameter settings.
 * After loading, AdjustForVersion checks the version and fills in fields that older files lack.
 * Clone returns a copy whose channel list is independent of the original's. Each channel can
 * encode its texture to PNG with GetPixels, and UpdateInMaterial later rebuilds the texture from
 * those bytes and writes the channel's values into a Material.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dorlenia.Lib3D
{
    /*
     * Header file for Materials
     * it describe how textures and material (aka colors) sit inside a unreal material
     */
    [Serializable]
    public class DorleniaMaterialHeader
    {
        /// <summary>
        /// Starts at CURRENT_VERSION; AdjustForVersion compares the stored value against it.
        /// </summary>
        public string version = CURRENT_VERSION;
        private const string CURRENT_VERSION = "1.9.6";
        public string keyName;
        public string displayName;
        public string category;
        public ShaderTypes shader;
        public enum ShaderTypes
        {
            Master = 0,
            MasterCutOut = 1,
            MasterGlass = 2,
            ClearCoat = 3
        }

        public List<MaterialTextureChannelData> channels = new List<MaterialTextureChannelData>();

        public string GetFileName()
        {
            // The file name is keyName with the material format's extension appended.
            return keyName + DorleniaMaterialFormat.extension;
        }

        private static readonly Dictionary<ShaderTypes, string> shaderMapping = new Dictionary<ShaderTypes, string>
        {
            {ShaderTypes.Master, UnrealLikeMaterialUtility.UNREAL_MASTER },
            {ShaderTypes.MasterCutOut, UnrealLikeMaterialUtility.UNREAL_MASTER_TRANSP },
            {ShaderTypes.MasterGlass, UnrealLikeMaterialUtility.UNREAL_MASTER_GLASS },
            {ShaderTypes.ClearCoat, UnrealLikeMaterialUtility.UNREAL_CLEAR_COAT },
        };

        public static ShaderTypes ShaderTypeFromName(string name)
        {
            // Looks up by shader name. An unknown name matches nothing, and the default pair's Key
            // is ShaderTypes.Master (0), so unknown names come back as Master.
            return shaderMapping.FirstOrDefault(x => x.Value == name).Key;
        }

        public static string ShaderNameFromType(ShaderTypes type)
        {
            // Throws KeyNotFoundException for a value outside the four mapped members, such as an
            // unlisted integer cast to ShaderTypes.
            return shaderMapping[type];
        }
        public Vector2 tiling = Vector2.one;
        public Vector2 offset = Vector2.zero;
        public float uvRotation;

        public int invertOpacity;

        /**
         * We very rarely set the version so we need some way to fix it up the old files
         * this function tries to fixup basing on the old header version
         */
        public void AdjustForVersion()
        {
            // Version parsing throws if version is null or not a dotted number.
            Version curent = new Version(CURRENT_VERSION);
            Version actual = new Version(version);
            if (actual > curent)
            {
                Debug.LogError($"material file version= {version}, max supported version= {CURRENT_VERSION}, please update the App");
                throw new Exception($"material file version= {version}, max supported version= {CURRENT_VERSION}, please update the App");
            }
            // For files at 1.9.5 or older, an empty textureName is filled from channelName. For
            // example, "1.9.4" is adjusted, "1.9.6" passes through unchanged, and "2.0.0" is
            // rejected above.
            if (actual <= new Version("1.9.5"))
            {
                foreach (var channel in channels)
                {
                    if (String.IsNullOrEmpty(channel.textureName))
                    {
                        channel.textureName = channel.channelName;

                    }
                }
            }
        }

        public DorleniaMaterialHeader Clone()
        {
            // MemberwiseClone copies value fields and references; the channel list is then rebuilt
            // from channel clones, so edits to the copy's channels leave the original alone.
            var other = (DorleniaMaterialHeader)MemberwiseClone();
            other.channels = new List<MaterialTextureChannelData>(channels.Count);
            foreach (var channel in channels)
            {
                other.channels.Add(channel.Clone());
            }

            return other;
        }

    }

    [Serializable]
    public class MaterialTextureChannelData
    {
        public string channelName = "";
        public string textureName;
        internal Texture2D texture;
        internal bool HasTexture => texture != null;
        public float minStrenght;
        public float maxStrenght = 1;
        public string colorHex = "#FFFFFFFF";
        public float hdrIntensity;
        public float generic1;
        public float generic2;
        public float generic3;
        public bool linear;


        public MaterialTextureChannelData() { }

        public MaterialTextureChannelData(string name, Texture2D texture, bool linear, float min = 0, float max = 1, string hex = "#FFFFFFFF", float hdrIntensity = 0, float generic1 = 0, float generic2 = 0, float generic3 = 0)
        {
            Init(name, texture, linear, min, max, hex, hdrIntensity, generic1, generic2, generic3);
        }

        public MaterialTextureChannelData Clone()
        {
            // Shallow copy: the clone shares the original's texture reference.
            var other = (MaterialTextureChannelData)MemberwiseClone();
            return other;
        }

        public void Init(string name, Texture2D texture, bool linear, float min = 0, float max = 1, string hex = "#FFFFFFFF", float hdrIntensity = 0, float generic1 = 0, float generic2 = 0, float generic3 = 0)
        {
            channelName = name;
            // textureName is set to the channel name only when a texture is given, and to null
            // otherwise.
            textureName = texture != null ? channelName : null;
            this.texture = texture;
            this.minStrenght = min;
            this.maxStrenght = max;
            this.colorHex = hex;
            this.hdrIntensity = hdrIntensity;
            this.generic1 = generic1;
            this.generic2 = generic2;
            this.generic3 = generic3;
            this.linear = linear;
        }

        public void Reset()
        {
            // channelName and textureName are left as they are.
            texture = null;
            this.minStrenght = 0;
            this.maxStrenght = 1;
            this.colorHex = "#FFFFFFFF";
            this.hdrIntensity = 0;
            this.generic1 = 0;
            this.generic2 = 0;
            this.generic3 = 0;
            this.linear = false;
        }

        /**
        * Encodes the texture as PNG bytes.
        */
        public byte[] GetPixels()
        {
            if (texture == null)
            {
                return null;
            }
            byte[] pixels;
            // A readable texture is encoded directly. Any other texture is first copied into a
            // readable duplicate, which is destroyed after encoding: Destroy in play mode, and
            // DestroyImmediate in the editor, where Destroy is not allowed.
            if (texture.isReadable)
            {
                pixels = texture.EncodeToPNG();
            }
            else
            {
                Texture2D dup = TexturesUtility.DuplicateTextureAsReadable(texture, linear);
                pixels = dup.EncodeToPNG();

                if (Application.isPlaying)
                {
                    UnityEngine.Object.Destroy(dup);
                }
                else
                {
                    UnityEngine.Object.DestroyImmediate(dup);
                }
            }


            return pixels;
        }

        /**
         *  Updates the is stored into a loaded material
         *  Uses parameter names (not keywords) for the various channels
         */
        public void UpdateInMaterial(Material mat, byte[] pixels,
             string textureParam,
             string minParam = "",
             string maxParam = "",
             string colorParam = "",
             string intensityParam = "",
             string generic1Param = "",
             string generic2Param = "",
             string generic3Param = ""
            )
        {

            if (pixels != null && !String.IsNullOrEmpty(textureParam))
            {
                // LoadImage resizes the texture to the PNG's size, and Apply(true) then rebuilds
                // the mipmaps before the texture is assigned.
                texture = new Texture2D(4, 4
                    , TextureFormat.RGB24
                    , true, linear);
                texture.name = this.channelName;

                texture.LoadImage(pixels);
                texture.filterMode = FilterMode.Trilinear;
                texture.Apply(true);
                mat.SetTexture(textureParam, texture);
            }
            else
            {
                // Without pixels or a parameter name, the texture slot is cleared.
                mat.SetTexture(textureParam, null);
            }



            // Each value is written only when its property name is non-empty, so the empty
            // defaults skip it.
            if (!String.IsNullOrEmpty(minParam))
            {
                mat.SetFloat(minParam, minStrenght);
            }
            if (!String.IsNullOrEmpty(maxParam))
            {
                mat.SetFloat(maxParam, maxStrenght);
            }

            if (!String.IsNullOrEmpty(colorParam))
            {
                // An unparsable colorHex sets black and logs a warning.
                Color color = Dorlenia.ExtendColors.ColorExtensions.ColorFromHexString(colorHex);
                mat.SetColor(colorParam, color);
            }

            if (!String.IsNullOrEmpty(intensityParam))
            {
                mat.SetFloat(intensityParam, hdrIntensity);
            }

            if (!String.IsNullOrEmpty(generic1Param))
            {
                mat.SetFloat(generic1Param, generic1);
            }
            if (!String.IsNullOrEmpty(generic2Param))
            {
                mat.SetFloat(generic2Param, generic2);
            }
            if (!String.IsNullOrEmpty(generic3Param))
            {
                mat.SetFloat(generic3Param, generic3);
            }
        }
    }
}
