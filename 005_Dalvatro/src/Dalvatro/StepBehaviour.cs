/*
 * Renders one procedure step as a cell in an EnhancedScroller list and passes the cell's buttons
 * and fields on to EditorManager. Init stores the step and its container, sets the translated
 * labels, then calls RefreshCellView. RefreshCellView rebuilds the index, name, reachability icon,
 * move-button state, selection skin and next-step summary, and ends by choosing a preview. Steps
 * with an image command, or with none of the image, video or text commands, go through
 * LoadImagePreview, which reads a texture from the shared folder with a coroutine. Video and text
 * steps only show an icon. The cell owns the loaded texture and its sprite, and StopPreview
 * destroys them on reload or when the object is destroyed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Dorlenia;
using Dorlenia.UI;
using EnhancedUI.EnhancedScroller;
using FrameS;
using UnityEngine.Networking;

namespace Dalvatro
{
    //used with the Step Scroller in Editor Left Container
    public class StepBehaviour : EnhancedScrollerCellView
    {
        //Main blocks                
        [Header("Main blocks")]
        [SerializeField]
        private GameObject stepButtonArea;
        /// <summary>
        /// Height returned by GetPrefabHeight when the compact layout is requested.
        /// </summary>
        [SerializeField]
        private float compactHeight;
        //Step name
        [Space]
        [SerializeField]
        private TMP_Text stepName;
        [SerializeField]
        private GameObject errorImage;
        //Index field
        [Header("Index")]
        [SerializeField]
        private TMP_InputField indexField;
        /// <summary>
        /// Text the index field held after the last refresh or accepted edit; OnEndEditStepIndex
        /// compares against it to ignore end-edit events that changed nothing.
        /// </summary>
        private string startingValue;
        
        //Selected
        [Header("Selected")]
        [SerializeField]
        private SkinTag stepBackground;
        [SerializeField]
        [SkinName] private string normalColor;
        [SerializeField]
        [SkinName] private string selectedColor;
        
        //Buttons
        [Header("Buttons")]
        [SerializeField]
        private AbstractButton moveStepUp;
        [SerializeField]
        private AbstractButton moveStepDown;
        //Next step button
        [SerializeField] private TMP_Text nextStepsLabel;
        [SerializeField] private DorleniaButton nextStepButton;
        [SerializeField] private TMP_Text nextStepsText;

        //Add step button
        [SerializeField] private TMP_Text addStepText;

        //Preview
        [Header("Preview")]
        [SerializeField]
        private GameObject emptyImage;
        [SerializeField]
        private GameObject loadingImage;
        [SerializeField]
        private GameObject previewImageBackground;
        [SerializeField]
        private Image previewImage;
        [SerializeField]
        private GameObject textImage;
        [SerializeField]
        private GameObject videoImage;


        /// <summary>
        /// Texture read for the preview; StopPreview destroys it together with the sprite built on
        /// it.
        /// </summary>
        Texture2D stepTexture;
        /// <summary>
        /// Load in progress, or null when idle; ImageReady clears it, which lets LoadImagePreview
        /// tell a finished load from a running one.
        /// </summary>
        CoroutineProvider<Texture2D> imageLoader;
        /// <summary>
        /// Image path, relative to the shared folder, that is loaded or loading; a refresh with the
        /// same path does not restart the read.
        /// </summary>
        string curPreviewImage;

        public DorleniaStep step { get; private set; }
        public EditorLeftContainer editorLeftContainer { get; private set; }

        /// <summary>
        /// Must run before the cell is shown, because RefreshCellView dereferences step; the
        /// preview starts empty until LoadPreview decides otherwise.
        /// </summary>
        public virtual void Init(DorleniaStep step, EditorLeftContainer editorLeftContainer)
        {
            this.step = step;
            this.editorLeftContainer = editorLeftContainer;

            //add step by translation
            addStepText.text = TextManager.Translate("ADD_STEP_HERE");

            nextStepsLabel.text = TextManager.Translate("NEXT_STEPS");

            ShowEmptyPreview();

            RefreshCellView();
        }

        /// <summary>
        /// Stops any running load and frees the sprite and texture when the cell is destroyed.
        /// </summary>
        void OnDestroy()
        {
            StopPreview();
        }

        public override void RefreshCellView()
        {

            base.RefreshCellView();

            // A step with index 0 gets no button area, and returning here also skips its labels,
            // next-step text and preview.
            if (step.index == 0)
            {
                stepButtonArea.SetActive(false);
                return;
            }
            else
            {
                stepButtonArea.SetActive(true);
            }
            indexField.text = step.index.ToString();
            startingValue = indexField.text;
            stepName.text = step.name;
            // Renames the GameObject, so index 3 gives "STEP 3".
            name = String.Format("STEP {0}", step.index);

            errorImage.SetActive(!step.reachable);

            // Up is allowed from index 2 and down only below the last index; with 6 steps (indices
            // 0 to 5), step 1 can only move down and step 5 only up.
            moveStepUp.SetInteractable(step.index > 1);
            moveStepDown.SetInteractable(step.index < ProcedureManager.instance.anim.steps.Count - 1);

            bool selected = (ProcedureManager.instance.engine.curStep == step);

            stepBackground.skinName = selected ? selectedColor : normalColor;
            SkinManager.ApplySkin(stepBackground.gameObject);

            // BranchCommands replace the single next-step button with a comma-separated list of
            // destinations; for example, branches to step 4 and to the end give "4, END".
            var nextSteps = step.commands.OfType<BranchCommand>().ToList();
            if (nextSteps.Count() > 0)
            {
                //one or more BranchCommands in step
                nextStepButton.gameObject.SetActive(false);
                nextStepsText.gameObject.SetActive(true);

                var sb = new StringBuilder();
                for (int i = 0; i < nextSteps.Count(); i++)
                {
                    if (nextSteps[i].destinationStep == DorleniaStep.NO_NEXT_STEP)
                    {
                        sb.Append(StepBrowser.ENDSTEP_LABEL);
                    }
                    else
                    {
                        // Destination uids are resolved to the current index on each refresh, so
                        // the text follows any reordering.
                        sb.Append(step.animation.GetStepByUid(nextSteps[i].destinationStep).index);
                    }
                    if (i < nextSteps.Count() - 1)
                    {
                        sb.Append(", ");
                    }
                }
                nextStepsText.text = sb.ToString();
            }
            else
            {
                //zero BranchCommands in step
                nextStepButton.gameObject.SetActive(true);
                nextStepsText.gameObject.SetActive(false);

                // Without branches, the button shows the index of nextStepUid, or END when it is
                // NO_NEXT_STEP.
                nextStepButton.Label = step.nextStepUid != DorleniaStep.NO_NEXT_STEP ? step.animation.GetStepByUid(step.nextStepUid).index.ToString() : StepBrowser.ENDSTEP_LABEL;
            }

            LoadPreview();
        }

        /// <summary>
        /// Returns the serialized compact height, or else the current sizeDelta height of this
        /// cell's RectTransform.
        /// </summary>
        public float GetPrefabHeight(bool compact)
        {
            if (compact) return compactHeight;

            return GetComponent<RectTransform>().sizeDelta.y;
        }

        void LoadPreview()
        {


            // Matching on the exact type means subclasses of these commands are not found.
            var showImageCmd = step.commands.Find(x => x.GetType() == typeof(Show2DImageCommand));
            var showTextCmd = step.commands.Find(x => x.GetType() == typeof(Show2DMessageCommand));
            var showVideoCmd = step.commands.Find(x => x.GetType() == typeof(Show2DVideoCommand));

            // Image has priority over video, and video over text, so a step holding both an image
            // and a video shows the image.
            if (showImageCmd != null)
            {
                previewImage.gameObject.SetActive(true);
                videoImage.SetActive(false);
                textImage.SetActive(false);
                LoadImagePreview();
            }
            else if (showVideoCmd != null)
            {
                previewImage.gameObject.SetActive(false);
                videoImage.SetActive(true);
                textImage.SetActive(false);
                // Only the video icon is shown; no texture is loaded.
                ShowPreviewImage();
            }
            else if (showTextCmd != null)
            {
                previewImage.gameObject.SetActive(false);
                videoImage.SetActive(false);
                textImage.SetActive(true);
                ShowPreviewImage();
            }
            else
            {
                // With none of the three commands, LoadImagePreview finds no image and ends on the
                // empty placeholder.
                previewImage.gameObject.SetActive(true);
                videoImage.SetActive(false);
                textImage.SetActive(false);
                LoadImagePreview();
            }

        }


        public void OnClick()
        {
            EditorManager.instance.SelectStep(step, true);
        }

        public void OnChangeName(string newName)
        {
            EditorManager.instance.RenameStep(step, newName);
        }

        public void OnClickDelete()
        {
            // Index -1 is shown as END in the confirmation message; any other index is passed as
            // its number.
            var stepIdentifier = step.index == -1 ? StepBrowser.ENDSTEP_LABEL : step.index.ToString();
            var message = TextManager.Translate("DELETE_STEP", step.name, stepIdentifier);
            PopupInstance popup = PopupManager.mainPopup;

            // The step is deleted only if the popup's yes action runs.
            void ConfirmButtonPressed()
            {
                EditorManager.instance.DeleteStep(step);
            }

            popup.yesAction += ConfirmButtonPressed;
            popup.Open(message, PopupManager.PopupType.choice, false, true);
        }

        public void AddStepAfterThis()
        {
            EditorManager.instance.AddStep(step);
        }

        public void MoveStepUp()
        {
            EditorManager.instance.MoveStepUp(step);
        }

        public void MoveStepDown()
        {
            EditorManager.instance.MoveStepDown(step);
        }

        /// <summary>
        /// Clamps the typed index to 1..Count-1 before moving. With 6 steps, "0" or "-2" become 1,
        /// "9" becomes 5 and empty text becomes 1. Text that cannot be parsed restores the current
        /// index and moves nothing.
        /// </summary>
        public void OnEndEditStepIndex(string indexString)
        {
            if (indexString == startingValue)
            {
                //end edit triggered but the value has been not changed
                return;
            }

            //sanitize input
            int newIndex;
            if (string.IsNullOrEmpty(indexString))
            {
                newIndex = 1;
            }
            else if (int.TryParse(indexString, NumberStyles.Integer,
                CultureInfo.InvariantCulture, out newIndex))
            {
                if (newIndex <= 0)
                {
                    newIndex = 1;
                }
                else if (newIndex > ProcedureManager.instance.anim.steps.Count - 1)
                {
                    //second starting substep... -1.
                    newIndex = ProcedureManager.instance.anim.steps.Count - 1;
                }
            }
            else
            {
                //go back to the old value, TryParse failed
                indexField.text = step.index.ToString() ?? "";
                startingValue = indexField.text;
                Debug.LogError("ArgumentException. Step index is not valid: " + indexString);
                return;
            }

            //set new formatted value
            indexField.text = newIndex.ToString() ?? "";
            startingValue = indexField.text;
            EditorManager.instance.MoveStepToIndex(step, newIndex);
        }

        public void OnSelectNextStep()
        {
            EditorManager.instance.editorManagerUi.stepInspector.OpenStepBrowser(step);
        }

        /// <summary>
        /// The three preview states exclude each other: empty placeholder, loading icon, or the
        /// preview background carrying the image, video or text icon.
        /// </summary>
        void ShowEmptyPreview()
        {
            previewImageBackground.SetActive(false);
            emptyImage.SetActive(true);
            loadingImage.SetActive(false);
        }
        void ShowLoadingPreview()
        {
            previewImageBackground.SetActive(false);
            emptyImage.SetActive(false);
            loadingImage.SetActive(true);
        }
        void ShowPreviewImage()
        {
            previewImageBackground.SetActive(true);
            emptyImage.SetActive(false);
            loadingImage.SetActive(false);
        }

        /// <summary>
        /// Clears curPreviewImage so the next LoadImagePreview reloads, then destroys the sprite
        /// and its texture.
        /// </summary>
        void StopPreview()
        {
            imageLoader?.Stop();
            imageLoader = null;
            curPreviewImage = null;

            // The sprite is detached from the Image before it is destroyed, so the Image does not
            // keep referencing it.
            var oldSprite = previewImage.sprite;

            previewImage.sprite = null;

            Destroy(oldSprite);
            Destroy(stepTexture);
            stepTexture = null;
        }

        /// <summary>
        /// Reloads only when the image path has changed. For the same path, a blank path shows the
        /// empty placeholder, a finished load shows the preview, and a running load keeps its
        /// loading icon.
        /// </summary>
        void LoadImagePreview()
        {
            var image = Find2DImageInStep(step);

            if (curPreviewImage == image)
            {
                if (String.IsNullOrWhiteSpace(image))
                    ShowEmptyPreview();
                else if (imageLoader == null)
                    ShowPreviewImage();
                return;
            }

            ShowEmptyPreview();

            StopPreview();

            if (String.IsNullOrWhiteSpace(image))
            {
                return;
            }

            // Paths are relative to the configured shared folder. A missing file goes to the
            // failure handler with code -1 and leaves curPreviewImage null, so the next refresh
            // checks again.
            string path = Path.Combine(Configuration.instance.sharedPath, image);
            if (File.Exists(path))
            {
                curPreviewImage = image;

                imageLoader = new ReadTextureCoroutine(path, ConfigurationManager.useEncryption);

                imageLoader.successEvent += ImageReady;
                imageLoader.failureEvent += ImageFailureEvent;

                ShowLoadingPreview();
                imageLoader.Run();
            }
            else
            {
                ImageFailureEvent(-1, "file " + image + " not found");
            }
        }

        /// <summary>
        /// imageLoader is not cleared here, so a later refresh with the same image keeps the empty
        /// placeholder and does not retry.
        /// </summary>
        void ImageFailureEvent(int errorCode, string errorMsg)
        {
            ShowEmptyPreview();
            Debug.LogError(errorMsg);
        }

        /// <summary>
        /// Builds a sprite over the whole texture with a centred pivot and 100 pixels per unit;
        /// clearing imageLoader marks the load as finished for LoadImagePreview.
        /// </summary>
        void ImageReady()
        {
            stepTexture = imageLoader.GetContent();
            var newSprite = Sprite.Create(stepTexture, new Rect(0f, 0f, stepTexture.width, stepTexture.height), new Vector2(0.5f, 0.5f), 100f);

            previewImage.sprite = newSprite;

            imageLoader = null;

            ShowPreviewImage();
        }

        /// <summary>
        /// Returns the image of the first Show2DImageCommand, or null when the step has none.
        /// </summary>
        static string Find2DImageInStep(DorleniaStep step)
        {
            return ((Show2DImageCommand)step.commands.FirstOrDefault(c => c.GetType() == typeof(Show2DImageCommand)))?.image;
        }
    }
}
