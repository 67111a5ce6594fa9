/*
 * Runs the dialog flow for creating a new model. OnClick prepares and opens the name input popup,
 * and that popup's OK runs CheckName. CheckName sanitizes the typed name and rejects an empty or
 * already used name with an alert; the alert's OK reopens the popup. An accepted name goes to
 * YesCreate, which builds an empty ModelData, lets an ImageSetter on the popup finish first when
 * one is present, and then calls CheckAssistantField. An optional assistant id is checked online
 * by CheckAssistantID before SaveData stores the model in the shared StatusHolder, selects it and
 * notifies ModelButtonScript.onModelSelected.
 */
using UnityEngine.Events;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    public class CreateModelButton : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Key for PopupManager.GetPopup. Every method here fetches the same popup instance through
        /// it, and that instance carries the name field, the optional second field and the optional
        /// ImageSetter.
        /// </summary>
        private const string GUID_MODELS_POPUP = "ModelsInputFieldPopup";

        /// <summary>
        /// Optional next step, triggered through AutoClick only after the new model has been saved
        /// and onModelSelected has run. When it is null, creation ends at selection.
        /// </summary>
        [UnityEngine.SerializeField]
        private AbstractAutoClick nextCreationStep;

        public virtual void OnClick()
        {
            // InitPopup runs before Open, so CheckName is attached to okAction and the fields are
            // prepared before the user sees the popup.
            InitPopup();

            PopupManager.GetPopup(GUID_MODELS_POPUP).Open("POPUP_MODEL_NAME"
                , PopupManager.PopupType.input, false, true);
        }

        /// <summary>Verifica se os campos foram inseridos corretamente</summary>
        protected virtual void CheckName()
        {
            // The second field component is captured here so the retry callbacks below can read
            // its current text when they run and carry it into the reopened popup. If the popup
            // has no such component, this is null, and InitPopup then receives a null id.
            var secondField = PopupManager.GetPopup(GUID_MODELS_POPUP)
                .GetComponent<SecondInputFieldPopup>();

            string newName = PopupManager.GetPopup(GUID_MODELS_POPUP).getInputFieldValue();
            // The name field is emptied right after it is read, so a reopened popup starts blank
            // unless InitPopup is given a name to restore.
            PopupManager.GetPopup(GUID_MODELS_POPUP).SetInputFieldValue(string.Empty);

            // Se o utilizador não introduziu nada, é-lhe mostrada uma alerta de nome vazio e a
            // pergunta que faz sentido ao processo em questão
            if (string.IsNullOrEmpty(newName))
            {
                // After the alert's OK, the popup reopens with no name but keeps the second
                // field's text, so only the name has to be retyped.
                PopupManager.mainPopup.okAction += () =>
                {
                    InitPopup(null, secondField?.secondInputField.text);

                    PopupManager.GetPopup(GUID_MODELS_POPUP)
                        .Open("POPUP_MODEL_NAME", PopupManager.PopupType.input, false, true);
                };
                PopupManager.mainPopup.Open("ERROR_MODEL_NAME_EMPTY", PopupManager.PopupType.alert, false, false);
       
                return;
            }

            // STRING SEGURA
            string safeStr = IOUtility.StringToAlphaNum(newName, '-');
            // Spaces become dashes, then leading and trailing dashes are dropped. For example, an
            // intermediate " my model " becomes "-my-model-" and then "my-model".
            safeStr = safeStr.Replace(' ', '-').Trim('-');

            // If everything was trimmed away, as with an intermediate "--", the name falls back to
            // a single dash, so a saved name is never empty.
            if(safeStr.Length < 1)
            {
                safeStr = "-";
            }
            newName = safeStr;

            // Duplicates are checked on the sanitized name against each stored model's fileName,
            // so two inputs that sanitize to the same text collide.
            if (LazyCreateSingleton<StatusHolder>.instance.modelList.Exists(x =>
                x.fileName == newName))
            {
                PopupManager.mainPopup.okAction += () =>
                {
                    // Here the sanitized name is put back into the field, so the user sees the
                    // exact form that clashed.
                    InitPopup(newName, secondField?.secondInputField.text);

                    PopupManager.GetPopup(GUID_MODELS_POPUP)
                        .Open("POPUP_MODEL_NAME", PopupManager.PopupType.input, false, true);
                };

                PopupManager.mainPopup.Open("ERROR_MODEL_NAME_ALREADY_USED"
                    , PopupManager.PopupType.alert, false, false);

                return;
            }

            YesCreate(newName);
        }

        protected virtual void YesCreate(string newName)
        {
            // The new model starts with an empty procedure list and no assistant settings.
            var modelData = new ModelData(newName, new System.Collections.Generic.List<ProcedureInfo>());

            // Se houver uma imagem selecionada, guarda-a
            var imageSetter = PopupManager.GetPopup(GUID_MODELS_POPUP).GetComponent<ImageSetter>();
            // Without an ImageSetter the flow continues at once. With one, CheckAssistantField
            // runs only from SetRemoteImage's completion callback, so nothing is saved until that
            // callback fires.
            if(imageSetter == null)
            {
                CheckAssistantField(modelData);
                return;
            }

            imageSetter.SetRemoteImage(modelData, () =>
            {
                CheckAssistantField(modelData);
            });
        }

        private void CheckAssistantField(ModelData modelData)
        {
            //secondInputField
            var secondField = PopupManager.GetPopup(GUID_MODELS_POPUP).GetComponent<SecondInputFieldPopup>();
            // A popup without the second field component always saves the model without an
            // assistant.
            if (secondField != null)
            {
                string assistantID = secondField.GetSecondInputFieldValue();
                // Trimming means a field that holds only spaces counts as empty, and the model is
                // saved without assistant settings.
                assistantID = assistantID.Trim();
                if (string.IsNullOrEmpty(assistantID))
                {
                    SaveData(modelData);
                }
                else
                {
                    CheckAssistantID(modelData, assistantID);
                }
            }
            else
            {
                SaveData(modelData);
            }
        }

        /// <summary>
        /// Empty virtual hook; no code in this class calls it.
        /// </summary>
        protected virtual void NoCreate()
        {
        }

        //PREPARA O POP UP PARA APARECER
        private void InitPopup(string modelname = null, string assistantID = null)
        {
            // A null name leaves the name field as it is. On the first open that field was already
            // emptied by an earlier CheckName, or was never filled.
            if (modelname != null)
            {
                PopupManager.GetPopup(GUID_MODELS_POPUP).SetInputFieldValue(modelname);
            }

            var secondField = PopupManager.GetPopup(GUID_MODELS_POPUP).GetComponent<SecondInputFieldPopup>();

            // CheckName is removed before it is added, so repeated calls do not stack handlers.
            PopupManager.GetPopup(GUID_MODELS_POPUP).okAction -= CheckName;
            PopupManager.GetPopup(GUID_MODELS_POPUP).okAction += CheckName;

            if (secondField != null)
            {
                // A null id clears the second field, so a fresh OnClick never shows an id left
                // over from an earlier attempt.
                if(assistantID != null)
                {
                    secondField.SetSecondInputFieldValue(assistantID);
                }
                else
                {
                    secondField.SetSecondInputFieldValue("");
                }
                // The second field and its button accept input only when the logged user's
                // assistantEditing flag is set.
                secondField.secondInputField.interactable = LazyCreateSingleton<FrameS.UserManager>.instance.loggedUser.assistantEditing;
                if (secondField.abstractButton != null)
                {
                    secondField.abstractButton.SetInteractable(LazyCreateSingleton<FrameS.UserManager>.instance.loggedUser.assistantEditing);
                }
            }

            var imageSetter = PopupManager.GetPopup(GUID_MODELS_POPUP).GetComponent<ImageSetter>();

            if(imageSetter != null)
            {
                // On every preparation, the image picker is initialised with no model and no
                // callbacks.
                imageSetter.Init(null, null, null);
            }
        }

        private void CheckAssistantID(ModelData modelData, string assistantID)
        {
            // A waiting popup is shown while AiBotInfoDownloader looks up the id. Run is called
            // last, after both handlers are attached.
            PopupManager.mainPopup.Open("GENERIC_WAIT", PopupManager.PopupType.waiting, false, false);
            var validator = new FrameS.AiBotInfoDownloader(assistantID);
            validator.successEvent += delegate {
                var botInfo = validator.GetContent();
                // A successful request that returns null content counts as an unknown id and takes
                // the same alert-and-retry path as a failed request.
                if(botInfo != null)
                {
                    var assistantSettings = new FrameS.AiAssistantSettings();
                    assistantSettings.assistantId = assistantID;
                    assistantSettings.assistantName = botInfo.name;

                    modelData.assistantSettings = assistantSettings;
                    SaveData(modelData);
                }
                else
                {
                    PopupManager.mainPopup.okAction += () =>
                    {
                        // The retry reopens the name popup filled with the model's displayName and
                        // the rejected id, so the user can correct just the id.
                        InitPopup(modelData.displayName, assistantID);

                        PopupManager.GetPopup(GUID_MODELS_POPUP)
                            .Open("POPUP_MODEL_NAME", PopupManager.PopupType.input, false, true);
                    };

                    PopupManager.mainPopup.Open("INVALID_BOT_ID"
                        , PopupManager.PopupType.alert, false, false);
                }
            };
            validator.failureEvent += delegate(int errorCode, string message) {
                PopupManager.mainPopup.okAction += () =>
                {
                    InitPopup(modelData.displayName, assistantID);

                    PopupManager.GetPopup(GUID_MODELS_POPUP)
                        .Open("POPUP_MODEL_NAME", PopupManager.PopupType.input, false, true);
                };

                PopupManager.mainPopup.Open("INVALID_BOT_ID"
                    , PopupManager.PopupType.alert, false, false);
            };
            validator.Run();
        }

        private void SaveData(ModelData modelData)
        {
            // The model is added to the shared list, selected and persisted before any
            // notification, so onModelSelected listeners find it as selectedModel.
            LazyCreateSingleton<StatusHolder>.instance.modelList.Add(modelData);
            LazyCreateSingleton<StatusHolder>.instance.selectedModel = modelData;
            LazyCreateSingleton<StatusHolder>.instance.SaveProcedureList();
            if (modelData.assistantSettings != null && !string.IsNullOrEmpty(modelData.assistantSettings.assistantId))
            {
                // With an assistant id, the selection listeners and nextCreationStep run only
                // after the downloader returned by SaveAssistant reports success. A null
                // downloader means neither of them runs.
                var downloader = modelData.SaveAssistant();
                if(downloader != null)
                {
                    downloader.successEvent += () =>
                    {
                        if (ModelButtonScript.onModelSelected != null)
                        {
                            ModelButtonScript.onModelSelected.Invoke();
                            if (nextCreationStep != null)
                            {
                                nextCreationStep.AutoClick();
                            }
                        }
                        else
                        {
                            UnityEngine.Debug.LogError($"ModelButtonScript clicked without an onModelSelected delegate set");
                        }
                    };
                }
            }
            else
            {
                // Without an assistant, notification happens immediately. In both branches
                // nextCreationStep is skipped whenever no onModelSelected delegate is set.
                if (ModelButtonScript.onModelSelected != null)
                {
                    ModelButtonScript.onModelSelected.Invoke();
                    if (nextCreationStep != null)
                    {
                        nextCreationStep.AutoClick();
                    }
                }
                else
                {
                    UnityEngine.Debug.LogError($"ModelButtonScript clicked without an onModelSelected delegate set");
                }
            }
        }
    }
}
