/*
 * Describes one procedure file of a scene, with metadata taken from its loaded animation, database
 * values, checklist form, languages and datasheets. Local files sit under one folder per
 * procedure: the scene name for 3D procedures or the model GUID otherwise, plus the file name
 * without extension. Progress files and the current-run GUID go under the checklist folder,
 * translations under 'translations'. InitLocalData restores the current GUID, and
 * GetTrainingPlayStatus checks for its progress file. Adding or removing a datasheet saves the
 * procedure list through StatusHolder at once.
 */
using UnityEngine;
using System.Collections.Generic;
using Dorlenia;
using System.IO;
using FrameS;
using System;
using ICSharpCode.SharpZipLib.Zip;

namespace Dalvatro
{
    [System.Serializable]
    public class ProcedureInfo
    {
        [System.Serializable]
        public class DatasheetFormEntry
        {
            public string label;
            public string labelKey;
            public string valueKey;
        }

        [System.Serializable]
        public class DatasheetForm
        {
            public string version;
            public List<DatasheetFormEntry> form = new List<DatasheetFormEntry>();
        }

        /// <summary>
        /// Progress files are named PROGRESS_ plus the run GUID plus .json, one per run.
        /// </summary>
        private const string PROCEDURE_PROGRESS_FILE_PREFIX = "PROGRESS_";
        private const string CURRENT_GUID_FILE_NAME = "CurrentGuid.txt";

        [DisableInInspector]
        public string displayName;

        [DisableInInspector]
        public string description;

        /// <summary>
        /// Marks a databaseId not yet assigned by the database; new datasheets carry it as
        /// procedure_id until then.
        /// </summary>
        public const int ID_NOT_INITIALIZED = -1;


        [DisableInInspector]
        [Space]
        public string sceneName;

        [DisableInInspector]
        public int slideNumber;

        [DisableInInspector]
        public string procedureFileName;

        [DisableInInspector]
        public bool availableOffline;

        [DisableInInspector]
        public bool draft;

        [DisableInInspector]
        public bool isMainPathLooping;

        [DisableInInspector]
        public bool requireUpgrade;

        [DisableInInspector]
        public string modelGuid;

        [DisableInInspector]
        public bool hasChecklist;

        public DatasheetForm datasheetForm;

        /// <summary>
        /// GUID of the run in progress, restored from CurrentGuid.txt by InitLocalData; null or
        /// empty means no run is in progress.
        /// </summary>
        public string currentInstanceGuid { get; set; }

        public List<string> allUsedGuids = new List<string>();

        public List<string> used2DMedias = new List<string>();

        public List<string> usedMaterials = new List<string>();

        public bool modified { get; set; }

        public List<string> languages = new List<string>();

        public string defaultLanguage
        {
            get
            {
                // The first language is the default; an empty list falls back to 'en'.
                return languages.Count > 0 ? languages[0] : "en";
            }
        }

        [DisableInInspector]
        public int databaseId = ID_NOT_INITIALIZED;

        [DisableInInspector]
        public ProcedureType procedureType = ProcedureType.PROC_3D;

        /// <summary>
        /// Used both to pick the checklist template form and as the version stamped on new
        /// datasheets.
        /// </summary>
        [DisableInInspector]
        public string checklistVersion = "0.0.0";

        public List<DatasheetData> datasheets = new List<DatasheetData>();

        public ProcedureInfo(string sceneName, string procedureFileName)
        {
            this.sceneName = sceneName;
            // A name without an extension gets '.json', so 'Valve_3' becomes 'Valve_3.json'; any
            // existing extension is kept.
            if (string.IsNullOrEmpty(Path.GetExtension(procedureFileName)))
            {
                procedureFileName += ".json";
            }
            this.procedureFileName = procedureFileName;

            // For 3D procedures the text after the first underscore, minus extension, is read as
            // the slide number; "Valve_3.json" gives 3.
            if (procedureType == ProcedureType.PROC_3D)
            {
                // The field initializer has made procedureType PROC_3D here, so the slide number
                // is parsed for every new instance. Only the second part is read:
                // 'Pump_Main_2.json' gives 'Main', which fails to parse and leaves 0, and
                // 'Valve.json' keeps 0.
                var parts = procedureFileName.Split('_');
                if (parts.Length > 1)
                {
                    var parIndex = Path.GetFileNameWithoutExtension(parts[1]);
                    int.TryParse(parIndex, out slideNumber);
                }
            }
        }

        /// <summary>
        /// Copies the animation's metadata, taking the GUID and media lists by reference rather
        /// than copying them. Losing the checklist also drops the form, while keeping it leaves any
        /// existing form as it is. Languages are rebuilt with the animation's language first, and
        /// offline availability is checked last, after every other field is set.
        /// </summary>
        public void Init(DorleniaAnimation dorleniaAnimation)
        {
            this.modelGuid = dorleniaAnimation.modelGuid;
            this.requireUpgrade = dorleniaAnimation.invalidVersion;
            this.draft = dorleniaAnimation.draft;
            this.isMainPathLooping = dorleniaAnimation.isMainPathLooping;
            this.procedureType = dorleniaAnimation.procedureType;
            this.displayName = dorleniaAnimation.name;
            this.description = dorleniaAnimation.description;
            this.allUsedGuids = dorleniaAnimation.allUsedGuids;
            this.used2DMedias = dorleniaAnimation.used2DMedias;
            this.usedMaterials = dorleniaAnimation.usedMaterials;
            this.hasChecklist = dorleniaAnimation.HasChecklist();
            if (!this.hasChecklist)
            {
                this.datasheetForm = null;
            }

            UpdateLanguagesList(dorleniaAnimation.language);
            this.availableOffline = OfflineUtility.CheckProcedureFiles(sceneName, this);
        }

        public void InitLocalData()
        {
            LoadLocalGuidFile();
        }

        public bool IsCompatibleWithStatus(ProcedureStatusFilter status)
        {
            // All matches every procedure; Draft matches only drafts, and any other filter matches
            // only non-drafts.
            if (status == ProcedureStatusFilter.All)
            {
                return true;
            }

            return (draft == (status == ProcedureStatusFilter.Draft));
        }

        public string localFilePath
        {
            get
            {
                var prefix_url = IOUtility.UrlCombine(sceneName, procedureFileName);
                return Path.Combine(GenericSettings<Configuration>.instance.persistentScenePath, prefix_url);
            }
        }

        private string uniqueProcedureFolderPath
        {
            get
            {
                string subrootFolderName;
                // 3D procedures are grouped by scene, 2D and AR by model GUID, and an unknown type
                // also uses the GUID after logging an error. For example, a 3D procedure
                // 'Valve_3.json' in scene 'Pump' gets 'Pump' joined with 'Valve_3'.
                switch (procedureType)
                {
                    case ProcedureType.PROC_2D:
                        subrootFolderName = modelGuid;
                        break;
                    case ProcedureType.PROC_3D:
                        subrootFolderName = sceneName;
                        break;
                    case ProcedureType.PROC_AR:
                        subrootFolderName = modelGuid;
                        break;
                    default:
                        subrootFolderName = modelGuid;
                        Debug.LogError("unsupported procedure type " + procedureType);
                        break;
                }
                return IOUtility.UrlCombine(subrootFolderName, Path.GetFileNameWithoutExtension(procedureFileName));
            }
        }

        public string persistentProcedureStatusPath
        {
            get
            {
                return Path.Combine(GenericSettings<Configuration>.instance.persistentAppPath, ChecklistManager.mainFolderName);
            }
        }

        public string GetLocalProgressFileName(string guid)
        {
            return PROCEDURE_PROGRESS_FILE_PREFIX + guid + ".json";
        }

        public string GetLocalProgressFilePath(string guid)
        {
            var fileName = GetLocalProgressFileName(guid);
            // The full path is the app folder, the checklist folder name, the procedure folder and
            // the progress file name.
            return Path.Combine(persistentProcedureStatusPath, uniqueProcedureFolderPath, fileName);
        }


        public void DeleteLocalStatus(string guid)
        {
            var fullpath = GetLocalProgressFilePath(guid);
            if (File.Exists(fullpath))
            {
                File.Delete(fullpath);
            }
        }

        public ExecutionStatus GetTrainingPlayStatus()
        {
            // A run counts as in progress only when a current GUID is set and its progress file
            // exists; a GUID with no file reads as ready.
            if (string.IsNullOrEmpty(this.currentInstanceGuid))
            {
                return ExecutionStatus.ready;
            }
            else
            {
                if (File.Exists(this.GetLocalProgressFilePath(this.currentInstanceGuid)))
                {
                    return ExecutionStatus.in_progress;
                }
                else
                {
                    return ExecutionStatus.ready;
                }
            }
        }

        private string GetLocalCurrentGuidFilePath()
        {
            return Path.Combine(persistentProcedureStatusPath, uniqueProcedureFolderPath, CURRENT_GUID_FILE_NAME);
        }

        public void SaveLocalCurrentGuid()
        {
            var fullpath = GetLocalCurrentGuidFilePath();
            // An empty GUID removes the file so the next load finds no run; otherwise the folder
            // is created if needed and the GUID is written as plain text.
            if (string.IsNullOrEmpty(this.currentInstanceGuid))
            {
                if (File.Exists(fullpath))
                {
                    File.Delete(fullpath);
                }
            }
            else
            {
                var dir = Path.GetDirectoryName(fullpath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                File.WriteAllText(fullpath, this.currentInstanceGuid);
            }
        }

        private void LoadLocalGuidFile()
        {
            var fullpath = GetLocalCurrentGuidFilePath();
            if (File.Exists(fullpath))
            {
                // The file text becomes the GUID unchanged, without trimming; no file means no
                // current run.
                var stringGuid = File.ReadAllText(fullpath);
                this.currentInstanceGuid = stringGuid;
            }
            else
            {
                this.currentInstanceGuid = null;
            }
        }

        [System.Serializable]
        public class ProcedureDataForDB
        {
            public string displayName;
            public int databaseId = ID_NOT_INITIALIZED;
            public List<string> languages = new List<string>();

            public string fileName;
            public string sceneName;
            public bool draft;

            public bool hasChecklist;
            public DatasheetForm checklist;
        }

        /// <summary>
        /// The returned object shares the languages list and checklist form with this one rather
        /// than copying them.
        /// </summary>
        public ProcedureDataForDB GetProcedureDataForDB()
        {
            var ret = new ProcedureDataForDB()
            {
                displayName = this.displayName,
                databaseId = this.databaseId,
                fileName = this.procedureFileName,
                sceneName = this.sceneName,
                draft = this.draft,
                languages = this.languages,
                hasChecklist = this.hasChecklist,
                checklist = this.datasheetForm,
            };
            return ret;
        }

        public void SetProcedureDataFromDB(ProcedureDataForDB data)
        {
            // Data for a different file or scene is logged and ignored entirely. A record without
            // a checklist leaves the local checklist flag and form as they are.
            if (this.procedureFileName != data.fileName || this.sceneName != data.sceneName)
            {
                Debug.LogWarning("mismatching data expecting (" + this.sceneName + "/" +
                    this.procedureFileName + ") data is (" + data.sceneName + "/" +
                    data.fileName + ")");
                return;
            }
            this.displayName = data.displayName;
            this.databaseId = data.databaseId;
            if (data.hasChecklist)
            {
                this.hasChecklist = true;
                this.datasheetForm = data.checklist;
            }
        }

        /// <summary>
        /// Reads the checklist form from the template; sets modified when a form is found.
        /// </summary>
        public void InitDatasheetForm()
        {
            // Without a checklist the form is cleared; with one, a null result from the template
            // leaves the form null and modified unchanged.
            if (this.hasChecklist)
            {
                this.datasheetForm = ChecklistManager.ReadFormFromChecklistTemplate(this, this.checklistVersion);
                if (this.datasheetForm != null)
                {
                    this.modified = true;
                }
            }
            else
            {
                this.datasheetForm = null;
            }
        }

        public DatasheetData CreateNewDatasheet(DatasheetMetadataForDB metadata)
        {
            // Creation and last-update times start equal, as a Unix time stamp of the current UTC
            // time, and each datasheet gets a new random GUID as uid.
            var now = TimeUtility.DateTimeToUnixTimeStamp(DateTime.UtcNow);
            var newData = new DatasheetData()
            {
                uid = System.Guid.NewGuid().ToString(),
                procedure_id = this.databaseId,
                version = this.checklistVersion,
                status = ExecutionStatus.ready,
                metadata = metadata,
                creation_date = now,
                last_updated_date = now,
            };
            this.datasheets.Add(newData);
            // The procedure list is saved right away, so the new datasheet is stored before it is
            // returned.
            LazyCreateSingleton<StatusHolder>.instance.SaveProcedureList(false);
            return newData;
        }

        public void RemoveDatasheet(DatasheetData toRemove)
        {
            // Removal is by reference; an unknown datasheet leaves the list unchanged, but the
            // list is still saved.
            this.datasheets.Remove(toRemove);
            LazyCreateSingleton<StatusHolder>.instance.SaveProcedureList(false);
        }

        private const string TRANSLATIONS_MAIN_FOLDER = "translations";

        public string GetTranslationFolderMainPath()
        {
            return TRANSLATIONS_MAIN_FOLDER;
        }
        public string GetTranslationFolderSubPath()
        {
            return uniqueProcedureFolderPath;
        }
        public string GetLocalTranslationPath()
        {
            // Translations for this procedure live under the app folder, 'translations' and the
            // same per-procedure folder used for progress files.
            return Path.Combine(GenericSettings<Configuration>.instance.persistentAppPath, GetTranslationFolderMainPath(), GetTranslationFolderSubPath());
        }


        public string GetLocalTranslationFilePath(string language)
        {
            return Path.Combine(GetLocalTranslationPath(), language + ".json");
        }

        public void UpdateLanguagesList(string defaultLanguage = null)
        {
            if (string.IsNullOrEmpty(defaultLanguage))
            {
                defaultLanguage = this.defaultLanguage;
            }

            // The default was read before Clear, so a call without an argument keeps the current
            // first language. The list becomes that language followed by each .json file name in
            // the translation folder, so 'de.json' adds 'de'.
            this.languages.Clear();
            this.languages.Add(defaultLanguage);

            if (Directory.Exists(GetLocalTranslationPath()))
            {
                foreach (var fullpath in Directory.GetFiles(GetLocalTranslationPath(), "*.json"))
                {
                    this.languages.Add(Path.GetFileNameWithoutExtension(fullpath));
                }
            }
        }

        public void DisambiguateDisplayName()
        {
        }

        public string PrettyPrintString()
        {
            return "Procedure: " + this.procedureFileName + ", Scene: " + this.sceneName + ", Slide: " + this.slideNumber;
        }

    }

    [System.Serializable]
    public class ProcedureRequestDB
    {
        public long request_time;
        public string value_validate;
        public int request_key_id;
        public string request_key_name;
        public int sign_key_id;
        public string sign_time;
        public string type;
        public string sign_name;
        public string aborted_reason;
        public string status;
    }

    [System.Serializable]
    public class DatasheetMetadataForDB
    {

        public float progress;
        /// <summary>
        /// progress is stored as a percentage and floatProgress is a fraction: setting 0.25 stores
        /// 25, and reading 25 gives 0.25.
        /// </summary>
        internal float floatProgress
        {
            get
            {
                return this.progress / 100f;
            }
            set
            {
                this.progress = value * 100f;
            }
        }

        public List<ProcedureChecklistResult.KeyValue> parameter = new List<ProcedureChecklistResult.KeyValue>();

        public List<ProcedureRequestDB> request = new List<ProcedureRequestDB>();

        public string language;
    }

    [System.Serializable]
    public class DatasheetData
    {
        public string uid;
        /// <summary>
        /// Unity's serializer writes only public fields or those marked SerializeField, so internal
        /// fields such as this one are skipped.
        /// </summary>
        internal int procedure_id;

        public string version; //<-- case sensitive: MUST be equals to checklist.form 
        public ExecutionStatus status;
        public ExecutionStatus remoteStatus;
        public ulong creation_date;
        public ulong last_updated_date;

        public DatasheetMetadataForDB metadata = new DatasheetMetadataForDB();

        internal string interruptReason;

        internal int pageIdx;

        internal DatasheetData ShallowClone()
        {
            // MemberwiseClone copies field values only, so the clone shares the same metadata
            // object, its parameter and request lists included.
            var actual_tmp = this.MemberwiseClone();
            return (DatasheetData)actual_tmp;
        }

    }
}
