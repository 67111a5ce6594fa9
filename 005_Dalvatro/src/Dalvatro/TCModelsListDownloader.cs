/*
 * Builds a chain of coroutines that fills the caller's model list. The scene file list comes from
 * the persistent scene path when offline, or from a download when online. For each scene config
 * file it then downloads that scene's files, parses its models on a worker thread and merges them
 * by display name, with several scenes in flight at once. Later steps add optional remote
 * procedures and datasheets, parse procedures, drop models left without procedures, sort, load 2D
 * procedures and languages, and check or download the required model files. The caller's
 * modelsList and ignoredErrorsList are shared by every step and changed in place;
 * ignoredErrorsList collects the non-fatal messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using Dorlenia;
using FrameS;

namespace Dalvatro
{
    public class TCModelsListDownloader : SerialCoroutine
    {
        public TCModelsListDownloader(List<ModelData> modelsList,
            List<string> ignoredErrorsList,
            AbstractDownloaderConfiguration downloaderConfiguration)
        {
            ContentProvider<SerializableFileList> provider;

            // Only the online provider is a coroutine, so only it becomes a child. Being added
            // before the populate step, it has its file list ready when that step reads it.
            if (LazyCreateSingleton<UserManager>.instance.offlineMode)
            {
                provider = new GetOfflineFilesInfo(GenericSettings<Configuration>.instance.persistentScenePath);
            }
            else
            {
                CoroutineProvider<SerializableFileList> coroutineProvider = new FileInfoListDownloader(GenericSettings<Configuration>.instance.loadSceneUrl);
                provider = coroutineProvider;
                AddChildCoroutine(coroutineProvider);
            }

            PopulateListAndDownloadThumbs populateListAndDownloadThumbs = new PopulateListAndDownloadThumbs(
                modelsList,
                provider,
                ignoredErrorsList,
                downloaderConfiguration);

            populateListAndDownloadThumbs.weight = 80;
            AddChildCoroutine(populateListAndDownloadThumbs);
        }

        private class PopulateListAndDownloadThumbs : SerialCoroutine
        {
            /// <summary>
            /// The constructor replaces this initial list with the caller's list. The lock object
            /// guards merges into it from scene chains that run under a ParallelCoroutine.
            /// </summary>
            private List<ModelData> modelsList = new List<ModelData>();
            private object modelsLockHandle = new object();

            private ContentProvider<SerializableFileList> provider;
            private List<string> ignoredErrorsList;
            private AbstractDownloaderConfiguration downloaderConfiguration;

            public PopulateListAndDownloadThumbs(List<ModelData> modelsList,
                ContentProvider<SerializableFileList> provider,
                List<string> ignoredErrorsList,
                AbstractDownloaderConfiguration abstractFactory)
            {
                this.modelsList = modelsList;
                this.provider = provider;
                this.ignoredErrorsList = ignoredErrorsList;
                this.downloaderConfiguration = abstractFactory;
            }

            /// <summary>
            /// Returns null unless the path's file name equals the configured scene config file;
            /// otherwise it returns the tail folder that IOUtility.GetTailFolder gives for the
            /// path.
            /// </summary>
            private string GetSceneName(string fullPath)
            {
                string fileName = Path.GetFileName(fullPath);
                if (fileName != GenericSettings<Configuration>.instance.sceneConfigFile)
                    return null;

                return IOUtility.GetTailFolder(fullPath);
            }

            /// <summary>
            /// The children are built here rather than in the constructor because they depend on
            /// the provider's file list, which only exists after the earlier sibling has run.
            /// </summary>
            protected override void DelayedInit()
            {
                base.DelayedInit();

                if (verbose)
                    Debug.Log("TCModelsListDownloader found files count = " + provider.GetContent().list.Count);

                // Each scene chain is a child of this parallel coroutine, which gets
                // maxParallelHTTP as its limit.
                ParallelCoroutine parallelCoroutine = new ParallelCoroutine(GenericSettings<Configuration>.instance.maxParallelHTTP);
                List<string> addedScenes = new List<string>();

                foreach (var sel in provider.GetContent().list)
                {
                    // Only scene config entries start a scene, and this filter is also why
                    // GetSceneName can't return null below.
                    if (Path.GetFileName(sel.name) != GenericSettings<Configuration>.instance.sceneConfigFile)
                        continue;

                    // Each scene runs serially: download all its files, parse models from them,
                    // then merge the result into the shared list.
                    SerialCoroutine sceneCoroutine = new SerialCoroutine();

                    string sceneName = GetSceneName(sel.name);

                    // The duplicate check ignores case. With "PlantA" and "planta", the second one
                    // adds a translated DUPLICATE_SCENE message and is skipped.
                    if (addedScenes.Contains(sceneName.ToLowerInvariant()))
                    {
                        ignoredErrorsList.Add(TextManager.Translate("DUPLICATE_SCENE", sceneName));
                        continue;
                    }

                    addedScenes.Add(sceneName.ToLowerInvariant());

                    AllSceneFilesDownloader fullSceneDownloader = new AllSceneFilesDownloader(provider, sceneName);
                    fullSceneDownloader.weight = 80;
                    sceneCoroutine.AddChildCoroutine(fullSceneDownloader);

                    ModelsParser modelParser = new ModelsParser(fullSceneDownloader);
                    sceneCoroutine.AddChildCoroutine(modelParser);

                    sceneCoroutine.AddChildCoroutine(new DelegateCoroutine(() =>
                        {
                            // This delegate runs after the parser sibling has finished, so the
                            // downloaded file contents can be freed before merging.
                            fullSceneDownloader.FreeMemory();

                            List<ModelData> newModels = modelParser.GetContent();
                            foreach (var newModelData in newModels)
                            {
                                lock (modelsLockHandle)
                                {
                                    //patch: unisco modelli con stesso nome
                                    ModelData modelInList = modelsList.Find(x => x.displayName == newModelData.displayName);
                                    // Two scenes that both define a model named "Pump" end up as
                                    // one entry. Procedures from the second scene are appended
                                    // unless one with the same sceneName and procedureFileName is
                                    // already there.
                                    if (modelInList == null)
                                    {
                                        modelsList.Add(newModelData);
                                    }
                                    else
                                    {
                                        foreach (var pInfo in newModelData.procedureInfos)
                                        {
                                            if (modelInList.procedureInfos.Find(x => x.sceneName == pInfo.sceneName && x.procedureFileName == pInfo.procedureFileName) == null)
                                                modelInList.procedureInfos.Add(pInfo);
                                        }
                                    }
                                }
                            }
                        }));

                    parallelCoroutine.AddChildCoroutine(sceneCoroutine);
                }

                parallelCoroutine.weight = 40;
                AddChildCoroutine(parallelCoroutine);

                //get remote procedures
                GetRemoteProcedures getProceduresCoroutine = null;
                // Remote procedures and datasheets are optional. When a source is unavailable, its
                // variable stays null and ProceduresParser receives null for it.
                if (GetRemoteProcedures.IsAvailable())
                {
                    getProceduresCoroutine = new GetRemoteProcedures(false);
                    getProceduresCoroutine.weight = 1;
                    AddChildCoroutine(getProceduresCoroutine);
                }

                //get remote datasheets
                GetRemoteDatasheets getDatasheetCoroutine = null;
                if (GetRemoteDatasheets.IsAvailable())
                {
                    getDatasheetCoroutine = new GetRemoteDatasheets();
                    getDatasheetCoroutine.weight = 1;
                    AddChildCoroutine(getDatasheetCoroutine);
                }

                // The parser works on the same shared list that the scene merges have filled.
                ProceduresParser parseAndCheckProceduresCoroutine = new ProceduresParser(this.modelsList, ignoredErrorsList, getProceduresCoroutine, getDatasheetCoroutine);
                parseAndCheckProceduresCoroutine.weight = 10;
                AddChildCoroutine(parseAndCheckProceduresCoroutine);

                //remove models without procedures
                AddChildCoroutine(new DelegateCoroutine(() =>
                {
                    // Runs after procedure parsing: models with no procedureInfos are removed,
                    // then models and each model's procedures are sorted by displayName with
                    // culture-sensitive String.Compare.
                    modelsList.RemoveAll(x => x.procedureInfos.Any() == false);

                    modelsList.Sort((x, y) => String.Compare(x.displayName, y.displayName));

                    foreach (var model in modelsList)
                    {
                        model.procedureInfos.Sort((x, y) => String.Compare(x.displayName, y.displayName));
                    }
                }));

                //Load optional 2D procedures from scenes
                AddChildCoroutine(new Procedures2dParserFromScene(modelsList, ignoredErrorsList));

                //Downloading all the languages for the selected procedures
                AddChildCoroutine(new DownloadLanguagesForProcedures(modelsList, ignoredErrorsList).SetWeight(20));

                // The required model files are derived from the final, filtered list, and the
                // provider also decides whether regex matching is used for the check.
                var requiredModelFilesProvider = downloaderConfiguration.CreateRequiredModelFilesProvider(modelsList);
                var dmCheckDownloader = new FrameS.CheckAndLoadCoroutine(null,
                    GenericSettings<Configuration>.instance.DynamicModelListUrl,
                    GenericSettings<Configuration>.instance.DynamicModelDownloadUrl,
                    GenericSettings<Configuration>.instance.persistentBundlePath,
                    requiredModelFilesProvider,
                    regexEnabled: requiredModelFilesProvider.UsesRegex());
                dmCheckDownloader.weight = 10;
                AddChildCoroutine(dmCheckDownloader);
            }
        }

        /// <summary>
        /// Runs on a worker thread and reads the per-file dictionary produced by the scene
        /// downloader. It yields the models from the scene config entry, an empty list when that
        /// entry is missing or empty, and null before it runs or after FreeContent.
        /// </summary>
        private class ModelsParser : BaseThread, CoroutineProvider<List<ModelData>>
        {
            private CoroutineProvider<Dictionary<string, CoroutineProvider<string>>> dictionaryProvider;
            private List<ModelData> modelsData;

            public ModelsParser(CoroutineProvider<Dictionary<string, CoroutineProvider<string>>> dictionaryProvider)
            {
                this.dictionaryProvider = dictionaryProvider;
            }

            public List<ModelData> GetContent()
            {
                return this.modelsData;
            }

            public void FreeContent()
            {
                this.modelsData = null;
            }

            protected override void ThreadFunction()
            {
                // Reset to an empty list first, so a missing or empty config gives an empty list
                // rather than null to the merge step.
                modelsData = new List<ModelData>();

                Dictionary<string, CoroutineProvider<string>> provider = dictionaryProvider.GetContent();

                //CONTROLLA CHE ESISTA IL CONFIG FILE CHE DEVE ESSERE PRESENTE
                if (provider.ContainsKey(GenericSettings<Configuration>.instance.sceneConfigFile))
                {
                    string content = provider[GenericSettings<Configuration>.instance.sceneConfigFile].GetContent();
                    if (!String.IsNullOrEmpty(content))
                    {
                        ConfigFile config = ConfigFile.Deserialize(content);
                        modelsData = config.GetModelsWithProcedureList();
                    }
                }
            }
        }
    }
}
