/*
 * Extends the model cell with controls for an AI assistant id and for editing the model image, and
 * shows them according to StatusHolder's menu mode. RefreshCellView runs the base refresh, then
 * SetAIComponents and SetImageButton choose which placeholders and buttons are visible.
 * OnClickButtonAI and OnClickShowAI open the shared edit AI popup, editable or read-only, and keep
 * it in popupAI. CheckAvatarID is attached to that popup's okAction and reads its input through
 * popupAI, so the popup must have been opened through OnClickButtonAI first. CheckAvatarID keeps,
 * clears or validates the id online, and saves changes through StatusHolder.SaveProcedureList and
 * ModelData.SaveAssistant.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Dorlenia.UI;
using Dorlenia;
using FrameS;

namespace Dalvatro
{
    /// <summary>Botón con uma pré-visualização de um modelo</summary>
    public class ModelButtonDesktop : ModelButtonScript
    {
        /// <summary>
        /// The icon area objects come in pairs. imagePlaceholder and imageModelGO are the static
        /// views; buttonPlaceholder and buttonModelGO are their clickable counterparts, and only
        /// one of each pair is active at a time.
        /// </summary>
        [Header("Icon Area")]
        [SerializeField] GameObject imagePlaceholder;
        [SerializeField] GameObject buttonPlaceholder;
        [SerializeField] GameObject imageModelGO;
        [SerializeField] GameObject buttonModelGO;

        [Header("AI Area")]
        [SerializeField] Image imageAvailableAI;
        [SerializeField] AbstractButton buttonAddAI;
        [SerializeField] AbstractButton buttonEditAI;
        [SerializeField] AbstractButton buttonShowAI;

        /// <summary>
        /// Keys for PopupManager.GetPopup. The edit AI popup is the one CheckAvatarID reads back
        /// through popupAI.
        /// </summary>
        const string GUID_EDIT_AI_POPUP = "EditAIPopup";
        const string EDIT_IMAGE_POPUP = "EditImagePopup";

        /// <summary>
        /// Assigned whenever the edit AI popup is opened from this cell. CheckAvatarID and the
        /// retry callbacks read the input value and set the title through it.
        /// </summary>
        PopupInstanceTMPro popupAI;

        /// <summary>Prepara o popup para aparecer</summary>
        void InitPopup(string modelName, string assistantID)
        {
            ((PopupInstanceTMPro)PopupManager.GetPopup(GUID_EDIT_AI_POPUP)).text.text = modelName;
            // Used only by the retry path after an invalid id. It restores the title and the
            // rejected id, then attaches CheckAvatarID to okAction again.
            PopupManager.GetPopup(GUID_EDIT_AI_POPUP).SetInputFieldValue(assistantID);
            PopupManager.GetPopup(GUID_EDIT_AI_POPUP).okAction += CheckAvatarID;
        }

        /// <summary>
        /// Editor mode shows Edit when the model already has a non-empty assistant id and Add
        /// otherwise. Maintenance and Training hide the buttons and show the availability icon only
        /// when such an id exists. Any other mode hides every AI element.
        /// </summary>
        void SetAIComponents()
        {
            // Depending on the mode
            switch (LazyCreateSingleton<StatusHolder>.instance.menuMode)
            {
                case MenuMode.Editor:
                    if (imageAvailableAI != null)
                    {
                        imageAvailableAI.gameObject.SetActive(false);
                    }
                    if (modelData.assistantSettings != null && !string.IsNullOrEmpty(modelData.assistantSettings.assistantId)) // has settings
                    {
                        ShowEditAIButton();
                    }
                    else
                    {
                        ShowAddAIButton();
                    }
                    break;
                case MenuMode.Maintenance:
                case MenuMode.Training:
                    if (imageAvailableAI != null)
                    {
                        imageAvailableAI.gameObject.SetActive(modelData.assistantSettings != null && !string.IsNullOrEmpty(modelData.assistantSettings.assistantId));
                    }
                    HideAIButtons();
                    break;
                default:
                    if (imageAvailableAI != null)
                    {
                        imageAvailableAI.gameObject.SetActive(false);
                    }
                    HideAIButtons();
                    break;
            }
        }

        /// <summary>
        /// Editor mode activates the clickable placeholder and model image and hides the static
        /// ones. Every other mode, including Maintenance and Training, does the reverse.
        /// </summary>
        void SetImageButton()
        {
            // Depending on the mode
            switch (LazyCreateSingleton<StatusHolder>.instance.menuMode)
            {
                case MenuMode.Editor:
                    if (imagePlaceholder != null)
                    {
                        imagePlaceholder.SetActive(false);
                    }
                    if (buttonPlaceholder != null)
                    {
                        buttonPlaceholder.SetActive(true);
                    }
                    if (imageModelGO != null)
                    {
                        imageModelGO.SetActive(false);
                    }
                    if (buttonModelGO != null)
                    {
                        buttonModelGO.SetActive(true);
                    }
                    break;
                case MenuMode.Maintenance:
                case MenuMode.Training:
                default:
                    if (imagePlaceholder != null)
                    {
                        imagePlaceholder.SetActive(true);
                    }
                    if (buttonPlaceholder != null)
                    {
                        buttonPlaceholder.SetActive(false);
                    }
                    if (imageModelGO != null)
                    {
                        imageModelGO.SetActive(true);
                    }
                    if (buttonModelGO != null)
                    {
                        buttonModelGO.SetActive(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// The base refresh comes first, so the label, availability and thumbnail are current
        /// before the mode-dependent toggles are applied.
        /// </summary>
        public override void RefreshCellView()
        {
            base.RefreshCellView();
            SetAIComponents();
            SetImageButton();
        }

        /// <summary>
        /// Users with assistantEditing get the popup with an editable id field and OK wired to
        /// CheckAvatarID. Other users get a choice popup whose yes action opens an external contact
        /// page in the browser.
        /// </summary>
        public void OnClickButtonAI()
        {
            if (LazyCreateSingleton<UserManager>.instance.loggedUser.assistantEditing)
            {
                popupAI = (PopupInstanceTMPro)PopupManager.GetPopup(GUID_EDIT_AI_POPUP);
                popupAI.Open("POPUP_EDIT_AI", PopupManager.PopupType.input, false, true);
                popupAI.text.text = modelData.displayName;
                // A model without settings shows empty id and name fields, so no values from a
                // previously shown model remain.
                if(modelData.assistantSettings == null)
                {
                    popupAI.inputField.text = "";
                }
                else
                {
                    popupAI.inputField.text = modelData.assistantSettings.assistantId;
                }
                popupAI.inputField.interactable = true;
                popupAI.okAction += CheckAvatarID;

                // The second text shows the stored assistant name next to its id. The component is
                // optional on the popup, so the null check skips it when absent.
                var phrasePopup = popupAI.GetComponent<SecondInputFieldPopup>();
                if (phrasePopup != null)
                {
                    phrasePopup.abstractButton.SetInteractable(true);
                    if (modelData.assistantSettings == null)
                    {
                        phrasePopup.secondText.text = "";
                    }
                    else
                    {
                        phrasePopup.secondText.text = modelData.assistantSettings.assistantName;
                    }
                }

                // The popup shows the sprite currently on this cell's thumbnail, which is null
                // when no thumbnail is loaded.
                var fieldsAndIcon = popupAI.GetComponent<DefaultCustomImage>();
                if (fieldsAndIcon != null)
                {
                    fieldsAndIcon.ShowImage(GetModelSprite());
                }
            }
            else
            {
                PopupManager.mainPopup.yesAction += () =>
                {
                    Application.OpenURL("https://company.example/contact-us/");
                };
                PopupManager.mainPopup.Open("POPUP_CONTACT_US_AI", PopupManager.PopupType.choice, false, true);
            }
        }

        /// <summary>
        /// Opens the same popup as OnClickButtonAI but read-only: the id field and the second
        /// button are disabled, and this method attaches nothing to okAction.
        /// </summary>
        public void OnClickShowAI()
        {
            popupAI = (PopupInstanceTMPro)PopupManager.GetPopup(GUID_EDIT_AI_POPUP);
            popupAI.Open("POPUP_EDIT_AI", PopupManager.PopupType.input, false, true);
            popupAI.text.text = modelData.displayName;
            if (modelData.assistantSettings == null)
            {
                popupAI.inputField.text = "";
            }
            else
            {
                popupAI.inputField.text = modelData.assistantSettings.assistantId;
            }
            popupAI.inputField.interactable = false;

            var phrasePopup = popupAI.GetComponent<SecondInputFieldPopup>();
            if (phrasePopup != null)
            {
                phrasePopup.abstractButton.SetInteractable(false);
                if (modelData.assistantSettings == null)
                {
                    phrasePopup.secondText.text = "";
                }
                else
                {
                    phrasePopup.secondText.text = modelData.assistantSettings.assistantName;
                }
            }
            var fieldsAndIcon = popupAI.GetComponent<DefaultCustomImage>();
            if (fieldsAndIcon != null)
            {
                fieldsAndIcon.ShowImage(GetModelSprite());
            }
        }

        /// <summary>
        /// Opens the image popup with OK and No hidden. The ImageSetter found among its children is
        /// bound to this model, and its completion callback passes the loaded texture to
        /// SetImageAfterDownload.
        /// </summary>
        public void OnClickEditImage()
        {
            var popup = PopupManager.GetPopup(EDIT_IMAGE_POPUP);
            popup.Open("EDIT_IMAGE", PopupManager.PopupType.multiple, false, true);
            popup.buttonOk.SetActive(false);
            popup.buttonNo.SetActive(false);
            var imageSetter = popup.GetComponentInChildren<ImageSetter>();
            if(imageSetter != null)
            {
                var imageSprite = GetModelSprite();
                imageSetter.Init(modelData, delegate { SetImageAfterDownload(imageSetter.loadedTexture); }, null);
            }
        }

        protected override void CheckAvatarID()
        {
            // Trimming means input made only of spaces counts as clearing the id.
            string newAssistantID = popupAI.getInputFieldValue();
            newAssistantID = newAssistantID.Trim();
            // same assistant, does nothing
            if ((modelData.assistantSettings == null && string.IsNullOrEmpty(newAssistantID))
                || (modelData.assistantSettings != null && newAssistantID == modelData.assistantSettings.assistantId))
            {
                // Unchanged input only resets the buttons. With no stored settings and empty
                // input, Add is shown. With stored id "abc" and input "abc", ShowEditAIButton is
                // called, which shows Edit or Show depending on the user.
                if (string.IsNullOrEmpty(newAssistantID))
                {
                    ShowAddAIButton();
                }
                else
                {
                    ShowEditAIButton();
                }
            }
            else
            {
                // Add is shown before the outcome is known; only a successful lookup switches to
                // Edit below.
                ShowAddAIButton();
                // it's gone, erase it
                if (string.IsNullOrEmpty(newAssistantID))
                {
                    // Empty input reaches this branch only when assistantSettings is not null,
                    // because null settings with empty input matched the unchanged case above. The
                    // settings object is kept, with its id and name cleared.
                    modelData.assistantSettings.assistantId = null;
                    modelData.assistantSettings.assistantName = null;
                    LazyCreateSingleton<StatusHolder>.instance.SaveProcedureList();
                    modelData.SaveAssistant();
                }
                else // we don't know this ID, let's see what it might be
                {
                    // A waiting popup covers the lookup. A known id creates settings if they are
                    // missing, stores the id and bot name, saves both, and shows Edit.
                    PopupManager.mainPopup.Open("GENERIC_WAIT", PopupManager.PopupType.waiting, false, false);
                    var validator = new AiBotInfoDownloader(newAssistantID);
                    validator.successEvent += delegate
                    {
                        var botInfo = validator.GetContent();
                        if (botInfo != null)
                        {
                            if (modelData.assistantSettings == null)
                            {
                                modelData.assistantSettings = new AiAssistantSettings();
                            }
                            modelData.assistantSettings.assistantId = newAssistantID;
                            modelData.assistantSettings.assistantName = botInfo.name;
                            LazyCreateSingleton<StatusHolder>.instance.SaveProcedureList();
                            modelData.SaveAssistant();
                            ShowEditAIButton();
                        }
                        else
                        {
                            // A null result or a failed request shows an alert whose OK reopens
                            // the edit popup with the model's displayName and the rejected id, set
                            // through InitPopup.
                            PopupManager.mainPopup.okAction += () =>
                            {
                                InitPopup(modelData.displayName, newAssistantID);

                                PopupManager.GetPopup(GUID_EDIT_AI_POPUP)
                                    .Open(modelData.displayName, PopupManager.PopupType.input, false, true);

                                popupAI.text.text = modelData.displayName;
                            };

                            PopupManager.mainPopup.Open("INVALID_BOT_ID"
                                , PopupManager.PopupType.alert, false, false);
                        }
                    };
                    validator.failureEvent += delegate (int errorCode, string message) {
                        PopupManager.mainPopup.okAction += () =>
                        {
                            InitPopup(modelData.displayName, newAssistantID);

                            PopupManager.GetPopup(GUID_EDIT_AI_POPUP)
                                .Open(modelData.displayName, PopupManager.PopupType.input, false, true);

                            popupAI.text.text = modelData.displayName;
                        };

                        PopupManager.mainPopup.Open("INVALID_BOT_ID"
                            , PopupManager.PopupType.alert, false, false);
                    };
                    validator.Run();
                }
            }
        }

        /// <summary>
        /// Users with assistantEditing see only the Edit button; all other users see only the Show
        /// button.
        /// </summary>
        void ShowEditAIButton()
        {
            if (LazyCreateSingleton<UserManager>.instance.loggedUser.assistantEditing)
            {
                if (buttonAddAI != null)
                {
                    buttonAddAI.gameObject.SetActive(false);
                }
                if (buttonEditAI != null)
                {
                    buttonEditAI.gameObject.SetActive(true);
                }
                if (buttonShowAI != null)
                {
                    buttonShowAI.gameObject.SetActive(false);
                }
            }
            else
            {
                if (buttonAddAI != null)
                {
                    buttonAddAI.gameObject.SetActive(false);
                }
                if (buttonEditAI != null)
                {
                    buttonEditAI.gameObject.SetActive(false);
                }
                if (buttonShowAI != null)
                {
                    buttonShowAI.gameObject.SetActive(true);
                }
            }
        }
        /// <summary>
        /// Shows Add alone, whatever the user's assistantEditing flag; OnClickButtonAI checks that
        /// flag when the button is clicked.
        /// </summary>
        void ShowAddAIButton()
        {
            if (buttonAddAI != null)
            {
                buttonAddAI.gameObject.SetActive(true);
            }
            if (buttonEditAI != null)
            {
                buttonEditAI.gameObject.SetActive(false);
            }
            if (buttonShowAI != null)
            {
                buttonShowAI.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Used in every non-Editor mode, so no AI button is visible there.
        /// </summary>
        void HideAIButtons()
        {
            if (buttonAddAI != null)
            {
                buttonAddAI.gameObject.SetActive(false);
            }
            if (buttonEditAI != null)
            {
                buttonEditAI.gameObject.SetActive(false);
            }
            if (buttonShowAI != null)
            {
                buttonShowAI.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Changes only whether Add and Edit respond to clicks; Show and all visibility are left as
        /// they are.
        /// </summary>
        void SetAIButtonsEnabled(bool enable)
        {
            if (buttonAddAI != null)
            {
                buttonAddAI.SetInteractable(enable);
            }
            if (buttonEditAI != null)
            {
                buttonEditAI.SetInteractable(enable);
            }
        }

        /// <summary>
        /// The texture is copied into a new Texture2D of the same size because this cell destroys
        /// its modelTexture in StopPreview; giving the cell a copy keeps imageSetter.loadedTexture
        /// from being destroyed here. A null texture is passed on as null, and the cell then shows
        /// the default preview.
        /// </summary>
        void SetImageAfterDownload(Texture2D texture)
        {
            Texture2D content = null;
            if (texture != null)
            {
                content = new Texture2D(texture.width, texture.height);
                content.SetPixels(texture.GetPixels());
                content.Apply();
            }
            SetTextureIconCallback(content);
        }
    }
}
