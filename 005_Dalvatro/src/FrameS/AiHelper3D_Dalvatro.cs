/*
 * Attaches an AI helper to a 3D model. Init3D sets up the optional chat panel and parents the
 * helper under the model. If an assistant entry matching the model has a bot id, a download
 * validates that bot before the base Init runs. A waiting popup covers the download: on success
 * the bot name and spatial audio range are applied, and on a null result or a failure an alert is
 * shown and the helper is initialised with an empty bot id, then deactivated. Close releases the
 * panel before the base close and then detaches the helper.
 */
using System.Linq;
using UnityEngine;
using Dorlenia;
using Dorlenia.ExtendGameObjects;
using Dorlenia.UI;

namespace FrameS{
    public class AiHelper3D_Dalvatro : AbstractAiHelper
    {
        public AiPanel3D panel3d { get; private set; }
        public long       modelId { get; private set; }
        public float     audioSpatialRange { get; private set; }


        public override void Init3D(DatiNave objData, AbstractAiChatUI aiCanvas, AiBridge aiBridge,Vector3 pos)
        {
            // The panel component is optional; every later use of panel3d is guarded by a null
            // check.
            panel3d = aiCanvas.GetComponent<AiPanel3D>();
            if (panel3d != null) {
                panel3d.Init(objData, pos);
            }

            name = "AI Helper";
            gameObject.RecursiveSetLayer("ProcedureModel");
            transform.SetParent(objData.gameObject.transform, false);
            // modelId comes from the position index, while the assistant lookup below matches on
            // labelsRoot.objId.
            modelId = objData.positionIndex;

            // Built from the logged customer name followed by the configured scene name, passed
            // through StringToAlphaNum.
            string sceneId = IOUtility.StringToAlphaNum(LazyCreateSingleton<UserManager>.instance.loggedUser.customerName + LazyCreateSingleton<ConfigurationManager>.instance.configuration.sceneName, "", true);
            // Captured by the lambdas below; it is set only when bot info arrives, so the failure
            // paths pass an empty bot id to Init.
            string botId = "";

            AssistantData assistant = ManagersHUB.instance.aiManager.allAssistantData.assistants.FirstOrDefault(x => x.modelId == objData.labelsRoot.objId);
            // With no matching assistant or an empty bot id, nothing further happens: no popup
            // opens and Init is not called.
            if (assistant != null && !string.IsNullOrEmpty(assistant.botId)) {
                PopupManager.mainPopup.Open("GENERIC_WAIT", PopupManager.PopupType.waiting, false, false);
                AiBotInfoDownloader validator = new AiBotInfoDownloader(assistant.botId);
                validator.successEvent += () => {
                    BotInfo botInfo = validator.GetContent();
                    if (botInfo != null) {
                        botId = assistant.botId;
                        audioSpatialRange = assistant.spatialRange;
                        SetSpatialAudio(audioSpatialRange);
                        if (panel3d != null) {
                            panel3d.SetBotName(botInfo.name);
                        }
                        PopupManager.mainPopup.Close();
                        Init(sceneId, botId, objData.gameObject, aiCanvas, aiBridge);
                    }
                    else {
                        PopupManager.mainPopup.Open("INVALID_BOT_ID", PopupManager.PopupType.alert, false, false);
                        Init(sceneId, botId, objData.gameObject, aiCanvas, aiBridge);
                        // The helper is initialised first and only then deactivated.
                        gameObject.SetActive(false);
                    }
                };
                validator.failureEvent += (errorCode, errorMsg) => {
                    PopupManager.mainPopup.Open("INVALID_BOT_ID", PopupManager.PopupType.alert, false, false);
                    Init(sceneId, botId, objData.gameObject, aiCanvas, aiBridge);
                    gameObject.SetActive(false);
                };
                validator.Run();
            }
        }

        public override void Close()
        {
            if (panel3d != null) {
                panel3d.Close();
            }
            base.Close();
            // Detaching after the base close undoes the SetParent done in Init3D.
            transform.parent = null;
        }

        public override void ShareQuestion(string text, bool dictated, bool fromProcedure = false, bool showQuestion = true) {
            // Registers this helper as the bridge's current helper before the base method runs.
            ManagersHUB.instance.aiManager.aiBridge.currentHelper = this;
            base.ShareQuestion(text, dictated, fromProcedure, showQuestion);
        }

        /// <summary>
        /// A range of 0 gives plain 2D playback; any other value, for example 5, sets a full 3D
        /// blend with maxDistance 5.
        /// </summary>
        void SetSpatialAudio(float range) {
            if (range == 0) {//Spatial is ignored and the sound is played totally 2D
                audioSource.spatialize = false;
                audioSource.spatialBlend = 0;
            }
            else {
                audioSource.spatialize = true;
                audioSource.spatialBlend = 1;
                audioSource.maxDistance = range;
            }            
        }
    }
}
