/*
 * Starts downloading the text files of one scene that match a filter, running them as parallel
 * child coroutines. It then adds a coroutine that deletes local files of that scene which the
 * remote list does not contain. The constructor fixes the filter (optional procedure file name,
 * optional slide number) and the concurrency limit. DelayedInit reads the file-list provider, so
 * that provider must return a list by the time this coroutine initializes. GetContent maps clean
 * file names to the downloaders whose content is each file's text. Which downloaders go into that
 * map depends on whether a procedure file name was given.
 */
using System.Collections.Generic;
using System.Linq;
using Dorlenia;
using UnityEngine;
using System;

namespace FrameS
{
    public class AllSceneFilesDownloader : ParallelCoroutine, CoroutineProvider<Dictionary<string, CoroutineProvider<string>>>
    {
        /// <summary>
        /// Sentinel for slideNumber meaning no slide filter: any file whose name starts with one of
        /// the configured name parts is wanted, instead of only the exact
        /// "&lt;part&gt;&lt;slide&gt;.txt" name.
        /// </summary>
        public const int ALL_SLIDES = -1;

        ContentProvider<SerializableFileList> allFilesListProvider;
        readonly string sceneName;
        readonly string procedureFileName;

        /// <summary>
        /// Clean file name to the downloader that provides its text; filled in DelayedInit, and
        /// FreeContent replaces it with an empty map.
        /// </summary>
        Dictionary<string, CoroutineProvider<string>> resultProviders = new Dictionary<string, CoroutineProvider<string>>();

        readonly int slideNumber = ALL_SLIDES;

        public AllSceneFilesDownloader(ContentProvider<SerializableFileList> allFilesListProvider, string sceneName, string procedureFileName = null, int slideNumber = ALL_SLIDES
            , bool allowsParallelExecution = true) :
            base(allowsParallelExecution ? GenericSettings<Configuration>.instance.maxParallelHTTP : 1)
        {
            this.allFilesListProvider = allFilesListProvider;
            this.sceneName = sceneName;
            this.procedureFileName = procedureFileName;
            this.slideNumber = slideNumber;

            // The setting is read once, at construction: the timer starts on beginEvent and its
            // elapsed time is printed on endEvent.
            if (GenericSettings<Configuration>.instance.profileDownloadTime)
            {
                beginEvent += () =>
                {
                    SimpleProfiler.BeginElapsed("AllSceneFilesDownloader", true);
                };
                endEvent += () =>
                {
                    SimpleProfiler.PrintElapsed("AllSceneFilesDownloader");
                };
            }
        }

        /// <summary>
        /// Also drops the results map, so GetContent afterwards returns an empty map, not null.
        /// </summary>
        public override void FreeMemory()
        {
            base.FreeMemory();
            FreeContent();
        }

        public Dictionary<string, CoroutineProvider<string>> GetContent()
        {
            return resultProviders;
        }

        public void FreeContent()
        {
            resultProviders = new Dictionary<string, CoroutineProvider<string>>();
        }

        /// <summary>
        /// The order of checks matters: the scene config file is always wanted, and names starting
        /// with "proc_" (any case) are decided only by procedureFileName and never reach the slide
        /// checks. Example with a part "m_": slide 3 accepts only "m_3.txt" by exact,
        /// case-sensitive comparison, while ALL_SLIDES accepts any name starting with "m_" or "M_".
        /// </summary>
        bool IsFileWanted(string fileName)
        {
            if (fileName == GenericSettings<Configuration>.instance.sceneConfigFile)
                return true;
            if (fileName.StartsWith("proc_", StringComparison.OrdinalIgnoreCase))
            {
                // A null or empty procedureFileName wants every procedure file; otherwise only the
                // one with exactly that name.
                return string.IsNullOrEmpty(procedureFileName) || fileName == procedureFileName;
            }

            if (slideNumber == ALL_SLIDES)
            {
                if (fileName.StartsWith(GenericSettings<Configuration>.instance.modelTreeFilePart, StringComparison.OrdinalIgnoreCase) == true)
                    return true;
                if (fileName.StartsWith(GenericSettings<Configuration>.instance.materialsFilePArt, StringComparison.OrdinalIgnoreCase) == true)
                    return true;
                if (fileName.StartsWith(GenericSettings<Configuration>.instance.sharedFilePart, StringComparison.OrdinalIgnoreCase) == true)
                    return true;
                if (fileName.StartsWith(GenericSettings<Configuration>.instance.text3dFilePart, StringComparison.OrdinalIgnoreCase) == true)
                    return true;
                if (fileName.StartsWith(GenericSettings<Configuration>.instance.aiAssistantFilePart, StringComparison.OrdinalIgnoreCase) == true)
                    return true;
            }
            else
            {
                // Exact, case-sensitive comparison, unlike the case-insensitive prefix checks of
                // the ALL_SLIDES branch.
                if (fileName == GenericSettings<Configuration>.instance.modelTreeFilePart+ slideNumber + ".txt")
                    return true;
                if (fileName == GenericSettings<Configuration>.instance.materialsFilePArt + slideNumber + ".txt")
                    return true;
                if (fileName == GenericSettings<Configuration>.instance.sharedFilePart + slideNumber + ".txt")
                    return true;
                if (fileName == GenericSettings<Configuration>.instance.text3dFilePart + slideNumber + ".txt" )
                    return true;
                if (fileName == GenericSettings<Configuration>.instance.aiAssistantFilePart + slideNumber + ".txt")
                    return true;
            }

            return false;
        }

        protected override void DelayedInit()
        {
            base.DelayedInit();

            // The list is enumerated below, so a provider returning null content here would throw.
            SerializableFileList allFiles = allFilesListProvider.GetContent();
            if (verbose)
            {
                Debug.Log("AllSceneFilesDownloader( " + sceneName);
                Debug.Log("total ALL (unfiltered) scenes files count = " + allFiles.list.Count);
            }

            // Collects every entry of this scene, wanted or not, so the delete step receives every
            // name the remote list knows for the scene.
            var allFilesNames = new List<SerializableFileListEntry>();
            foreach (var file in allFiles.list)
            {
                if (!string.IsNullOrEmpty(file.name))
                {
                    // An entry belongs to the scene only when its tail folder equals sceneName;
                    // entries with a null or empty name are skipped before this check.
                    if (IOUtility.GetTailFolder(file.name) == sceneName)
                    {
                        allFilesNames.Add(file);

                        string filename = file.cleanName;
                        if (IsFileWanted(filename))
                        {
                            if (verbose)
                                Debug.Log("necessary file, adding text downloader " + filename);
                            // Each wanted file gets a downloader that is added as a child, whether
                            // or not it is also kept in the results.
                            CoroutineProvider<string> textDownloader = new SceneTextFileCheckAndDownload(file, true);
                            AddChildCoroutine(textDownloader);
                            // Without a procedure file name only the scene config downloader is
                            // kept. The other downloaders remain children, but FreeMemory is
                            // called on them right away and they do not go into the map.
                            if (string.IsNullOrEmpty(procedureFileName))
                            {
                                if (filename == GenericSettings<Configuration>.instance.sceneConfigFile)
                                {
                                    resultProviders.Add(filename, textDownloader);
                                }
                                else
                                {
                                    textDownloader.FreeMemory();
                                }
                            }
                            else
                            {
                                // With a procedure file name every wanted downloader is kept under
                                // its clean name; Dictionary.Add throws if two entries of the
                                // scene share a clean name.
                                resultProviders.Add(filename, textDownloader);
                            }
                        }
                        else
                        {
                            if (verbose)
                                Debug.Log("unneeded file, skipping text downloader " + filename);
                        }
                    }
                }
            }

            // Added after all the downloaders. It receives the clean names of every entry in the
            // scene, so the files being downloaded are among the names it is given.
            AddChildCoroutine(new SceneLocalDeleteUnwantedFiles(allFilesNames.Select(x => x.cleanName),
                sceneName));
        }
    }
}
