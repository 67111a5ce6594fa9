/*
 * Holds one model's file name, its procedures and an optional AI assistant settings object, and
 * answers status-filter questions by asking each procedure. The settings live as fileName plus
 * .json in the persistent bundle folder. ReadAssistantFromPersistent loads that file and
 * SaveAssistantInPersistent writes or deletes it. SaveAssistantOnRemote builds a login, file-read
 * and upload chain from it, and SaveAssistant runs the local save, then the upload behind a
 * progress popup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    [System.Serializable]
    public class ModelData
    {
        [DisableInInspector]
        public string fileName;

        [DisableInInspector]
        public string thumbFileName;

        [DisableInInspector]
        public FrameS.AiAssistantSettings assistantSettings;

        public List<ProcedureInfo> procedureInfos;

        /// <summary>
        /// Unity's serializer skips properties, so Init must run after deserializing to set this;
        /// it is simply fileName.
        /// </summary>
        public string displayName { get; private set; }


        public ModelData(string fileName, List<ProcedureInfo> procedureInfos)
        {
            this.fileName = fileName;
            this.procedureInfos = procedureInfos ?? new List<ProcedureInfo>();
            Init();
        }

        public void Init()
        {
            displayName = fileName;

            // A blank thumbnail name defaults to the display name plus .png, so 'Pump' gives
            // 'Pump.png'; a name already set is kept.
            if (String.IsNullOrWhiteSpace(thumbFileName))
            {
                thumbFileName = this.displayName + ".png";
            }
        }

        public void InitLocalData()
        {
            foreach (var procedure in procedureInfos)
            {
                procedure.InitLocalData();
            }
        }

        public bool HasProceduresWithStatus(ProcedureStatusFilter type)
        {
            // Both checks are false for an empty procedure list; the offline check needs a single
            // procedure that is both offline and matches the filter.
            return procedureInfos.Any(x => x.IsCompatibleWithStatus(type));
        }

        public bool IsAvailableOffline(ProcedureStatusFilter type) {
            return procedureInfos.Any(x => x.availableOffline && x.IsCompatibleWithStatus(type));
        }

        public bool HasSameBaseName(string otherName)
        {
            return displayName == otherName;
        }


        internal string assistantFileName
        {
            get
            {
                return fileName + ".json";
            }
        }
        internal string assistantSettingsFullPath
        {
            get
            {
                return Path.Combine(GenericSettings<Configuration>.instance.persistentBundlePath, assistantFileName);
            }
        }

        public void ReadAssistantFromPersistent()
        {
            // Cleared first, so a missing file or a read or parse failure leaves the settings
            // null; failures are logged as warnings, not thrown.
            this.assistantSettings = null;
            try
            {
                if (File.Exists(this.assistantSettingsFullPath))
                {
                    var priorData = File.ReadAllText(this.assistantSettingsFullPath);
                    this.assistantSettings = JsonUtility.FromJson<FrameS.AiAssistantSettings>(priorData);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("exception in ReadAssistantFromPersistent(" + this.fileName + ")\n" + e.Message);
            }
        }

        public void SaveAssistantInPersistent()
        {
            try
            {
                // The file mirrors the in-memory state: present settings are written as JSON after
                // creating the folder, and null settings delete the file.
                if (this.assistantSettings != null)
                {
                    var stringData = JsonUtility.ToJson(this.assistantSettings);
                    Directory.CreateDirectory(Path.GetDirectoryName(this.assistantSettingsFullPath));
                    File.WriteAllText(this.assistantSettingsFullPath, stringData);
                } else
                {
                    if (File.Exists(this.assistantSettingsFullPath))
                    {
                        File.Delete(this.assistantSettingsFullPath);
                    } 
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("exception in SaveAssistantInPersistent(" + this.fileName + ")\n" + e.Message);
            }
        }

        public BaseCoroutine SaveAssistantOnRemote()
        {
            try
            {
                if (this.assistantSettings != null)
                {
                    // The chain reads the persistent file, not the object, so the local save must
                    // happen before it runs. It is returned unstarted, and null comes back when
                    // settings are null or building fails.
                    var serial = new SerialCoroutine();
                    serial.AddChildCoroutine(new FrameS.LoginRequest(""));
                    var thumbProvider = new ReadBinaryFileThread(this.assistantSettingsFullPath);
                    serial.AddChildCoroutine(thumbProvider);
                    var thumbUploader = new FrameS.BinaryFileUploader(
                        GenericSettings<Configuration>.instance.ModelThumbUploadUrl,
                        this.assistantFileName,
                        thumbProvider,
                        "files");

                    thumbUploader.AddPostParameter("platform", "Windows");
                    serial.AddChildCoroutine(thumbUploader);

                    return serial;
                }
                else
                {
                    Debug.LogError("assistant null in SaveAssistantOnRemote");
                }
                
            }
            catch (Exception e)
            {
                Debug.LogWarning("exception in SaveAssistantOnRemote(" + this.fileName + ")\n" + e.Message);
            }

            return null;
        }

        public BaseCoroutine SaveAssistant()
        {
            // Saves locally first so the upload's file read finds current data, then attaches the
            // popup handlers before Run so they are in place before the chain can finish.
            this.SaveAssistantInPersistent();
            var saveRemote = this.SaveAssistantOnRemote();
            if (saveRemote == null)
            {
                return null;
            }

            PopupManager.mainPopup.Open("UPLOADING_FILE", PopupManager.PopupType.progress, false, false).setPercentageProvider(saveRemote);

            saveRemote.successEvent += () =>
            {
                PopupManager.mainPopup.Close(false);
            };

            saveRemote.failureEvent += (int errorCode, string errorMsg) =>
            {
                // On failure the error is logged and an alert popup is opened.
                Debug.LogError(errorMsg);
                PopupManager.mainPopup.Open("AI_ASSISTANT_ERROR_SAVING", PopupManager.PopupType.alert, false, false);
            };
            saveRemote.Run(false);

            return saveRemote;
        }
    }
}
