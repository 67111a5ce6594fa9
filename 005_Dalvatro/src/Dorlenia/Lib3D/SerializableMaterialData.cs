/*
 * Describes a material as its shader name plus a list of named properties whose values are kept as
 * strings for XML serialisation. Each PropertyData reads one property from a material and writes
 * it back, and for texture slots it also releases the texture it loaded. Textures are stored by
 * name and loaded back from Resources through the reference-counted TextureManager.
 * SaveTexturesList gathers the texture paths of the properties into a text file, merging them with
 * the lines already there.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using System.Globalization;
using Dorlenia.ExtendColors;

namespace Dorlenia.Lib3D
{
    public class SerializableMaterialData
    {
        /// <summary>
        /// Texture and Normal are handled the same way when loading, freeing and listing. Tiling
        /// and Offset target a texture's scale and offset and carry a Vector2.
        /// </summary>
        public enum PropertyType
        {
            Texture = 0,
            Color = 1,
            Float = 2,
            Vector = 3,

            Normal = 100,
            Tiling = 200, // for legacy, use vector4 instead
            Offset = 201, // for legacy, use vector4 instead
        }

        public class PropertyData
        {
            public string name;

            public PropertyType type;

            public string value;

            /// <summary>
            /// This field is excluded from the XML, so it holds a value only when set at runtime.
            /// Save combines it with the project data folder.
            /// </summary>
            [XmlIgnore]
            public string path;

            /// <summary>
            /// set the material value in the material ; the value is extracted from this property data ; textures are loaded through the texture manager
            /// </summary>
            /// <param name="mat"></param>
            public void SetValueInMaterial(Material mat)
            {
                switch (type)
                {
                    case PropertyType.Texture:
                        // value is passed to the manager as a Resources path; an empty value gives
                        // a null texture, which clears the slot. Each call adds one manager
                        // reference, which FreeProperty is meant to release.
                        Texture tex = SingleAccessPoint<TextureManager>.instance.CreateTextureFromPath(value, TextureManager.TextureFileSource.Resources);
                        mat.SetTexture(name, tex);
                        break;
                    case PropertyType.Normal:
                        Texture nor = SingleAccessPoint<TextureManager>.instance.CreateTextureFromPath(value, TextureManager.TextureFileSource.Resources);
                        mat.SetTexture(name, nor);
                        break;
                    case PropertyType.Float:
                        float flo;
                        // The invariant culture is tried first so that values written by
                        // GetValueFromMaterial parse anywhere. The current culture is the
                        // fallback: "0,5" fails invariantly but parses as 0.5 under a culture that
                        // uses a decimal comma. If both attempts fail, the material keeps its
                        // current value.
                        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out flo) || float.TryParse(value, out flo))
                            mat.SetFloat(name, flo);
                        break;
                    case PropertyType.Color:
                        Color clr = value.ColorFromHexString();
                        mat.SetColor(name, clr);
                        break;
                    case PropertyType.Vector:
                        Vector4 vec = XmlSerialize<Vector4>.Deserialize(value);
                        mat.SetVector(name, vec);
                        break;
                    case PropertyType.Tiling:
                        Vector2 tiling = XmlSerialize<Vector2>.Deserialize(value);
                        mat.SetTextureScale(name, tiling);
                        break;
                    case PropertyType.Offset:
                        Vector2 offset = XmlSerialize<Vector2>.Deserialize(value);
                        mat.SetTextureOffset(name, offset);
                        break;
                    default:
                        Debug.LogError("invalid material property type '" + type + "' for property '" + name + "'");
                        break;
                }
            }

            /// <summary>
            /// free the textures asset
            /// </summary>
            /// <param name="mat"></param>
            public void FreeProperty(Material mat)
            {
                // Only texture slots hold manager references, so other types need nothing freed.
                // The slot is cleared before the reference is dropped, so the material never
                // points to an unloaded texture.
                switch (type)
                {
                    case PropertyType.Texture:
                        Texture textura = mat.GetTexture(name);
                        mat.SetTexture(name, null);
                        SingleAccessPoint<TextureManager>.instance.FreeTexture(textura);
                        break;
                    case PropertyType.Normal:
                        Texture normalr = mat.GetTexture(name);
                        mat.SetTexture(name, null);
                        SingleAccessPoint<TextureManager>.instance.FreeTexture(normalr);
                        break;
                }
            }

            /// <summary>
            /// retrieve data from a material property
            /// </summary>
            /// <param name="mat"></param>
            /// <param name="propName"></param>
            /// <param name="propType"></param>
            public void GetValueFromMaterial(Material mat, string propName, PropertyType propType)
            {
                // Name and type are overwritten before reading, so one instance can be reused for
                // any property.
                name = propName;
                type = propType;
                switch (type)
                {
                    case PropertyType.Texture:
                        Texture textura = mat.GetTexture(name);
                        if (textura != null)
                        {
                            // Only the texture's asset name is stored, and SetValueInMaterial
                            // later passes it to the manager as the Resources path.
                            value = textura.name;
                        }
                        else
                        {
                            value = "";//setting empty string
                        }
                        break;
                    case PropertyType.Normal:
                        Texture normalr = mat.GetTexture(name);
                        if (normalr != null)
                        {
                            value = normalr.name;
                        }
                        else
                        {
                            value = "";//setting empty string
                        }
                        break;
                    case PropertyType.Float:
                        // Uses the invariant culture so the value reloads the same under any culture.
                        value = mat.GetFloat(name).ToString(CultureInfo.InvariantCulture);
                        break;
                    case PropertyType.Color:
                        value = mat.GetColor(name).ToHexString(true, true);
                        break;
                    case PropertyType.Vector:
                        Vector4 vecty = mat.GetVector(name);
                        value = XmlSerialize<Vector4>.Serialize(vecty);
                        break;
                    case PropertyType.Tiling:
                        Vector2 tiling = mat.GetTextureScale(name);
                        value = XmlSerialize<Vector2>.Serialize(tiling);
                        break;
                    case PropertyType.Offset:
                        Vector2 offset = mat.GetTextureOffset(name);
                        value = XmlSerialize<Vector2>.Serialize(offset);
                        break;
                    default:
                        Debug.LogError("invalid material property type '" + type + "' for property '" + name + "'");
                        break;
                }
            }

            public void Save(HashSet<string> hashSet)
            {
                // Non-texture properties add nothing. The line is the type name, then "] ", then
                // the full path, and the set drops repeats.
                if (this.type != PropertyType.Texture && this.type != PropertyType.Normal)
                    return;
                string filepath = Path.Combine(Application.dataPath, path);
                string line = this.type.ToString() + "] " + filepath;
                hashSet.Add(line);
            }
        }

        public string shaderName;

        public List<PropertyData> properties = new List<PropertyData>();

        [XmlIgnore]
        public Material material;

        public void SaveTexturesList(string outputFile, bool overwrite = false)
        {
            // Lines already in the file seed the set, so repeated calls build up paths without
            // duplicates. The file is then rewritten in the set's iteration order, which is not
            // guaranteed to match the input order.
            string[] inputLines = new string[0];
            if (File.Exists(outputFile))
            {
                inputLines = File.ReadAllLines(outputFile);
            }
            HashSet<string> hashSet = new HashSet<string>(inputLines);
            foreach (PropertyData curProp in this.properties)
            {
                curProp.Save(hashSet);
            }
            string[] resultLines = new string[hashSet.Count];
            hashSet.CopyTo(resultLines);
            File.WriteAllLines(outputFile, resultLines);
        }
    }
}
