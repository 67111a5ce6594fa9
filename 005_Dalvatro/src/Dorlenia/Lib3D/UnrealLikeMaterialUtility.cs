/*
 * Provides a component that pins its object's world rotation to its value at Awake, plus helpers
 * that switch materials between related shader variants by name. The master shaders come in
 * opaque, transparent and glass forms, each with a cut and an uncut variant; clear coat has only
 * cut and uncut forms. The lookup tables map a current shader name to the target variant, with a
 * "default" entry for unlisted names. After each switch through Shader.Find,
 * UpdateMaterialProperties re-derives the shader keywords from the material's textures and flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Dorlenia.ExtendMaterials;

namespace Dorlenia.Lib3D
{
    /// <summary>
    /// Captures the world rotation once in Awake. LateUpdate runs after every Update each frame, so
    /// rotation changes made during Update, including by parents, are overwritten before rendering,
    /// while position still follows the parent.
    /// </summary>
    public class PreventRotation : MonoBehaviour
    {
        private Quaternion rotation;

        void Awake()
        {
            rotation = transform.rotation;
        }

        void LateUpdate()
        {
            transform.rotation = rotation;
        }
    }

    public static class UnrealLikeMaterialUtility
    {
        static readonly string UNREAL_PREFIX = "Dorlenia/Unreal Like/";
        static readonly string DECAL_PREFIX = "Dorlenia/Decal/";
        public static readonly string UNREAL_MASTER = UNREAL_PREFIX + "Master Material";
        public static readonly string UNREAL_MASTER_TRANSP = UNREAL_PREFIX + "Master Material (Transparent)";
        public static readonly string UNREAL_MASTER_GLASS = UNREAL_PREFIX + "Master Material Glass (Double Face)";
        public static readonly string UNREAL_CLEAR_COAT = UNREAL_PREFIX + "Clear Coat";

        static readonly string UNREAL_PREFIX_CUT = UNREAL_PREFIX + "Cut Support/";
        public static readonly string UNREAL_MASTER_CUT = UNREAL_PREFIX_CUT + "Master Material - Cut";
        public static readonly string UNREAL_MASTER_TRANSP_CUT = UNREAL_PREFIX_CUT + "Master Material - Cut (Transparent)";
        public static readonly string UNREAL_MASTER_GLASS_CUT = UNREAL_PREFIX_CUT + "Master Material - Cut Glass (Double Face)";
        public static readonly string UNREAL_CLEAR_COAT_CUT = UNREAL_PREFIX_CUT + "Clear Coat - Cut";

        /// <summary>
        /// Cutout targets the transparent variant and keeps the cut or uncut form. A "default"
        /// mapped to an empty name, here and in the other tables, makes callers leave the shader
        /// unchanged.
        /// </summary>
        static readonly Dictionary<string, string> toCutoutShader = new Dictionary<string, string>
        {
            { UNREAL_MASTER, UNREAL_MASTER_TRANSP },
            { UNREAL_MASTER_GLASS, UNREAL_MASTER_TRANSP },
            { UNREAL_MASTER_CUT, UNREAL_MASTER_TRANSP_CUT },
            { UNREAL_MASTER_GLASS_CUT, UNREAL_MASTER_TRANSP_CUT },
            { "default", "" },
        };

        static readonly Dictionary<string, string> toGlassShader = new Dictionary<string, string>
        {
            { UNREAL_MASTER, UNREAL_MASTER_GLASS },
            { UNREAL_MASTER_TRANSP, UNREAL_MASTER_GLASS },
            { UNREAL_MASTER_CUT, UNREAL_MASTER_GLASS_CUT },
            { UNREAL_MASTER_TRANSP_CUT, UNREAL_MASTER_GLASS_CUT },
            { "default", "" },
        };


        static readonly Dictionary<string, string> toOpaqueShader = new Dictionary<string, string>
        {
            { UNREAL_MASTER_TRANSP, UNREAL_MASTER },
            { UNREAL_MASTER_GLASS, UNREAL_MASTER },
            { UNREAL_MASTER_TRANSP_CUT, UNREAL_MASTER_CUT },
            { UNREAL_MASTER_GLASS_CUT, UNREAL_MASTER_CUT },
            { "default", "" },
        };

        /// <summary>
        /// Unlike the other tables, the default here is a real shader: any unlisted shader becomes
        /// the cut master. Names that are already cut map to themselves.
        /// </summary>
        static readonly Dictionary<string, string> toCutShader = new Dictionary<string, string>
        {
            { UNREAL_MASTER, UNREAL_MASTER_CUT },
            { UNREAL_MASTER_TRANSP, UNREAL_MASTER_TRANSP_CUT },
            { UNREAL_MASTER_GLASS, UNREAL_MASTER_GLASS_CUT },
            { UNREAL_MASTER_CUT, UNREAL_MASTER_CUT },
            { UNREAL_MASTER_TRANSP_CUT, UNREAL_MASTER_TRANSP_CUT },
            { UNREAL_MASTER_GLASS_CUT, UNREAL_MASTER_GLASS_CUT },

            { UNREAL_CLEAR_COAT, UNREAL_CLEAR_COAT_CUT },
            { UNREAL_CLEAR_COAT_CUT, UNREAL_CLEAR_COAT_CUT },
            { "default", UNREAL_MASTER_CUT },
        };

        static readonly Dictionary<string, string> toUncutShader = new Dictionary<string, string>
        {
            { UNREAL_MASTER_CUT, UNREAL_MASTER },
            { UNREAL_MASTER_TRANSP_CUT, UNREAL_MASTER_TRANSP },
            { UNREAL_MASTER_GLASS_CUT, UNREAL_MASTER_GLASS },
            { UNREAL_CLEAR_COAT_CUT, UNREAL_CLEAR_COAT },
            { "default", "" },
        };


        /// <summary>
        /// Matches the shader name by ordinal prefix, so decal shaders count as well;
        /// IsDecalMaterial checks only the decal prefix.
        /// </summary>
        public static bool IsUnrealLikeMaterial(this Material mat)
        {
            if (mat == null)
            {
                return false;
            }

            return mat.shader.name.StartsWith(UNREAL_PREFIX, StringComparison.Ordinal) || mat.shader.name.StartsWith(DECAL_PREFIX, StringComparison.Ordinal);
        }

        public static bool IsDecalMaterial(Material mat)
        {
            if (mat == null)
            {
                return false;
            }

            return mat.shader.name.StartsWith(DECAL_PREFIX, StringComparison.Ordinal);
        }


        /// <summary>
        /// Properties that a shader doesn't declare are skipped, so one routine serves every
        /// variant. Each keyword is driven by the texture assigned to its property, passed to
        /// SetKeyword from MaterialExtensions. _FRESNEL is on only when _FresnelEnable is exactly
        /// 1.
        /// </summary>
        public static void UpdateMaterialProperties(Material material)
        {
            if (material.HasProperty("_OpacityMask"))
            {
                material.SetKeyword("_OPACITYMASK", material.GetTexture("_OpacityMask"));
            }

            if (material.HasProperty("_GlossMap"))
            {
                material.SetKeyword("_GLOSSMAP", material.GetTexture("_GlossMap"));
            }

            if (material.HasProperty("_MetallicMap"))
            {
                material.SetKeyword("_METALLICMAP", material.GetTexture("_MetallicMap"));
            }

            if (material.HasProperty("_OcclusionMap"))
            {
                material.SetKeyword("_OCCLUSIONMAP", material.GetTexture("_OcclusionMap"));
            }

            if (material.HasProperty("_BumpMap"))
            {
                material.SetKeyword("_NORMALMAP", material.GetTexture("_BumpMap"));
            }

            if (material.HasProperty("_ColorBlendMask"))
            {
                material.SetKeyword("_COLORBLEND", material.GetTexture("_ColorBlendMask"));
            }

            if (material.HasProperty("_DirtNormalMap"))
            {
                material.SetKeyword("_DIRTNORMALMAP", material.GetTexture("_DirtNormalMap"));
            }

            if (material.HasProperty("_FlakesNormalMap"))
            {
                material.SetKeyword("_FLAKES", material.GetTexture("_FlakesNormalMap"));
            }

            if (material.HasProperty("_CoatBumpMap"))
            {
                material.SetKeyword("_COATNORMALMAP", material.GetTexture("_CoatBumpMap"));
            }

            if (material.HasProperty("_FresnelEnable"))
            {
                material.SetKeyword("_FRESNEL", material.GetInt("_FresnelEnable") == 1);
            }
        }

        /// <summary>
        /// Opaque and Cutout use their own tables, and any other blend mode goes to glass. A shader
        /// missing from the chosen table hits "default" and stays unchanged; for example, Master
        /// Material with Opaque has no entry.
        /// </summary>
        public static void SetBlendMode(Material mat, MaterialExtensions.BlendMode blendMode)
        {
            string newShader;
            if (blendMode == MaterialExtensions.BlendMode.Opaque)
            {
                if (!toOpaqueShader.TryGetValue(mat.shader.name, out newShader))
                {
                    newShader = toOpaqueShader["default"];
                }
            }
            else if (blendMode == MaterialExtensions.BlendMode.Cutout)
            {
                if (!toCutoutShader.TryGetValue(mat.shader.name, out newShader))
                {
                    newShader = toCutoutShader["default"];
                }
            }
            else
            {
                if (!toGlassShader.TryGetValue(mat.shader.name, out newShader))
                {
                    newShader = toGlassShader["default"];
                }
            }


            // An empty name leaves the shader alone and also skips the keyword update.
            if (!string.IsNullOrEmpty(newShader))
            {
                mat.shader = Shader.Find(newShader);

                UpdateMaterialProperties(mat);
            }
        }

        /// <summary>
        /// Example: enabling cut on a shader missing from the table selects Master Material - Cut,
        /// and disabling it on Clear Coat - Cut returns Clear Coat.
        /// </summary>
        public static void SetCutMode(Material mat, bool cutSupportEnable)
        {
            string newShader;
            if (cutSupportEnable)
            {
                if (!toCutShader.TryGetValue(mat.shader.name, out newShader))
                {
                    newShader = toCutShader["default"];
                }
            }
            else
            {
                if (!toUncutShader.TryGetValue(mat.shader.name, out newShader))
                {
                    newShader = toUncutShader["default"];
                }
            }


            if (!string.IsNullOrEmpty(newShader))
            {
                mat.shader = Shader.Find(newShader);

                UpdateMaterialProperties(mat);
            }
        }

        /// <summary>
        /// Falls back to the given name rather than the "default" entry, so an unlisted name comes
        /// back unchanged and a cut name comes back uncut.
        /// </summary>
        public static string GetUncutShaderName(string shaderName)
        {
            if (!toUncutShader.TryGetValue(shaderName, out string newShader))
            {
                newShader = shaderName;
            }

            return newShader;
        }
    }
}
