/*
 * Copies and adjusts Unity materials for shaders that layer a masked decal over a base surface.
 * SetPrimaryMaterial and SetDecalMaterial copy textures, tiling, offsets, colour, gloss and
 * metallic values from a plain material, either into the base slots or into the slots prefixed
 * with _Decal_. Each setter that can change a normal or metallic texture ends with
 * SetMaterialKeywords, so the shader keywords follow the textures that are assigned.
 */
using UnityEngine;
using Dorlenia.ExtendMaterials;

namespace Dorlenia.Lib3D
{
    /// <summary>
    /// contains everything that is usefull when dealing with materials and decals
    /// </summary>
    public static class DecalMaterialUtility
    {
        /// <summary>
        /// The Material constructor copies the shader and properties. The invert flag and its
        /// keyword are then copied again by name, and the keywords are recomputed from the textures
        /// the copy holds.
        /// </summary>
        public static Material CreateFrom(Material src)
        {
            Material newMat = new Material(src);
            //copy decal flag
            newMat.CopyIntPropertyFrom(src, "_InvertMask");
            newMat.CopyKeywordFrom(src, "_INVERT_MASK");
            SetMaterialKeywords(newMat);//copy normal maps keywords
            return newMat;
        }

        public static bool IsDecalMaterial(Material mat)
        {
            // A null material returns false instead of throwing. The match is on exact shader
            // names.
            if (mat == null) return false;
            return mat.shader.name == "Dorlenia/Simplified Standard"
                || mat.shader.name == "Dorlenia/Decal/Standard with Masked Decal"
                || mat.shader.name == "Dorlenia/Decal/Masked Decal";
        }

        public static void SetPrimaryMaterial(Material mat, Material newBackground)
        {
            CopyTexture(newBackground, mat, "_MainTex");
            mat.SetColor("_Color", newBackground.GetColor("_Color"));
            CopyTexture(newBackground, mat, "_MetallicGlossMap");
            CopyFloat(newBackground, mat, "_Glossiness");
            CopyFloat(newBackground, mat, "_Metallic");
            CopyTexture(newBackground, mat, "_BumpMap");
            CopyFloat(newBackground, mat, "_BumpScale");
            SetMaterialKeywords(mat);
        }

        public static void SetDecalMaterial(Material mat, Material newDecal)
        {
            // Values are read from the source's ordinary slots and written to the _Decal_ slots,
            // so any standard-style material can act as a decal source.
            CopyTexture(newDecal, mat, "_MainTex", "_Decal_MainTex");
            mat.SetColor("_Decal_Color", newDecal.GetColor("_Color"));
            CopyTexture(newDecal, mat, "_MetallicGlossMap", "_Decal_MetallicGlossMap");
            CopyFloat(newDecal, mat, "_Glossiness", "_Decal_Glossiness");
            CopyFloat(newDecal, mat, "_Metallic", "_Decal_Metallic");
            CopyTexture(newDecal, mat, "_BumpMap", "_Decal_BumpMap");
            CopyFloat(newDecal, mat, "_BumpScale", "_Decal_BumpScale");
            SetMaterialKeywords(mat);
        }

        public static void SetDecalMask(Material mat, Texture mask)
        {
            // No keywords are refreshed here, because SetMaterialKeywords reads no mask property.
            mat.SetTexture("_DetailMask", mask);
        }

        public static void SetDetailNormal(Material mat, Texture normal)
        {
            mat.SetTexture("_DetailNormalMap", normal);

            SetMaterialKeywords(mat);
        }

        public static void SetMaterialKeywords(Material material)
        {
            // A Texture converts to true only when one is assigned. _NORMALMAP is on if any of the
            // base, decal or detail normal maps is set. For example, a material with only
            // _DetailNormalMap set still gets _NORMALMAP, and also _DETAIL_MULX2.
            material.SetKeyword("_NORMALMAP", material.GetTexture("_BumpMap") || material.SafeGetTexture("_Decal_BumpMap") || material.GetTexture("_DetailNormalMap"));
            material.SetKeyword("_METALLICGLOSSMAP", material.GetTexture("_MetallicGlossMap") || material.SafeGetTexture("_Decal_MetallicGlossMap"));

            material.SetKeyword("_DETAIL_MULX2", material.GetTexture("_DetailNormalMap"));

            // Only some of these shaders declare the channel flag, so it is checked first. The
            // keyword is on only when the value is exactly 1.
            if (material.HasProperty("_MetallicChannelG"))
            {
                material.SetKeyword("_METALLIC_CHANNEL_G", material.GetInt("_MetallicChannelG") == 1);
            }
        }

        static void CopyTexture(Material src, Material dest, string propName, string destName = "")
        {
            // An empty or omitted destName means the source and destination slots share a name.
            // Scale and offset are copied with the texture so its tiling stays aligned.
            if (string.IsNullOrEmpty(destName)) destName = propName;
            dest.SetTexture(destName, src.GetTexture(propName));
            dest.SetTextureScale(destName, src.GetTextureScale(propName));
            dest.SetTextureOffset(destName, src.GetTextureOffset(propName));
        }

        static void CopyFloat(Material src, Material dest, string propName, string destName = "")
        {
            if (string.IsNullOrEmpty(destName)) destName = propName;
            dest.SetFloat(destName, src.GetFloat(propName));
        }
    }
}
