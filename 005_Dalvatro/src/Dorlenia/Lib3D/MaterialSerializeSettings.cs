/*
 * Serializable settings for exporting materials and textures to folders. Each of the two export
 * groups may name its own folder and folder position. The materialsExportFolder and
 * texturesExportFolder properties use that folder when it is non-empty and otherwise fall back to
 * globalExportFolder with the global folderPosition. Either path is resolved through
 * IOUtility.GetPositionedPath.
 */
using UnityEngine;
using Dorlenia.ExtendMaterials;

namespace Dorlenia.Lib3D
{
    [System.Serializable]
    public class MaterialExportSettings
    {
        [Tooltip("Indent the XML serialized string")]
        public bool indentXml = false;

        [Tooltip("Source folder path, relative to Assets")]
        public string assetFolder = "Materials";

        [Tooltip("Export folder path.\nIf empty uses the global export folder.")]
        public string exportFolder = "";

        /// <summary>
        /// Applies only when exportFolder is non-empty; otherwise the global folderPosition is
        /// used.
        /// </summary>
        public IOUtility.FolderPosition folderPosition = IOUtility.FolderPosition.RelativeToDesktop;
    }

    [System.Serializable]
    public class TexturesExportSettings
    {
        [Tooltip("Export folder path.\nIf empty uses the global export folder.")]
        public string exportFolder = "";

        /// <summary>
        /// Read by texturesExportFolder only when exportFolder is non-empty.
        /// </summary>
        public IOUtility.FolderPosition folderPosition = IOUtility.FolderPosition.RelativeToDesktop;

        [Tooltip("Output text file to save textures paths")]
        public string outputFile = "TexturesList.txt";
    }


    public class MaterialSerializeSettings : GenericSettings<MaterialSerializeSettings>
    {
        [Tooltip("Global export folder path")]
        public string globalExportFolder = "Test";

        /// <summary>
        /// Used with globalExportFolder by both export properties whenever a group's own folder is
        /// empty.
        /// </summary>
        public IOUtility.FolderPosition folderPosition = IOUtility.FolderPosition.RelativeToDesktop;

        [Tooltip("Materials export settings")]
        public MaterialExportSettings materialsSettings = new MaterialExportSettings();

        [Tooltip("Textures export settings")]
        public TexturesExportSettings texturesSettings = new TexturesExportSettings();

        /// <summary>
        /// Example: with materialsSettings.exportFolder left empty, the path is built from
        /// globalExportFolder "Test" and the top-level folderPosition.
        /// </summary>
        public string materialsExportFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(materialsSettings.exportFolder))
                {
                    return IOUtility.GetPositionedPath(materialsSettings.exportFolder, materialsSettings.folderPosition);
                }
                else return IOUtility.GetPositionedPath(globalExportFolder, folderPosition);
            }
        }
        public string texturesExportFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(texturesSettings.exportFolder))
                {
                    return IOUtility.GetPositionedPath(texturesSettings.exportFolder, texturesSettings.folderPosition);
                }
                else return IOUtility.GetPositionedPath(globalExportFolder, folderPosition);
            }
        }

        public const int menuPosition = 150;
    }
}
