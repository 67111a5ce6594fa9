/*
 * Builds the local and remote folder paths for checklist templates and per-session results, reads
 * templates and saved results, turns a template's header page into a datasheet form, loads
 * template images, and saves and uploads results. Local and remote paths share one layout: scene,
 * procedure file name without extension and version, followed by either the template folder or
 * data/uid. SaveEverythingAndClose runs its steps in order in one SerialCoroutine behind a
 * progress popup: save locally, generate HTML, then either upload or queue offline. The offline
 * queue is a static dictionary keyed by session guid and mirrored in checklistQueue.json.
 * Deserialize has to run before the in-memory queue reflects that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrameS;
using UnityEngine;
using Dorlenia;
using Path = System.IO.Path;
using File = System.IO.File;
using Dorlenia.UI;

namespace Dalvatro
{
    public class ChecklistManager
    {
        /// <summary>
        /// Root folder under persistentAppPath. For example, a template ends up at
        /// datasheet/&lt;scene&gt;/&lt;procedure&gt;/&lt;version&gt;/template/index.xml and a
        /// session result at
        /// datasheet/&lt;scene&gt;/&lt;procedure&gt;/&lt;version&gt;/data/&lt;uid&gt;/data.json.
        /// </summary>
        public static readonly string mainFolderName = "datasheet";

        public static readonly string templateFolderName = "template";
        public static readonly string assetsFolderName = "assets";
        public static readonly string templateFileName = "index.xml";

        private static readonly string dataFolderName = "data";
        public static readonly string htmlFileName = "index.html";
        public static readonly string dataFileName = "data.json";

        /// <summary>
        /// Only the queue removal in SingleUploaderSuccessEvent takes this lock.
        /// </summary>
        private static object lockHandle = new object();

        /// <summary>
        /// Pending uploads keyed by session guid, so queuing the same session again replaces its
        /// entry instead of adding a second one.
        /// </summary>
        private static Dictionary<string, ChecklistInfo> checklistQueueByGuid = new Dictionary<string, ChecklistInfo>();

        /// <summary>
        /// The answer comes entirely from Installer.IsAPIavailable, given the string "2.4.2".
        /// </summary>
        public static bool IsServiceAvailable()
        {
            return Installer.IsAPIavailable("2.4.2");
        }

        /// <summary>
        /// A null or whitespace language gives the plain "assets" folder. "de" gives "de_assets".
        /// </summary>
        public static string GetLocalizedAssetsFolderName(string language = null)
        {
            if (string.IsNullOrWhiteSpace(language))
                return assetsFolderName;
            return language + "_" + assetsFolderName;
        }

        #region local paths
        /// <summary>
        /// The scene name and the procedure file name without its extension, joined by
        /// IOUtility.UrlCombine. Scene "A" with file "p.xml" gives the segments A then p. Every
        /// local and remote path below builds on this value.
        /// </summary>
        public static string GetProcedureSubFolderPath(ProcedureInfo info)
        {
            return IOUtility.UrlCombine(info.sceneName, Path.GetFileNameWithoutExtension(info.procedureFileName));
        }

        public static string GetBaseSubFolderPath(ProcedureInfo info, string version)
        {
            return IOUtility.UrlCombine(GetProcedureSubFolderPath(info), version);
        }

        /// <summary>
        /// This returns the same value as GetRemoteTemplateFolderSubPath, since both append the
        /// template folder name to the base sub path.
        /// </summary>
        public static string GetTemplateFolderSubPath(ProcedureInfo info, string version)
        {
            return IOUtility.UrlCombine(GetBaseSubFolderPath(info, version), templateFolderName);
        }

        /// <summary>
        /// Local folder that holds every version of one procedure.
        /// </summary>
        public static string GetLocalBaseProcedureFolderPath(ProcedureInfo info)
        {
            return Path.Combine(Configuration.instance.persistentAppPath, mainFolderName, GetProcedureSubFolderPath(info));
        }

        /// <summary>
        /// The UrlCombine-built sub path goes to Path.Combine as a single segment under
        /// persistentAppPath/datasheet.
        /// </summary>
        public static string GetLocalBaseFolderPath(ProcedureInfo info, string version)
        {
            return Path.Combine(Configuration.instance.persistentAppPath, mainFolderName, GetBaseSubFolderPath(info, version));
        }

        public static string GetLocalTemplateFolderPath(ProcedureInfo info, string version)
        {
            return Path.Combine(GetLocalBaseFolderPath(info, version), templateFolderName);
        }

        public static string GetLocalTemplateFilePath(ProcedureInfo info, string version)
        {
            return Path.Combine(GetLocalTemplateFolderPath(info, version), templateFileName);
        }

        /// <summary>
        /// Without a language this points to the non-localized assets folder. LoadTemplateImage
        /// relies on that as its fallback.
        /// </summary>
        public static string GetLocalTemplateAssetsFolderPath(ProcedureInfo info, string version, string language = null)
        {
            return Path.Combine(GetLocalTemplateFolderPath(info, version), ChecklistManager.GetLocalizedAssetsFolderName(language));
        }

        /// <summary>
        /// There is one folder per session uid, and it holds data.json, index.html and assets.
        /// DeleteChecklistData removes this whole folder.
        /// </summary>
        public static string GetLocalDataFolderPath(ProcedureInfo info, string version, string uid)
        {
            return Path.Combine(GetLocalBaseFolderPath(info, version), dataFolderName, uid);
        }

        public static string GetLocalHtmlFilePath(ProcedureInfo info, string version, string uid)
        {
            return Path.Combine(GetLocalDataFolderPath(info, version, uid), htmlFileName);
        }

        public static string GetLocalDataFilePath(ProcedureInfo info, string version, string uid)
        {
            return Path.Combine(GetLocalDataFolderPath(info, version, uid), dataFileName);
        }

        /// <summary>
        /// Result assets always use the plain "assets" name, unlike template assets, which can be
        /// localized.
        /// </summary>
        public static string GetLocalHtmlAssetsFolderPath(ProcedureInfo info, string version, string uid)
        {
            return Path.Combine(GetLocalDataFolderPath(info, version, uid), ChecklistManager.assetsFolderName);
        }
        #endregion

        #region remote paths
        public static string GetRemoteTemplateFolderSubPath(ProcedureInfo info, string version)
        {
            return IOUtility.UrlCombine(GetBaseSubFolderPath(info, version), templateFolderName);
        }

        public static string GetRemoteTemplateAssetsFolderSubPath(ProcedureInfo info, string version, string language)
        {
            return IOUtility.UrlCombine(GetRemoteTemplateFolderSubPath(info, version), ChecklistManager.GetLocalizedAssetsFolderName(language));
        }

        /// <summary>
        /// The remote layout mirrors the local one: base sub path, then data, then uid.
        /// </summary>
        public static string GetRemoteDataFolderSubPath(ProcedureInfo info, string version, string uid)
        {
            return IOUtility.UrlCombine(IOUtility.UrlCombine(GetBaseSubFolderPath(info, version), dataFolderName), uid);
        }

        public static string GetRemoteHtmlAssetsFolderSubPath(ProcedureInfo info, string version, string uid)
        {
            return IOUtility.UrlCombine(GetRemoteDataFolderSubPath(info, version, uid), assetsFolderName);
        }
        #endregion

        /// <summary>
        /// Returns null when no index.xml exists for this procedure and version. Read or parse
        /// errors are not caught here.
        /// </summary>
        public static ProcedureChecklist ReadChecklistTemplate(ProcedureInfo procInfo, string version)
        {
            string templatePath = GetLocalTemplateFilePath(procInfo, version);
            if (File.Exists(templatePath))
            {
                string contents = File.ReadAllText(templatePath);
                ProcedureChecklist checklist = ProcedureChecklist.Deserialize(contents);
                return checklist;
            }
            return null;
        }

        /// <summary>
        /// There are three outcomes. If a saved data.json exists, it is parsed and overlaid with
        /// the datasheet header values. If there is no file but there is a datasheet, a fresh
        /// result holds only those header values. Otherwise the method returns null.
        /// </summary>
        public static ProcedureChecklistResult ReadChecklistData(ProcedureInfo procInfo, string version, string uid, DatasheetData datasheet = null)
        {
            string path = GetLocalDataFilePath(procInfo, version, uid);
            if (File.Exists(path))
            {
                string contents = File.ReadAllText(path);
                ProcedureChecklistResult checklistResult = ProcedureChecklist.DeserializeResult(contents);
                PopulateHeaderPage(checklistResult, datasheet);
                return checklistResult;
            }
            else if (datasheet != null)
            {
                ProcedureChecklistResult checklistResult = new ProcedureChecklistResult();
                PopulateHeaderPage(checklistResult, datasheet);
                return checklistResult;
            }
            return null;
        }

        /// <summary>
        /// Does nothing if either argument is null. Otherwise the datasheet status is copied, and
        /// each metadata parameter is merged by key. For example, a result holding {key "op", value
        /// ""} and a parameter {key "op", value "Ann"} ends with value "Ann". A parameter whose key
        /// is absent is added as the same KeyValue object taken from the datasheet.
        /// </summary>
        public static void PopulateHeaderPage(ProcedureChecklistResult checklistResult, DatasheetData datasheet)
        {
            if (checklistResult == null || datasheet == null)
                return;

            checklistResult.status = datasheet.status;

            foreach (var datasheetEntry in datasheet.metadata.parameter)
            {
                // If several entries share a key, only the first one is updated.
                var resultEntry = checklistResult.stepChecklistResults.FirstOrDefault(x => x.key == datasheetEntry.key);
                if (resultEntry != null)
                    resultEntry.value = datasheetEntry.value;
                else
                    checklistResult.stepChecklistResults.Add(datasheetEntry);
            }
        }

        /// <summary>
        /// Removes the session's local data folder and everything in it. It is a no-op when the
        /// folder is absent.
        /// </summary>
        public static void DeleteChecklistData(ProcedureInfo procInfo, string version, string uid)
        {
            string dirPath = GetLocalDataFolderPath(procInfo, version, uid);
            if (Directory.Exists(dirPath))
                Directory.Delete(dirPath, recursive: true);
        }

        /// <summary>
        /// Read the header page and use it to populate a datasheet form page.
        /// </summary>
        public static ProcedureInfo.DatasheetForm GetFormFromChecklistTemplate(ProcedureChecklist checklist, string version)
        {
            // Returns null when the checklist or its pages are null, when there is no header page,
            // when the page list is empty, or when no row or table yields an entry.
            if (checklist?.pages == null)
                return null;

            if (!checklist.hasHeaderPage)
                return null;

            var form = new ProcedureInfo.DatasheetForm();
            form.version = version;

            // This check comes after the form is built, so an empty page list discards that form.
            if (checklist.pages.Count == 0)
                return null;

            // The header page is taken to be the first page.
            ChecklistPage headerPage = checklist.pages[0];
            // Only rows with exactly two cells qualify: a label cell followed by a TEXT input
            // cell. Each becomes an entry linking the label key and text to the input key.
            foreach (var row in headerPage.elements.OfType<TableRowElement>())
            {
                if (row.cells.Count == 2)
                {
                    var label = row.cells[0] as ChecklistTableCell_Label;
                    var value = row.cells[1] as ChecklistTableCell_Input;
                    if (label != null && value != null)
                    {
                        if (value.inputType == CellInputType.TEXT)
                        {
                            var entry = new ProcedureInfo.DatasheetFormEntry();
                            entry.labelKey = label.key;
                            entry.label = label.text;
                            entry.valueKey = value.key;
                            form.form.Add(entry);
                        }
                    }
                }
            }
            // support also a simpler type of layout:
            // a table with a text box and a "label" cell in it
            foreach (var table in headerPage.elements.OfType<TableElement>())
            {
                // Accepts a table with exactly one label and one input of any type other than
                // "Numeric". The label's translation key comes from GetCompositeTranslationKey(0).
                if (table.labels.Count == 1 && table.inputs.Count == 1 && table.inputs[0].inputType != "Numeric")
                {
                    var entry = new ProcedureInfo.DatasheetFormEntry();
                    entry.labelKey = table.GetCompositeTranslationKey(0);
                    entry.label = table.labels[0];
                    entry.valueKey = table.inputs[0].key;
                    form.form.Add(entry);
                }
            }

            // An empty form is reported as null, so callers test for null only.
            if (!form.form.Any())
                return null;
                
            return form;
        }

        /// <summary>
        /// A missing template gives null here, and GetFormFromChecklistTemplate then returns null
        /// as well.
        /// </summary>
        public static ProcedureInfo.DatasheetForm ReadFormFromChecklistTemplate(ProcedureInfo procInfo, string version)
        {
            var checklist = ReadChecklistTemplate(procInfo, version);
            var form = GetFormFromChecklistTemplate(checklist, version);           
            return form;
        }

        /// <summary>
        /// With useDefaultLanguageFolder set, only the plain assets folder is tried. Otherwise, for
        /// language "fr" and file "a.png", template/fr_assets/a.png is tried first. If that gives
        /// null and defaultLanguageFileName is "b.png", template/assets/b.png is tried next.
        /// Returns null when no file is found.
        /// </summary>
        public static Texture2D LoadTemplateImage(ImageElement imageElement, ProcedureInfo procedureInfo, string version, string language)
        {
            Texture2D tex = null;
            if (imageElement.useDefaultLanguageFolder)
                tex = LoadImageFromPath(Path.Combine(ChecklistManager.GetLocalTemplateAssetsFolderPath(procedureInfo, version, language: default), imageElement.fileName));
            else
            {
                tex = LoadImageFromPath(Path.Combine(ChecklistManager.GetLocalTemplateAssetsFolderPath(procedureInfo, version, language), imageElement.fileName));
                if (tex == null && !string.IsNullOrEmpty(imageElement.defaultLanguageFileName))
                    tex = LoadImageFromPath(Path.Combine(ChecklistManager.GetLocalTemplateAssetsFolderPath(procedureInfo, version, language: default(string)), imageElement.defaultLanguageFileName));
            }
            return tex;
        }

        /// <summary>
        /// Returns null when the file does not exist. The 4x4 starting size is only a placeholder,
        /// because LoadImage replaces the texture's size and contents with the decoded image.
        /// Mipmaps are enabled, and trilinear filtering with clamped wrapping is applied before
        /// upload.
        /// </summary>
        public static Texture2D LoadImageFromPath(string path)
        {
            Texture2D tex = null;
            if (File.Exists(path))
            {
                byte[] data = File.ReadAllBytes(path);
                tex = new Texture2D(4, 4, TextureFormat.RGB24, true);
                tex.LoadImage(data);
                tex.filterMode = FilterMode.Trilinear;
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.Apply(updateMipmaps: true);
                tex.name = Path.GetFileName(path);
            }
            return tex;
        }

        #region save & close
        /// <summary>
        /// Writes data.json only when the result has data. It creates the session folder if needed
        /// and overwrites any earlier file. The path uses the player's checklistVersion.
        /// </summary>
        private static void LocalSaveChecklistResults(ProcedureInfo procedureInfo, ChecklistPlayer checklistPlayer, string sessionGuid)
        {
            var checklistResult = checklistPlayer.checklistResult;
            if (checklistResult.HasData())
            {
                string path = GetLocalDataFilePath(procedureInfo, checklistPlayer.checklistVersion, sessionGuid);

                var directoryName = Path.GetDirectoryName(path);
                if (!Directory.Exists(directoryName))
                    Directory.CreateDirectory(directoryName);

                string textContents = JsonUtility.ToJson(checklistResult);
                File.WriteAllText(path, textContents);
            }
        }

        /// <summary>
        /// Runs in this order: save locally and render HTML if there is data, then either queue
        /// offline or upload online, with the outcome reported through the popup and the callbacks.
        /// Offline with an aborted status, it returns early and never runs the coroutine, so
        /// nothing is saved or queued. Offline and temporary, only the local save and HTML steps
        /// run.
        /// </summary>
        public static void SaveEverythingAndClose(ProcedureInfo procedureInfo,
                DatasheetData datasheet, ChecklistPlayer checklistPlayer, string sessionGuid,
                bool isTemporary = false, string checklistVersion = null,
                PopupInstance.PopupAction successCallback = null, PopupInstance.PopupAction failureCallback = null)
        {
            var checklistResult = checklistPlayer.checklistResult;
            // The status is captured before anything changes it, so the handlers below compare
            // against the original status.
            ExecutionStatus startStatus = checklistResult.status;
            bool signed = startStatus == ExecutionStatus.completed;



            SerialCoroutine coroutine = new SerialCoroutine();

            // The JSON file is written before HTML generation starts, because each child coroutine
            // runs only after the previous one.
            if (checklistResult.HasData())
            {
                coroutine.AddChildCoroutine(new DelegateCoroutine(() => LocalSaveChecklistResults(procedureInfo, checklistPlayer, sessionGuid)));
                coroutine.AddChildCoroutine(new DelegateCoroutine(() => ChecklistToHTML.GenerateHTML(procedureInfo, checklistPlayer, sessionGuid,
                    language: checklistPlayer.checklist.language)));
            }
            // Offline, an aborted run cannot be closed. Its status goes back to in_progress and an
            // alert opens. A non-temporary run that is not aborted is added to the upload queue.
            if (UserManager.instance.offlineMode)
            {
                if (startStatus == ExecutionStatus.aborted)
                {
                    checklistResult.status = ExecutionStatus.in_progress;
                    if (failureCallback != null)
                        PopupManager.mainPopup.okAction += failureCallback;
                    PopupManager.mainPopup.Open("ERROR_INTERRUPTION_REQUIRE_ONLINE", PopupManager.PopupType.alert);
                    return;
                }
                else if (!isTemporary)
                    coroutine.AddChildCoroutine(new DelegateCoroutine(() => AddToQueue(procedureInfo, datasheet, sessionGuid)));
            }
            else
            {
                // Without a datasheet, the uploader works from a version and a session guid. An
                // explicit checklistVersion argument takes precedence over the player's version.
                if (datasheet == null)
                {
                    coroutine.AddChildCoroutine(
                        new ChecklistDataUploader(procedureInfo, checklistVersion ?? checklistPlayer.checklistVersion, sessionGuid, isTemporary)
                            .SetWeight(80f)
                    );
                }
                else
                {
                    // With a datasheet, the uploader works from that datasheet. The remote
                    // progress status is updated only for non-temporary saves.
                    coroutine.AddChildCoroutine(
                        new ChecklistDataUploader(procedureInfo, datasheet, isTemporary, updateRemoteProgressStatus: !isTemporary)
                            .SetWeight(80f)
                    );
                }
            }

            // The same popup instance shows progress first and is reused later for the error alert
            // or closed on success.
            var popup = PopupManager.mainPopup;
            popup.Open("UPLOAD_CHECKLIST_DATA", PopupManager.PopupType.progress)
                .setPercentageProvider(coroutine);

            // On failure, an aborted run is put back to in_progress so it can be resumed.
            // failureCallback fires when the alert's OK is pressed.
            coroutine.failureEvent += (int errorCode, string errorMsg) =>
            {
                if (startStatus == ExecutionStatus.aborted)
                    checklistResult.status = ExecutionStatus.in_progress;
                
                Debug.LogError("Failure uploading checklist data, error:" + errorMsg);
                
                if (failureCallback != null)
                    popup.okAction += failureCallback;
                popup.Open("ERROR_UPLOADING_CHECKLIST_DATA", PopupManager.PopupType.alert);
            };
            // Local data is deleted only when the run started completed or aborted and the app is
            // online when this handler fires. Otherwise the files stay on disk, which is what
            // queued offline uploads read later.
            coroutine.successEvent += () =>
            {
                if (signed || startStatus == ExecutionStatus.aborted)
                {
                    if (!UserManager.instance.offlineMode)
                        DeleteChecklistData(procedureInfo, checklistPlayer.checklistVersion, sessionGuid);
                }
                popup.Close();
                if (successCallback != null)
                    successCallback();
            };
            coroutine.Run();
        }
        #endregion

        #region pending queue management
        /// <summary>
        /// One queued upload, stored through JsonUtility. When datasheet has a non-blank version it
        /// drives the upload, otherwise version and guid do.
        /// </summary>
        [Serializable]
        public class ChecklistInfo
        {
            public string scene;
            public string procedure;
            public string guid;
            public bool isSigned;
            public string version;
            public DatasheetData datasheet;
        }

        /// <summary>
        /// Wraps the list because JsonUtility cannot serialize a bare list or dictionary at the top
        /// level.
        /// </summary>
        [Serializable]
        public class SerializableChecklistQueue
        {
            public List<ChecklistInfo> checklists = new List<ChecklistInfo>();
        }



        /// <summary>
        /// The queue file sits directly under persistentAppPath, outside the datasheet folder.
        /// </summary>
        private static string checklistQueueFilePath { get => System.IO.Path.Combine(Configuration.instance.persistentAppPath, $"checklistQueue.json"); }

        /// <summary>
        /// Checks memory only, so it is false until Deserialize or AddToQueue has filled the
        /// dictionary.
        /// </summary>
        public static bool IsPendingChecklistAvailable()
        {
            return checklistQueueByGuid.Any();
        }

        /// <summary>
        /// The version comes from the datasheet when one is given, otherwise from
        /// procedureInfo.checklistVersion. The queue file is rewritten right away, so the entry
        /// survives a restart.
        /// </summary>
        public static void AddToQueue(ProcedureInfo procedureInfo, DatasheetData datasheet, string sessionGuid)
        {
            checklistQueueByGuid[sessionGuid] = new ChecklistInfo()
            {
                scene = procedureInfo.sceneName,
                procedure = procedureInfo.procedureFileName,
                guid = sessionGuid,
                version = datasheet != null ? datasheet.version : procedureInfo.checklistVersion,
                datasheet = datasheet
            };
            Serialize();
        }

        /// <summary>
        /// Adds one uploader per queued entry whose procedure is found, by scene and file name,
        /// across all models. Unmatched entries are logged and stay queued. With an empty queue the
        /// coroutine has no children.
        /// </summary>
        public static BaseCoroutine GetUploadPendingChecklistsCoroutine()
        {
            MultiCoroutine coroutine = new SerialCoroutine();
            foreach (var item in checklistQueueByGuid.Values)
            {
                var procInfo = StatusHolder.instance.modelList
                        .SelectMany(m => m.procedureInfos)
                        .FirstOrDefault(p => p.sceneName == item.scene && p.procedureFileName == item.procedure);
                if (procInfo != null)
                {
                    // The success lambda below captures this entry.
                    var materializedItem = item;
                    
                    BaseCoroutine uploader = null;
                    // Entries with a datasheet and a non-blank version use the datasheet uploader
                    // and update the remote progress status. All others upload by version and
                    // guid.
                    if (item.datasheet != null && !string.IsNullOrWhiteSpace(item.datasheet.version))
                    {
                        uploader = new ChecklistDataUploader(procInfo, item.datasheet, false, updateRemoteProgressStatus: true);
                    }
                    else
                    {
                        uploader = new ChecklistDataUploader(procInfo, item.version, item.guid, false);
                    }

                    // Each upload that succeeds removes its own entry, so the set of entries left
                    // behind depends on how far the run got.
                    uploader.successEvent += () => SingleUploaderSuccessEvent(procInfo, materializedItem);
                    coroutine.AddChildCoroutine(uploader);
                } 
                else
                {
                    Debug.LogError($"procedure {item.scene}/{item.procedure} not found while uploading queued checklists");
                }
            }

            coroutine.successEvent += UploadSuccessEvent;
            coroutine.failureEvent += UploadFailureEvent;
            return coroutine;
        }

        /// <summary>
        /// Removes the entry from memory under the lock. The local result folder is deleted only
        /// when the entry is signed or its datasheet status is completed.
        /// </summary>
        private static void SingleUploaderSuccessEvent(ProcedureInfo procInfo, ChecklistInfo checklistInfo)
        {
            lock (lockHandle)
            {
                // The queue file is not rewritten here. It is rewritten on overall failure, and on
                // overall success it is deleted unless skipped entries remain.
                checklistQueueByGuid.Remove(checklistInfo.guid);
            }
            if (checklistInfo.isSigned || checklistInfo.datasheet?.status == ExecutionStatus.completed)
            {
                DeleteChecklistData(procInfo, checklistInfo.version, checklistInfo.guid);
            }
        }

        private static void UploadSuccessEvent()
        {
            // After all uploads succeed, only entries skipped because their procedure was not
            // found remain, and they are kept in the queue file.
            if (checklistQueueByGuid.Any())
            {
                // Keeps the skipped entries on disk.
                Serialize();
            }
            else if (File.Exists(checklistQueueFilePath))
            {
                // With nothing left, the file is removed.
                File.Delete(checklistQueueFilePath);
            }
        }

        /// <summary>
        /// The rewritten file keeps only entries not yet removed, so uploads that succeeded before
        /// the failure are dropped from the queue.
        /// </summary>
        private static void UploadFailureEvent(int errorCode, string errorMsg)
        {
            Debug.LogError($"Checklist Upload failed: {errorCode} {errorMsg}");
            Serialize();
        }

        /// <summary>
        /// Overwrites the queue file with a snapshot of the current entries and creates its folder
        /// if needed.
        /// </summary>
        private static void Serialize()
        {
            var serializableQueue = new SerializableChecklistQueue
            {
                checklists = new List<ChecklistInfo>(checklistQueueByGuid.Values)
            };
            var json = JsonUtility.ToJson(serializableQueue);
            string dirPath = Path.GetDirectoryName(checklistQueueFilePath);
            if (!Directory.Exists(dirPath))
                Directory.CreateDirectory(dirPath);
            File.WriteAllText(checklistQueueFilePath, json);
        }

        /// <summary>
        /// Replaces the in-memory queue with the file's contents. If the file repeats a guid, the
        /// last entry wins. A missing file leaves the queue empty.
        /// </summary>
        public static void Deserialize()
        {
            if (File.Exists(checklistQueueFilePath))
            {
                var json = File.ReadAllText(checklistQueueFilePath);
                var checklists = JsonUtility.FromJson<SerializableChecklistQueue>(json);
                checklistQueueByGuid.Clear();
                foreach (var item in checklists.checklists)
                {
                    checklistQueueByGuid[item.guid] = item;
                }
            }
            else
            {
                checklistQueueByGuid.Clear();
            }
        }
        #endregion
    }
}
