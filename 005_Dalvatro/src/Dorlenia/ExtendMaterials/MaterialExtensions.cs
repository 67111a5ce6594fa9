using UnityEngine;
using Dorlenia.Lib3D;

namespace Dorlenia.ExtendMaterials
{
    /// <summary>
    /// Contains material extensions for the standard and standard specular shaders so that you
    /// can set material texture properties and also change the blend mode of the material at
    /// runtime.
    /// 
    /// This should give you near feature parity with editor materials.
    /// </summary>
    public static class MaterialExtensions
    {
        /// <summary>
        /// A new value needs a case in TextureNameFromProperty, and in IsNormal if it is a normal
        /// map.
        /// </summary>
        public enum BasicTextureProperty
        {
            MAIN_DIFFUSE,       //the main texture (with transparency)
            MAIN_NORMAL,        //the main normal texture
            MAIN_METALLIC,      //_MetallicGlossMap or _SpecGlossMap
            MAIN_HEIGHT,        //the main height texture, only for standard shaders
            MAIN_OCCLUSION,     //the main ambient occlusion texture, only for standard shaders
            MAIN_EMISSION,      //the main emission texture, only for standard shaders
            DETAIL_MASK,        //the detail mask texture, only for standard shaders
            SECONDARY_DIFFUSE,  //the secondary texture (with transparency), only for standard shaders
            SECONDARY_NORMAL,   //the secondary normal texture, only for standard shaders
            DECAL_DIFFUSE,      //_Decal_MainTex, only for Unreal like shaders
            DECAL_NORMAL,       //_Decal_BumpMap, only for Unreal like shaders
            DECAL_METALLIC      //_Decal_MetallicGlossMap, only for Unreal like shaders
        }
        //the supported shading modes for the color
        //Opaque - not transparent, the fastest
        //Cutout - test the alpha against a cutout value, this will cut out pixels if they aren't visible.
        //          This no longer blends edges, but draws them with material properties, so shadows will be accurate.
        //Fade- blend between transparent and visible providing a faded effect to the color
        //Transparent - same as fade but more realistic (like glass, take averages of light intensity)
        public enum BlendMode
        {
            /// <summary>
            /// These values 0..3 are written into the shader's _Mode float, so their order must
            /// match the order the shader uses.
            /// </summary>
            Opaque,
            Cutout,
            Fade,
            Transparent,
        }

        public delegate bool BoolCallback();
        /// <summary>
        /// This is optional; when it is null, emission depends only on colour and GI flags.
        /// </summary>
        static public BoolCallback globalEnableEmission;

        public static Texture GetTexture(this Material mat, BasicTextureProperty textureType)
        {
            string textureName = mat.TextureNameFromProperty(textureType);
            // Properties the current shader lacks return null instead of reading an unknown name.
            if (mat.HasProperty(textureName))
            {
                return mat.GetTexture(mat.TextureNameFromProperty(textureType));
            }
            return null;
        }

        public static void SetTexture(this Material mat, BasicTextureProperty textureType, Texture texture)
        {
            string textureName = mat.TextureNameFromProperty(textureType);
            if (mat.HasProperty(textureName))
            {
                mat.SetTexture(mat.TextureNameFromProperty(textureType), texture);
                // Assigning the texture alone does not toggle keywords such as _NORMALMAP; the
                // update re-derives them from the assigned textures.
                mat.UpdateMaterialProperties();
            }
            else
            {
                Debug.LogWarning("SetTexture(" + textureName + ") not supported for current shader on material " + mat.name);
            }
        }

        public static bool IsNormal(BasicTextureProperty textureType)
        {
            switch (textureType)
            {
                case BasicTextureProperty.MAIN_NORMAL:
                case BasicTextureProperty.SECONDARY_NORMAL:
                case BasicTextureProperty.DECAL_NORMAL:
                    return true;
                default:
                    break;
            }
            return false;
        }

        private static string TextureNameFromProperty(this Material mat, BasicTextureProperty textureType)
        {
            switch (textureType)
            {
                case BasicTextureProperty.MAIN_DIFFUSE: return "_MainTex";
                case BasicTextureProperty.MAIN_NORMAL: return "_BumpMap";
                // Every workflow other than specular maps to _MetallicGlossMap, including
                // dielectric.
                case BasicTextureProperty.MAIN_METALLIC: return (mat.DetermineWorkflow() == WorkflowMode.Specular ? "_SpecGlossMap" : "_MetallicGlossMap");
                case BasicTextureProperty.MAIN_HEIGHT: return "_ParallaxMap";
                case BasicTextureProperty.MAIN_OCCLUSION: return "_OcclusionMap";
                case BasicTextureProperty.MAIN_EMISSION: return "_EmissionMap";
                case BasicTextureProperty.DETAIL_MASK: return "_DetailMask";
                case BasicTextureProperty.SECONDARY_DIFFUSE: return "_DetailAlbedoMap";
                case BasicTextureProperty.SECONDARY_NORMAL: return "_DetailNormalMap";
                case BasicTextureProperty.DECAL_DIFFUSE: return "_Decal_MainTex";
                case BasicTextureProperty.DECAL_NORMAL: return "_Decal_BumpMap";
                case BasicTextureProperty.DECAL_METALLIC: return "_Decal_MetallicGlossMap";
                default:
                    Debug.LogError("unsupported BasicTextureProperty" + textureType.ToString());
                    return "";
            }
        }

        public static void SetEmissive(this Material mat, Color emissiveColor)
        {
            mat.SetColor("_EmissionColor", emissiveColor);
            mat.UpdateMaterialProperties();
        }

        public static void DisableEmissive(this Material mat)
        {
            mat.SetColor("_EmissionColor", Color.black);
            mat.UpdateMaterialProperties();
        }

        public static void SetNormalMap(this Material mat, Texture normalMap)
        {
            mat.SetTexture("_BumpMap", normalMap);
            mat.UpdateMaterialProperties();
        }
        public static void SetDetailNormalMap(this Material mat, Texture normalMap)
        {
            mat.SetTexture("_DetailNormalMap", normalMap);
            mat.UpdateMaterialProperties();
        }

        /// <summary>
        /// Assigns a metal map for the standard shader (_MetallicGlossMap or _SpecGlossMap).
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="metalMap"></param>
        public static void SetMetalMap(this Material mat, Texture metalMap)
        {
            // The other workflow's map is cleared so only one metal map stays assigned. In the
            // dielectric workflow both are cleared and metalMap is ignored.
            if (mat.DetermineWorkflow() == WorkflowMode.Specular)
            {
                mat.SetTexture("_SpecGlossMap", metalMap);
                mat.SetTexture("_MetallicGlossMap", null);
            }
            else if (mat.DetermineWorkflow() == WorkflowMode.Metallic)
            {
                mat.SetTexture("_MetallicGlossMap", metalMap);
                mat.SetTexture("_SpecGlossMap", null);
            }
            else
            {
                mat.SetTexture("_SpecGlossMap", null);
                mat.SetTexture("_MetallicGlossMap", null);
            }
            mat.UpdateMaterialProperties();
        }

        public static Texture GetMetalMap(this Material mat)
        {
            if (mat.DetermineWorkflow() == WorkflowMode.Specular)
            {
                return mat.GetTexture("_SpecGlossMap");
            }
            else if (mat.DetermineWorkflow() == WorkflowMode.Metallic)
            {
                return mat.GetTexture("_MetallicGlossMap");
            }
            return null;
        }

        /// <summary>
        /// Sets the metal values of a standard material.  This never uses the texture that might
        /// also be assigned.
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="metal"></param>
        public static void SetMetalValues(this Material mat, Color metal)
        {
            // The specular workflow stores the whole colour, while the metallic workflow keeps
            // only the red channel as _Metallic. Alpha always carries smoothness.
            if (mat.DetermineWorkflow() == WorkflowMode.Specular) mat.SetColor("_SpecColor", metal);
            else if (mat.DetermineWorkflow() == WorkflowMode.Metallic) mat.SetFloat("_Metallic", metal.r);

            // Smoothness goes to _GlossMapScale when a metal map is assigned and to _Glossiness
            // otherwise, so call SetMetalMap before SetMetalValues or the value lands in the other
            // property.
            if (mat.GetMetalMap() != null) mat.SetFloat("_GlossMapScale", metal.a);
            else mat.SetFloat("_Glossiness", metal.a);
            
            mat.UpdateMaterialProperties();
        }

        /// <summary>
        /// Gets the metal values from the standard shader.  Does not read texture values, only
        /// flat values.
        /// </summary>
        /// <param name="mat"></param>
        /// <returns></returns>
        public static Color GetMetalValues(this Material mat)
        {
            // Starting from clear leaves g and b at 0 in the metallic workflow. For example,
            // _Metallic 0.8 with _Glossiness 0.5 returns (0.8, 0, 0, 0.5). In the dielectric
            // workflow only alpha is filled.
            Color ret = Color.clear;
            if (mat.DetermineWorkflow() == WorkflowMode.Specular) ret = mat.GetColor("_SpecColor");
            else if (mat.DetermineWorkflow() == WorkflowMode.Metallic) ret.r = mat.GetFloat("_Metallic");

            if (mat.GetMetalMap() != null) ret.a = mat.GetFloat("_GlossMapScale");
            else ret.a = mat.GetFloat("_Glossiness");

            return ret;
        }

        /// <summary>
        /// Gets the blend mode of the current shader
        /// </summary>
        /// <param name="mat"></param>
        /// <returns></returns>
        public static BlendMode GetBlendMode(this Material mat)
        {
            // _Mode is stored as a float, and the cast truncates it to an index into BlendMode.
            // Shaders without _Mode always report Opaque.
            if (mat.HasProperty("_Mode")) return (BlendMode)(int)mat.GetFloat("_Mode");
            else return BlendMode.Opaque;
        }

        /// <summary>
        /// Sets the blend mode of the current shader.
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="blendMode"></param>
        public static void SetBlendMode(this Material mat, BlendMode blendMode)
        {
            if (UnrealLikeMaterialUtility.IsUnrealLikeMaterial(mat))
            {
                UnrealLikeMaterialUtility.SetBlendMode(mat, blendMode);
            }
            else
            {
                // _Mode is written first so that later UpdateMaterialProperties calls, which read
                // _Mode back, reapply the same mode.
                mat.SetFloat("_Mode", (float)blendMode);
                SetupMaterialWithBlendMode(mat, blendMode);
            }
        }

        /// <summary>
        /// This only acts on Unreal-like materials; other materials are left unchanged.
        /// </summary>
        public static void SetCutMode(this Material mat, bool cutSupportEnable)
        {
            if (UnrealLikeMaterialUtility.IsUnrealLikeMaterial(mat))
            {
                UnrealLikeMaterialUtility.SetCutMode(mat, cutSupportEnable);
            }
        }

        /// <summary>
        /// Call this after setting material parameters.
        /// It toggles shader keywords to set the material into a proper state.
        /// Not calling it leaves shader in a "dirty" state that could potentially be rendered incorrectly.
        /// </summary>
        /// <param name="mat"></param>
        public static void UpdateMaterialProperties(this Material mat)
        {
            if (UnrealLikeMaterialUtility.IsUnrealLikeMaterial(mat))
            {
                UnrealLikeMaterialUtility.UpdateMaterialProperties(mat);
            }
            else
            {
                // The workflow is recomputed on each call from the properties the current shader
                // exposes.
                MaterialChanged(mat, mat.DetermineWorkflow());
            }
        }

        /// <summary>
        /// Gets the float, but if the property doesn't exist, returns 0.
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        public static float SafeGetFloat(this Material mat, string propName)
        {
            if (!mat.HasProperty(propName)) return 0;
            return mat.GetFloat(propName);
        }
        /// <summary>
        /// Gets the color, but if the property doesn't exist, returns white.
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        public static Color SafeGetColor(this Material mat, string propName)
        {
            if (!mat.HasProperty(propName)) return Color.white;
            return mat.GetColor(propName);
        }

        /// <summary>
        /// gets the texture, but if the property doesn't exist, returns null.
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        public static Texture SafeGetTexture(this Material mat, string propName)
        {
            if (!mat.HasProperty(propName)) return null;
            return mat.GetTexture(propName);
        }

        /// <summary>
        /// set keyword for the material
        /// </summary>
        /// <param name="m"></param>
        /// <param name="keyword"></param>
        /// <param name="state"></param>
        public static void SetKeyword(this Material m, string keyword, bool state)
        {
            if (state)
                m.EnableKeyword(keyword);
            else
                m.DisableKeyword(keyword);
        }

        /// <summary>
        /// copy a keyword setting from a source material
        /// </summary>
        /// <param name="m"></param>
        /// <param name="src"></param>
        /// <param name="keyword"></param>
        public static void CopyKeywordFrom(this Material m, Material src, string keyword)
        {
            SetKeyword(m, keyword, src.IsKeywordEnabled(keyword));
        }

        /// <summary>
        /// copys an int properties as long as the property exists on both sides.
        /// </summary>
        /// <param name="m"></param>
        /// <param name="src"></param>
        /// <param name="propName"></param>
        public static void CopyIntPropertyFrom(this Material m, Material src, string propName, string destName = "")
        {
            // An empty destName means the same property name is used on both materials.
            if (string.IsNullOrEmpty(destName)) destName = propName;
            if (m.HasProperty(destName) && src.HasProperty(propName))
                m.SetInt(destName, src.GetInt(propName));
        }

        /// <summary>
        /// copys a float property as long as the property exists on both sides.
        /// </summary>
        /// <param name="m"></param>
        /// <param name="src"></param>
        /// <param name="propName"></param>
        public static void CopyFloatPropertyFrom(this Material m, Material src, string propName, string destName = "")
        {
            if (string.IsNullOrEmpty(destName)) destName = propName;
            if (m.HasProperty(destName) && src.HasProperty(propName))
                m.SetFloat(destName, src.GetFloat(propName));
        }

        /// <summary>
        /// copys a color property as long as the property exists on both sides.
        /// </summary>
        /// <param name="m"></param>
        /// <param name="src"></param>
        /// <param name="propName"></param>
        public static void CopyColorPropertyFrom(this Material m, Material src, string propName, string destName = "")
        {
            if (string.IsNullOrEmpty(destName)) destName = propName;
            if (m.HasProperty(destName) && src.HasProperty(propName))
                m.SetColor(destName, src.GetColor(propName));
        }

        /// <summary>
        /// copies a texture property, only assigning if the dest material has the texture
        /// (and the source material allows it), also copies the scale and offset.
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        /// <param name="propName"></param>
        public static void CopyTexturePropertyFrom(this Material dest, Material src, string propName, string destName = "")
        {
            if (string.IsNullOrEmpty(destName)) destName = propName;
            // When either side lacks the property, dest keeps its texture, scale and offset.
            if (dest.HasProperty(destName) && src.HasProperty(propName))
            {
                dest.SetTexture(destName, src.SafeGetTexture(propName));
                dest.SetTextureScale(destName, src.GetTextureScale(propName));
                dest.SetTextureOffset(destName, src.GetTextureOffset(propName));
            }
        }

        #region UnityStandardEditorStuff
        //Code from unity's trashed StandardShaderGUI.
        //_SpecGlossMap				isSpecularWorkflow
        //_SpecColor				isSpecularWorkflow
        //_MetallicGlossMap         isMetallicWorkflow
        //_Metallic                 isMetallicWorkflow

        private enum WorkflowMode
        {
            Specular,
            Metallic,
            Dielectric,
        }

        public enum SmoothnessMapChannel
        {
            SpecularMetallicAlpha,
            AlbedoAlpha,
        }

        private static WorkflowMode DetermineWorkflow(this Material mat)
        {
            // Specular is checked first, so a shader that exposes both property pairs counts as
            // specular. Each workflow needs both its map and its value property.
            if (mat.HasProperty("_SpecGlossMap") && mat.HasProperty("_SpecColor")) return WorkflowMode.Specular;
            if (mat.HasProperty("_MetallicGlossMap") && mat.HasProperty("_Metallic")) return WorkflowMode.Metallic;
            return WorkflowMode.Dielectric;
        }

        private static void SetupMaterialWithBlendMode(Material material, BlendMode blendMode)
        {
            switch (blendMode)
            {
                case BlendMode.Opaque:
                    // An empty override restores the shader's own RenderType tag. A render queue
                    // of -1 means the shader's queue is used.
                    material.SetOverrideTag("RenderType", "");
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                    material.SetInt("_ZWrite", 1);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = -1;
                    break;
                case BlendMode.Cutout:
                    material.SetOverrideTag("RenderType", "TransparentCutout");
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                    material.SetInt("_ZWrite", 1);
                    material.EnableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.AlphaTest;
                    break;
                case BlendMode.Fade:
                    material.SetOverrideTag("RenderType", "Transparent");
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    // Blended modes stop writing depth so that surfaces behind still draw, and
                    // they queue as Transparent so they draw after opaque geometry.
                    material.SetInt("_ZWrite", 0);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.EnableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                    break;
                case BlendMode.Transparent:
                    material.SetOverrideTag("RenderType", "Transparent");
                    // With _ALPHAPREMULTIPLY_ON the shader premultiplies diffuse by alpha itself,
                    // so the source factor is One rather than SrcAlpha as in Fade.
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    material.SetInt("_ZWrite", 0);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                    break;
                // Values outside 0..3, such as a cast from an unexpected _Mode, leave the material
                // unchanged.
                default:
                    break;
            }
        }

        public static SmoothnessMapChannel GetSmoothnessMapChannel(this Material material)
        {
            // Any stored channel other than AlbedoAlpha's index is read as SpecularMetallicAlpha.
            // The caller below checks HasProperty first.
            int ch = (int)material.GetFloat("_SmoothnessTextureChannel");
            if (ch == (int)SmoothnessMapChannel.AlbedoAlpha)
                return SmoothnessMapChannel.AlbedoAlpha;
            else
                return SmoothnessMapChannel.SpecularMetallicAlpha;
        }

        private static bool ShouldEmissionBeEnabled(Material mat, Color color)
        {
            // A realtime emissive GI flag keeps _EMISSION on even for a black colour.
            // DisableEmissive therefore does not clear the keyword on such materials.
            bool realtimeEmission = (mat.globalIlluminationFlags & MaterialGlobalIlluminationFlags.RealtimeEmissive) > 0;
            bool brightEnough = true;
            if (globalEnableEmission != null)
            {
                // This callback can switch emission off for every material. When it is null,
                // colour and GI flags decide alone.
                brightEnough = globalEnableEmission.Invoke();
            }
            // The threshold is 0.1/255, about 0.0004. An emission colour whose brightest channel
            // is below it counts as black, so (0.0003, 0, 0) turns emission off unless the
            // realtime emissive flag is set.
            return brightEnough && (realtimeEmission || color.maxColorComponent > 0.1f / 255.0f);
        }

        private static void SetMaterialKeywords(Material material, WorkflowMode workflowMode)
        { 
            // Note: keywords must be based on Material value not on MaterialProperty due to multi-edit & material animation
            // (MaterialProperty value might come from renderer material property block)
            SetKeyword(material, "_NORMALMAP", material.SafeGetTexture("_BumpMap") || material.SafeGetTexture("_DetailNormalMap"));
            // The dielectric workflow sets neither gloss map keyword.
            if (workflowMode == WorkflowMode.Specular)
                SetKeyword(material, "_SPECGLOSSMAP", material.SafeGetTexture("_SpecGlossMap"));
            else if (workflowMode == WorkflowMode.Metallic)
                SetKeyword(material, "_METALLICGLOSSMAP", material.SafeGetTexture("_MetallicGlossMap"));
            SetKeyword(material, "_PARALLAXMAP", material.SafeGetTexture("_ParallaxMap"));
            // The detail keyword is on when either the detail albedo or the detail normal texture
            // is present.
            SetKeyword(material, "_DETAIL_MULX2", material.SafeGetTexture("_DetailAlbedoMap") || material.SafeGetTexture("_DetailNormalMap"));

            bool shouldEmissionBeEnabled = false;
            // Without an _EmissionColor property, _EMISSION is always switched off.
            if (material.HasProperty("_EmissionColor"))
            {
                shouldEmissionBeEnabled = ShouldEmissionBeEnabled(material, material.GetColor("_EmissionColor"));
            }
            SetKeyword(material, "_EMISSION", shouldEmissionBeEnabled);

            if (material.HasProperty("_SmoothnessTextureChannel"))
            {
                SetKeyword(material, "_SMOOTHNESS_TEXTURE_ALBEDO_CHANNEL_A", material.GetSmoothnessMapChannel() == SmoothnessMapChannel.AlbedoAlpha);
            }

            // Setup lightmap emissive flags
            MaterialGlobalIlluminationFlags flags = material.globalIlluminationFlags;
            // The GI flags are only touched when baked or realtime emission is requested.
            // EmissiveIsBlack is then re-derived from the emission decision, so black emitters are
            // marked as such for lightmapping.
            if ((flags & (MaterialGlobalIlluminationFlags.BakedEmissive | MaterialGlobalIlluminationFlags.RealtimeEmissive)) != 0)
            {
                flags &= ~MaterialGlobalIlluminationFlags.EmissiveIsBlack;
                if (!shouldEmissionBeEnabled)
                    flags |= MaterialGlobalIlluminationFlags.EmissiveIsBlack;

                material.globalIlluminationFlags = flags;
            }
        }

        static void MaterialChanged(Material material, WorkflowMode workflowMode)
        {
            if (material.HasProperty("_Mode"))
            {
                // Render state and keywords are rebuilt from the stored _Mode on every update, so
                // they stay in line with _Mode even after direct SetFloat changes.
                SetupMaterialWithBlendMode(material, material.GetBlendMode()); 
            }

            SetMaterialKeywords(material, workflowMode);
        }

        #endregion
    }
}
