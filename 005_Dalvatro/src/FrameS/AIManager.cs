/*
 * Keeps a list of saved AI assistant records, one per model id, and the live helper objects
 * attached to those models. Each record stores a model id and bot id, and each slide's records are
 * saved to and loaded from their own JSON file. AiManager finds models through
 * ManagersHUB.instance.modelsMan.FindNaveById and looks for the helper among the model's children,
 * including inactive ones. Adding or removing a record does not by itself spawn a helper. Loading
 * a slide replaces the records and spawns helpers, and saving first copies each live helper's bot
 * id into its record.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zallevel.Unity.Audio;
using UnityEngine;
using Dorlenia;

namespace FrameS
{
    /// <summary>
    /// Serializable, so JsonUtility writes all its public fields when the containing
    /// AllAssistantData is saved.
    /// </summary>
    [System.Serializable]
    public class AssistantData
    {
        public long modelId;
        public Vector3 panelPos;
        public Vector3 panelRot;
        public float panelScale;
        public string botId;
        public float spatialRange;
        public int panelShape;
    }

    public class AiManager : MonoBehaviour
    {
        /// <summary>
        /// Saved records. Entries are keyed by modelId, and AddAiToModel skips duplicates.
        /// Deserialize replaces the whole object.
        /// </summary>
        public AllAssistantData allAssistantData = new AllAssistantData();
        
        public AbstractAiChatUI aiCanvasPrefab;
        public AbstractAiHelper aiHelperPrefab;

        /// <summary>
        /// Helpers spawned by this manager: added in SpawnAiHelperOnAvatar and removed in
        /// DestroyHelper.
        /// </summary>
        private List<AbstractAiHelper> helpers = new List<AbstractAiHelper>();

        public const string AI_MODEL_PREFIX = "dorlenia_ai_";
        
        public AiBridge aiBridge;

        /// <summary>
        /// Empty hook that subclasses can override. It runs after a helper is spawned or destroyed.
        /// </summary>
        protected virtual void UpdateUIAfterChanges()
        {
        }
        
        /// <summary>
        /// Does nothing if the model is missing. A new helper is created only when the model has no
        /// helper, or its existing one is flagged destroying. When pos is omitted, Vector3.zero is
        /// passed to Init3D.
        /// </summary>
        public void SpawnAiHelperOnAvatar(long newModelId, Vector3 pos=default)
        {
            DatiNave targetModel = ManagersHUB.instance.modelsMan.FindNaveById(newModelId);
            if (targetModel == null || targetModel.gameObject == null)
            {
                return;
            }
            var helper = targetModel.gameObject.GetComponentInChildren<AbstractAiHelper>(true);
            if (helper == null || helper.destroying)
            {
                var ui = Instantiate(aiCanvasPrefab);
                var aiHelper = Instantiate(aiHelperPrefab);
                aiHelper.Init3D(targetModel, ui, aiBridge, pos);
                helpers.Add(aiHelper);
                // The bridge reports whether the microphone is available, and the new UI is told
                // so.
                var microphoneEnabled = aiBridge.SubscribeAssistantToEvents(aiHelper);
                ui.SetMicrophoneEnable(microphoneEnabled);
                UpdateUIAfterChanges();
            }
            else
            {
                Debug.Log("AiHelper already present");
            }
        }

        /// <summary>
        /// Stores a record only. To get a visible helper, call SpawnAiHelperOnAvatar or go through
        /// a later load.
        /// </summary>
        public void AddAiToModel(long newModelId, string bot_Id)
        {
            Debug.Log("AddAiToModel for id " + newModelId);
            if (!allAssistantData.assistants.Any(x => x.modelId == newModelId))
            {
                allAssistantData.assistants.Add(new AssistantData {modelId = newModelId, botId = bot_Id});
            }
        }

        /// <summary>
        /// With no matching record it still destroys any helper found on that model, so a helper
        /// that was spawned without a record can be removed this way.
        /// </summary>
        public void RemoveAiFromModel(long newModelId)
        {
            var assistant = allAssistantData.assistants.FirstOrDefault(x => x.modelId == newModelId);
            if (assistant != null)
            {
                allAssistantData.assistants.Remove(assistant);
                DestroyHelper(assistant.modelId);
            }
            else
            {
                Debug.LogWarning("AssistantId invalid or not found");
                DestroyHelper(newModelId);
            }
        }

        public void DestroyAllAssistants()
        {
            // Helpers are destroyed while the list is walked, and the list is cleared only
            // afterwards, because changing it during the foreach would throw.
            foreach (var assistant in allAssistantData.assistants)
            {
                DestroyHelper(assistant.modelId);
            }

            allAssistantData.assistants.Clear();
        }

        /// <summary>
        /// Cleanup runs in order: drop from helpers, unsubscribe from the bridge, Close, then
        /// destroy the canvas (a separate instance) and the helper. Nothing happens if the model or
        /// its helper is missing.
        /// </summary>
        protected void DestroyHelper(long modelId)
        {
            var model = ManagersHUB.instance.modelsMan.FindNaveById(modelId);
            if (model != null && model.gameObject != null)
            {
                var helper = model.gameObject.GetComponentInChildren<AbstractAiHelper>(true);
                if (helper != null)
                {
                    helpers.Remove(helper);
                    aiBridge.UnsubscribeAssistantToEvents(helper);
                    helper.Close();
                    Destroy(helper.aiCanvas.gameObject);
                    Destroy(helper.gameObject);
                    Debug.Log("AiHelper removed from model " + model.gameObject.name);
                    UpdateUIAfterChanges();
                }
            }
        }

        public AbstractAiHelper GetAssistant(long avatarModelId)
        {
            var targetModel = ManagersHUB.instance.modelsMan.FindNaveById(avatarModelId);
            // Returns null when the model is not found.
            return targetModel?.gameObject.GetComponentInChildren<AbstractAiHelper>(true);
        }

        /// <summary>
        /// Only reaches helpers of models that have a saved record. A helper without a record is
        /// not locked.
        /// </summary>
        public virtual void LockAllAssistantButtons(bool lockButtons)
        {
            foreach (var assistant in allAssistantData.assistants)
            {
                var targetModel = ManagersHUB.instance.modelsMan.FindNaveById(assistant.modelId);
                if (targetModel != null && targetModel.gameObject != null)
                {
                    var helper = targetModel.gameObject.GetComponentInChildren<AbstractAiHelper>(true);
                    if (helper != null)
                    {
                        if (lockButtons)
                        {
                            helper.aiCanvas.LockSendButtons();
                        }
                        else
                        {
                            helper.aiCanvas.UnlockSendButtons();
                        }
                    }
                }
            }
        }

        public virtual void UnlockAll()
        {
            LockAllAssistantButtons(false);
        }

        /// <summary>
        /// Copies the helper's current BotId into the record. With reinit the helper is destroyed
        /// and spawned again over the following frames.
        /// </summary>
        public virtual void UpdateAssistantSettings(AssistantData assistant, AbstractAiHelper helper, bool reinit=false)
        {
            assistant.botId = helper.messaging.BotId;

            if (reinit)
            {
                StartCoroutine(ReInitializeHelper(assistant.modelId));
            }
        }

        private IEnumerator ReInitializeHelper(long id)
        {
            DestroyHelper(id);
            // Unity's Destroy is deferred to the end of the frame. Waiting one frame lets the old
            // helper go before the spawn searches the model for an existing one.
            yield return null;
            SpawnAiHelperOnAvatar(id);
            yield return null;
            ShowEditUI();
        }

        public virtual void ShowEditUI()
        {
        }
        
        /// <summary>
        /// The file name is the configured prefix plus the slide number plus ".txt", so slide 3
        /// reads prefix + "3.txt". Empty or missing content leaves the current records and helpers
        /// as they are.
        /// </summary>
        public void LoadSlideData(int slide)
        {
            var allJson = ConfigurationManager.instance.configuration.GetFileContent(
                GenericSettings<Configuration>.instance.aiAssistantFilePart + slide + ".txt");
            if (!string.IsNullOrEmpty(allJson))
            {
                Deserialize(allJson);
            }
        }

        public void SaveSlideData(int slide)
        {
            // Refreshes each record's bot id from its live helper before writing, without
            // reinitialising.
            foreach (var assistant in allAssistantData.assistants)
            {
                var targetModel = ManagersHUB.instance.modelsMan.FindNaveById(assistant.modelId);
                if (targetModel != null && targetModel.gameObject != null)
                {
                    var helper = targetModel.gameObject.GetComponentInChildren<AbstractAiHelper>(true);
                    if (helper != null)
                    {
                        UpdateAssistantSettings(assistant, helper);
                    }
                }
            }

            var dataJson = Serialize();
            ConfigurationManager.instance.configuration.SaveLocalStatus(
                GenericSettings<Configuration>.instance.aiAssistantFilePart + slide + ".txt",
                dataJson, true, true);
        }

        string Serialize()
        {
            return JsonUtility.ToJson(allAssistantData);
        }

        void Deserialize(string json)
        {
            // For each record whose model is present, SpawnAiHelperOnAvatar is called with that
            // model's positionIndex.
            allAssistantData = JsonUtility.FromJson<AllAssistantData>(json);
            foreach (var assistant in allAssistantData.assistants)
            {
                var targetModel = ManagersHUB.instance.modelsMan.FindNaveById(assistant.modelId);
                if (targetModel != null && targetModel.gameObject != null)
                {
                    SpawnAiHelperOnAvatar(targetModel.positionIndex);
                }
            }
        }
    }
}
