/*
 * Writes the current configuration's file contents into the scene's persistent folder, one
 * WriteTextFileThread child per file. It optionally adds a SceneLocalDeleteUnwantedFiles child
 * that removes files no longer listed. All children are chosen in the constructor from the
 * configuration as it is at that moment.
 */
using System;
using System.IO;
using UnityEngine;
using Dorlenia;

namespace FrameS
{
    public class SceneLocalSaver : ParallelCoroutine
    {

        public SceneLocalSaver():this(true){
            
        }

        protected override float GetProgress()
        {
            return base.GetProgress();
        }

        public SceneLocalSaver(bool deleteLocalFiles = true) : base(0)
        {

            AssetsConfiguration assetsConfig = LazyCreateSingleton<ConfigurationManager>.instance.configuration;

            string sceneFolder = System.IO.Path.Combine(GenericSettings<Configuration>.instance.persistentScenePath, assetsConfig.sceneName);

            foreach (string fileKey in assetsConfig.filesContent.Keys)
            {
                // Keys starting with localFilePart or browserLocalPart, ignoring case, are not
                // written, yet they still reach the deletion step in the key list, so matching
                // local files are kept.
                if (fileKey.StartsWith(GenericSettings<Configuration>.instance.localFilePart,StringComparison.OrdinalIgnoreCase) == false 
                    && fileKey.StartsWith(GenericSettings<Configuration>.instance.browserLocalPart, StringComparison.OrdinalIgnoreCase) == false)
                {
                    string remoteContent = assetsConfig.GetFileContent(fileKey);
                    if (!string.IsNullOrEmpty(remoteContent))
                    {
                        string fileLocalPath = Path.Combine(sceneFolder, fileKey);
                        // Keys that resolve outside the scene folder are skipped: with folder
                        // "/data/A", key "../B/x.json" resolves to "/data/B/x.json" and is not
                        // written.
                        if (!IsInsideFolder(sceneFolder, fileLocalPath))
                        {
                            Debug.LogWarning("skipping key outside scene folder= " + fileKey);
                            continue;
                        }
                        if (verbose)
                        {
                            Debug.Log("saving key= " + fileLocalPath);
                        }
                        AddChildCoroutine(new WriteTextFileThread(fileLocalPath, remoteContent, System.DateTime.UtcNow, false));
                    }
                    else
                    {
                        if (verbose)
                        {
                            Debug.Log("skipping empty key= " + fileKey);
                        }
                    }
                }
            }

            if(deleteLocalFiles)
            {
                AddChildCoroutine(new SceneLocalDeleteUnwantedFiles(assetsConfig.filesContent.Keys, assetsConfig.sceneName));
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // The appended separator stops a sibling such as "/data/AB" from matching "/data/A";
            // the comparison is ordinal and so case-sensitive.
            string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
        }
    }
}
