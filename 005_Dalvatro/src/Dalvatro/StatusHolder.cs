/*
 * Lazily created singleton that holds app-wide state: the loaded models, the selected model,
 * procedure and datasheet, list filters, and the menu mode that pages read and write. It also
 * caches the model list as JSON, tagged with a format version, the customer name and the last
 * update timestamp. On reload, a file for another customer or an older version is rejected, and
 * one older than 14 days loads with a warning. The supervisors list goes to its own file, which is
 * deleted when the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorlenia;
using System;
using System.IO;

namespace Dalvatro
{
    public class StatusHolder : LazyCreateSingleton<StatusHolder>
    {
        private class SerializableModelList
        {
            /// <summary>
            /// Cached files with a lower version are treated as unusable by
            /// InitAndTryAdjustVersion.
            /// </summary>
            private static readonly int CURRENT_VERSION = 9;

            public int version;
            public string customer;
            public ulong timestamp;
            public List<ModelData> modelList = new List<ModelData>();

            public SerializableModelList() { }

            /// <summary>
            /// Stamps the current version, so a list saved now always passes the version check when
            /// reloaded.
            /// </summary>
            public SerializableModelList(List<ModelData> modelList , ulong lastUpdate, string customerName)
            {
                this.version = CURRENT_VERSION;
                this.customer = customerName;
                this.timestamp = lastUpdate;
                this.modelList = modelList;
            }

            public bool InitAndTryAdjustVersion()
            {
                //would need a way to change version if needed.
                if (version < CURRENT_VERSION)
                {
                    return false;
                }

                // Models from JSON get both Init and InitLocalData here, unlike SetModelsList,
                // which calls only InitLocalData.
                foreach (var m in this.modelList)
                {
                    m.Init();
                    m.InitLocalData();
                }

                return true;
            }
        }

        public enum LoadResult
        {
            SUCCESS,
            WARNING,
            UNUSABLE
        }

        [Serializable]
        public class SerializableStringList
        {
            public List<string> list = new List<string>();
        }

        public List<ModelData> modelList = new List<ModelData>(); // product list 
        public ulong lastUpdate;

        [Header("Model")]
        public ModelData selectedModel;

        public string modelListFilter;

        public bool hideModelsWithoutProcedures = true;

        [Header("Procedure")]
        private ProcedureInfo _selectedProcedure;
        public string procedureListFilter;
        // Procedure lits filter
        public bool showNewFormatProcedures; 
        public bool showProcedureDescription;
        /// <summary>
        /// Procedure, the default, hides drafts; ProcedureSelectionPage switches this to All when
        /// the drafts checkbox is on.
        /// </summary>
        public ProcedureStatusFilter procedureStatusFilter = ProcedureStatusFilter.Procedure; //Filter for procedures show based on draft-procedure lock
        /// <summary>
        /// Used as a bit set: a procedure is listed only when all bits of its type are set here.
        /// </summary>
        public ProcedureType procedureTypeFilter = ProcedureType.PROC_3D; //Filter for procedures shown based on the type: 2D-3D-AR

        [Header("Datasheet")] 
        public DatasheetData selectedDatasheet;
        public string datasheetListFilter;

        //global    
        [DisableInInspector] public bool resumeSavedProcedureStatus;
        [DisableInInspector] public bool useChecklist;
        [DisableInInspector] public string selectedLanguageCode;
        [DisableInInspector] public MenuMode menuMode;


        public ProcedureInfo selectedProcedure { 
            get {
                return _selectedProcedure;
            }
            // Every assignment, including null or the same procedure, resets the new-procedure
            // data through ProcedureUtilities.
            set {
                _selectedProcedure = value;
                ProcedureUtilities.ResetNewProcedureData();
            }
        }

        public bool procedureDirty
        {
            get
            {

                // With nothing selected this reads false, and setting it has no effect.
                return _selectedProcedure != null && _selectedProcedure.modified;
        }
            set
            {

                if (_selectedProcedure != null)
                    _selectedProcedure.modified = value;
            }

        }

        /// <summary>
        /// Age in days beyond which a loaded cache returns WARNING; the comparison is strict, so
        /// exactly 14 days still loads cleanly.
        /// </summary>
        private const int DAYS_LIMIT_EXPIRY_WARNING = 14;
        
        public void ResetAll()
        {
            modelList = new List<ModelData>();
            ResetSelection();
        }

        public void ResetSelection()
        {
            selectedModel = null;
            selectedProcedure = null;
            selectedDatasheet = null;
        }

        public bool IsPopulated()
        {
            return (modelList.Count > 0);
        }
        public bool HasSelectedModel()
        {
            return selectedModel != null;
        }

        /// <summary>
        /// Returns 0 when the list is empty, nothing is selected or the model is not in the list,
        /// so 0 also stands for the first model. The two index getters below follow the same rule.
        /// </summary>
        public int GetSelectedModelIndex()
        {
            if (!IsPopulated())
            {
                return 0;
            }

            if (!HasSelectedModel())
            {
                return 0;
            }

            int index = modelList.IndexOf(selectedModel);
            if (index != -1)
            {
                return index;
            }
            return 0;
        }

        public bool HasSelectedProcedure()
        {
            return selectedModel != null && selectedProcedure != null;
        }

        public int GetSelectedProcedureIndex()
        {
            if (!IsPopulated())
            {
                return 0;
            }

            if (!HasSelectedProcedure())
            {
                return 0;
            }

            int index = selectedModel.procedureInfos.IndexOf(selectedProcedure);
            if (index != -1)
            {
                return index;
            }
            return 0;
        }
        
        public bool HasSelectedDatasheet()
        {
            return selectedModel != null && selectedProcedure != null && selectedDatasheet != null;
        }

        public int GetSelectedDatasheetIndex()
        {
            if (!IsPopulated())
            {
                return 0;
            }

            if (!HasSelectedDatasheet())
            {
                return 0;
            }

            int index = selectedProcedure.datasheets.IndexOf(selectedDatasheet);
            if (index != -1)
            {
                return index;
            }
            return 0;
        }

        public void SetProcedureAvailabilityAndSaveIfNeeded(ProcedureInfo procedure)
        {
            // Saves only when something changes: a procedure not yet offline, or one marked
            // modified, is set to offline and unmodified, and then the whole list is written.
            // Otherwise nothing happens.
            if (!procedure.availableOffline || procedure.modified)
            {
                procedure.modified = false;
                procedure.availableOffline = true;
                //Save only if it has been changed.
                SaveProcedureList();
            }
        }

        internal void SetModelsList(List<ModelData> modelDatas)
        {
            modelList = modelDatas;
            foreach (var model in modelList)
            {
                model.InitLocalData();
            }
        }

        public bool ProcedureListExists()
        {
            return File.Exists(Configuration.instance.cachedProcedureListFullPath);
        }

        public void SaveProcedureList(bool prettyPrintJson = false)
        {
            // Stores the logged user's customer name with the list, which LoadProcedureList later
            // compares.
            string jsonString = JsonUtility.ToJson(new SerializableModelList(this.modelList, this.lastUpdate, LazyCreateSingleton<FrameS.UserManager>.instance.loggedUser.customerName), prettyPrintJson);
            System.IO.File.WriteAllText(Configuration.instance.cachedProcedureListFullPath, jsonString);
        }
        
        public LoadResult LoadProcedureList(out string message)
        {
            // Reads the cache file directly; ProcedureListExists is the check to make first.
            string jsonString = File.ReadAllText(Configuration.instance.cachedProcedureListFullPath);
            
            message = null;
            SerializableModelList res = JsonUtility.FromJson<SerializableModelList>(jsonString);
            // A cache written for another customer is rejected before any model is touched, and
            // modelList stays as it was.
            if (res.customer != LazyCreateSingleton<FrameS.UserManager>.instance.loggedUser.customerName)
            {
                return LoadResult.UNUSABLE;
            }

            if (!res.InitAndTryAdjustVersion())
            {
                return LoadResult.UNUSABLE;
            }

            modelList = res.modelList;
            lastUpdate = res.timestamp;

            // The stored timestamp is taken as Unix time and compared with the local clock, and
            // the log shows whole days.
            var serverDateTime = TimeUtility.UnixTimeStampToDateTime(lastUpdate);
            var timeDiff = System.DateTime.Now.Subtract(serverDateTime);
            Debug.Log(string.Format("Procedure status last Update {0}, time passed= {1} days",serverDateTime,Mathf.FloorToInt((float)timeDiff.TotalDays)));

            // The supervisors list is reloaded with the models; its result is not used, so a
            // failure there does not change the LoadResult.
            DeserializeSupervisors();

            // For example, 20.5 days gives WARNING with a message built from 20 days, and 14.3
            // days also warns, showing 14. Even with a warning, the models are already loaded.
            if (timeDiff.TotalDays > DAYS_LIMIT_EXPIRY_WARNING)
            {
                message = TextManager.Translate("PROCEDURE_LIST_IS_OLD", Mathf.FloorToInt((float)timeDiff.TotalDays));
                return LoadResult.WARNING;
            }

            return LoadResult.SUCCESS;
        }

        public static void SerializeSupervisors()
        {
            try
            {
                // A non-empty list is written to its own file; an empty one deletes the file, so
                // the next load leaves the in-memory list unchanged.
                if (ChecklistPlayer.supervisors.Count > 0)
                {
                    var supervisorsObj = new SerializableStringList {list = ChecklistPlayer.supervisors};
                    var supervisorsString = JsonUtility.ToJson(supervisorsObj);
                    System.IO.File.WriteAllText(Configuration.instance.cachedSupervisorsListFullPath, supervisorsString);
                }
                else
                {
                    //Delete the file if the list is empty
                    if (System.IO.File.Exists(Configuration.instance.cachedSupervisorsListFullPath))
                    {
                        System.IO.File.Delete(Configuration.instance.cachedSupervisorsListFullPath);
                    }
                }
            }
            catch (Exception e)
            {
                // File errors are logged and swallowed, so a failed save never reaches the caller.
                Debug.LogException(e);
            }
        }

        public static bool DeserializeSupervisors()
        {
            try
            {
                // Without a file, ChecklistPlayer.supervisors keeps its current value and the
                // method still returns true; false means only that reading or parsing threw.
                if (File.Exists(Configuration.instance.cachedSupervisorsListFullPath))
                {
                    var supervisorsString = File.ReadAllText(Configuration.instance.cachedSupervisorsListFullPath);
                    var res = JsonUtility.FromJson<SerializableStringList>(supervisorsString);
                    ChecklistPlayer.supervisors = res.list;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }

            return true;
        }
    }
}
