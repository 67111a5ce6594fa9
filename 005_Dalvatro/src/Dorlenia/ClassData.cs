/*
 * Serializable rule records that say how textures, material shaders and FBX models should be set
 * up, each with its own folder path and file-name include and exclude filters; ImporterSettings
 * gathers them as arrays in one GenericSettings asset. TextureFormatProperties also ranks its own
 * filters through specializationScore. The ConditionalHide attributes tie some inspector fields to
 * other fields: the wrap mode fields to unevenRepeatMode, and spriteMeshType to the Sprite texture
 * type.
 */
using UnityEngine;

namespace Dorlenia
{
    [System.Serializable]
    public class TextureFormatProperties
    {
        /// <summary>
        /// Values are stored by index in serialized data, so inserting a member before an existing
        /// one changes what saved assets select.
        /// </summary>
        public enum TextureType
        {
            TextureRGB,
            Normal,
            Sprite,
            Skybox,
            Cursor,
        }

        [Tooltip("if FULL_PATH match the exact path from Assets.\nif INCLUDE_FOLDER match any path with the specified folder in it")]
        public FolderMatchMode folderMatchMode;

        [Header("Texture import properties")]
        [Tooltip("Texture type")]
        public TextureType type;

        [Tooltip("If true enable a different repeat mode fo U and V axis")]
        public bool unevenRepeatMode = false;

        /// <summary>
        /// Uses unevenRepeatMode as its ConditionalHide source like uRepeatMode and vRepeatMode,
        /// but passes an extra flag, so the single wrap mode and the split U/V modes can be shown
        /// under opposite states of that toggle.
        /// </summary>
        [ConditionalHide("unevenRepeatMode", true, true)]
        [Tooltip("Texture repeat mode (UV Wrap)")]
        public TextureWrapMode repeatMode;

        [ConditionalHide("unevenRepeatMode", true)]
        [Tooltip("Texture repeat mode U axis (UV Wrap)")]
        public TextureWrapMode uRepeatMode;

        [ConditionalHide("unevenRepeatMode", true)]
        [Tooltip("Texture repeat mode V axis (UV Wrap)")]
        public TextureWrapMode vRepeatMode;

        [Tooltip("Enable Alpha transparency")]
        public bool alphaIsTransparent;

        [Tooltip("Enable read/write")]
        public bool readWrite;

        /// <summary>
        /// Sums fixed weights for the filters that are set: filterPath 10, FULL_PATH mode 5,
        /// filterName 2, filterExcludeName 1, so the range is 0 to 18. Each weight is larger than
        /// all lower ones together (10 &gt; 5+2+1, 5 &gt; 2+1), so a rule with a folder path always
        /// outranks one without. Example: filterPath "Art/UI", INCLUDE_FOLDER, filterName "*_n", no
        /// exclude gives 10+2 = 12. FULL_PATH adds 5 even when filterPath is empty.
        /// </summary>
        public int specializationScore
        {
            get
            {
                int score = 0;

                if (!string.IsNullOrEmpty(filterPath))
                    score += 10;

                if (folderMatchMode == FolderMatchMode.FULL_PATH)
                    score += 5;

                if (!string.IsNullOrEmpty(filterName))
                    score += 2;

                if (!string.IsNullOrEmpty(filterExcludeName))
                    score += 1;

                return score;
            }
        }

        [Header("Textures selection filters")]
        [Tooltip("Filter folder path, relative to Assets (sub folders included recursively).\nIf empty apply to all folders.")]
        public string filterPath = "";

        /// <summary>
        /// Example: "*_n;*_normal" includes any name ending in _n or _normal; leaving it empty
        /// leaves specializationScore without its 2 points.
        /// </summary>
        [Tooltip("Filter file name to include, case insensitive.\nadmitted wildcard '*' and '?', use ';' to separate multiple filters.\nIf empty include all files in folder.")]
        public string filterName = ""; //empty

        [Tooltip("Filter file name to exclude, case insensitive.\nadmitted wildcard '*' and '?', use ';' to separate multiple filters.\nIf empty dont exclude any file.")]
        public string filterExcludeName = ""; //empty


        /// <summary>
        /// Uses the int value of TextureType.Sprite as the ConditionalHide condition, so this field
        /// follows the type field.
        /// </summary>
        [Tooltip("Sprite Mesh Type\nUsed only when Texture Type is Sprite")]
        [ConditionalHide("type", (int)TextureType.Sprite, true, false)]
        public SpriteMeshType spriteMeshType = SpriteMeshType.Tight;

        [Tooltip("Enable power of 2 resizing")]
        public bool forcePowerOf2 = true;

        [Tooltip("Enable mipmap generation")]
        public bool mipmap = true;

        [Tooltip("Enable trilinear filter")]
        public bool trilinear = true;

        [Tooltip("sRGB (Color Texture)\nTexture content is stored in gamma space. Non-HDR color textures should enable this flag (except if used for IMGUI)")]
        public bool sRGBTexture = true;

        [Tooltip("Max ammissible size for texture import.")]
        [TextureSize]
        public int sizeLimit = 8192;
    }

    [System.Serializable]
    public class ShaderUsageProperties
    {
        [Header("Shader settings")]
        [Tooltip("Set the allowed Shader Types, if empty dont change it, the first one in the list will be used to fix invalid materials")]
        public string[] shaderTypes;

        [Tooltip("Enable material info show and edit in the Material inspector.\nSignifictive only if enableMaterialInspector is enabled in Material Info Settings")]
        public bool enableMaterialInfo;

        [Header("Materials selection filters")]
        [Tooltip("Filter folder path (child folders included recursively), relative to Assets.\nIf empty apply to all folders.")]
        public string filterPath = "";

        [Tooltip("Filter file name to include, case insensitive.\nadmitted wildcard '*' and '?', use ';' to separate multiple filters.\nIf empty include all files in folder.")]
        public string filterName = ""; //empty

        [Tooltip("Filter file name to exclude, case insensitive.\nadmitted wildcard '*' and '?', use ';' to separate multiple filters.\nIf empty dont exclude any file.")]
        public string filterExcludeName = ""; //empty

        [Tooltip("If set any invalid shader will be automatically fixed, if not set you'll be prompted to choose the action for each invalid shader detected")]
        public bool autoFix = true;
    }

    [System.Serializable]
    public class FbxImportProperties
    {
        [Header("Importer settings")]
        public bool importMaterials;
        public bool importAnimations;

        [Space]
        public bool importCameras;
        public bool importLights;
        public bool generateColliders;
        public bool enableReadWrite;

        [Header("Post Processes")]
        [Tooltip("Reset root pivot offset and rotation")]
        public bool resetTransform;

        [Tooltip("Generate the prefab, using PrefabSettings")]
        public bool generatePrefab;

        [Tooltip("Generate UV map for channel 0")]
        public bool generateUV;

        [Header("FBX selection filters")]
        [Tooltip("Filter folder path (child folders included recursively), relative to Assets.\nIf empty apply to all folders.")]
        public string filterPath = "";

        [Tooltip("Filter file name to include, case insensitive.\nadmitted wildcard '*' and '?', use ';' to separate multiple filters.\nIf empty include all files in folder.")]
        public string filterName = ""; //empty

        [Tooltip("Filter file name to exclude, case insensitive.\nadmitted wildcard '*' and '?', use ';' to separate multiple filters.\nIf empty dont exclude any file.")]
        public string filterExcludeName = ""; //empty

        [Header("Addictional check")]
        [Tooltip("Check if any gameobject has a negative scale")]
        public bool checkNegativeScale = true;

        [Tooltip("Check if any gameobject has a scale applied")]
        public bool checkScale = true;

        [Tooltip("Check if any mesh has multi materials applied")]
        public bool checkMultiMaterial = true;
    }

    /// <summary>
    /// Each array starts empty rather than null, so a fresh asset can be iterated before any rule
    /// is added.
    /// </summary>
    public class ImporterSettings : GenericSettings<ImporterSettings>
    {
        [Tooltip("Textures format properties")]
        public TextureFormatProperties[] textureFormats = new TextureFormatProperties[0];

        [Tooltip("Shaders properties")]
        public ShaderUsageProperties[] shaderSettings = new ShaderUsageProperties[0];

        [Tooltip("FBX properties")]
        public FbxImportProperties[] fbxSettings = new FbxImportProperties[0];
    }

}
