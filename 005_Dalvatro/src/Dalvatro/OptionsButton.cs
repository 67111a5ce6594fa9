/*
 * List entry in the step inspector for one command on a step, with edit, delete and default-branch
 * actions. Init stores the command and its OptionsType, then RefreshView writes the caption from
 * the command and decides which parts show. Image, video and button entries get an icon and a
 * delete button; a branch entry gets the default-branch toggle instead; any other type shows none
 * of these. OnEdit and OnDelete pick a step inspector handler by OptionsType, and OnDefaultOn
 * passes the command on to select it as the default branch.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvatro
{
    public class OptionsButton : MonoBehaviour
    {
        [Header("Images")]
        [SerializeField]
        private Sprite imageSprite;
        [SerializeField]
        private Sprite videoSprite;
        [SerializeField]
        private Sprite buttonSprite;

        [Header("UI")]
        [SerializeField]
        private GameObject mainImageGO;
        [SerializeField]
        private Image mainImage;
        [SerializeField]
        private GameObject defaultButtonGO;
        [SerializeField]
        private GameObject buttonImageOnGO;
        [SerializeField]
        private GameObject buttonOffGO;
        [SerializeField]
        private TMP_Text mainText;
        [SerializeField]
        private GameObject editButtonGO;
        [SerializeField]
        private GameObject deleteButtonGO;

        /// <summary>
        /// Left at NONE by ResetAll, which hides the icon, the default toggle and the delete
        /// button.
        /// </summary>
        private OptionsType optionsType;
        /// <summary>
        /// Readable by others but set only through Init and ResetAll. It is null after ResetAll,
        /// and the caption then shows NO DATA.
        /// </summary>
        public BaseCommand baseCommand { get; private set; }

        public void Init(BaseCommand baseCommand, OptionsType optionsType)
        {
            this.baseCommand = baseCommand;
            this.optionsType = optionsType;
            RefreshView();
        }

        public void ResetAll()
        {
            optionsType = OptionsType.NONE;
            baseCommand = null;
            RefreshView();
        }

        public void SetDefault(bool isDefault)
        {
            buttonImageOnGO.SetActive(isDefault);
            buttonOffGO.SetActive(!isDefault);
        }

        private void RefreshView()
        {
            if (baseCommand == null)
                mainText.text = "NO DATA";
            else
                mainText.text = baseCommand.GetDescriptiveCommandParams();

            // These defaults (icon shown, toggle hidden, delete shown) apply to IMAGE, VIDEO and
            // BUTTON. Only the BRANCH and default cases override them.
            bool showMain = true;
            bool showDefault = false;
            bool editActive = true;

            switch (optionsType)
            {
                case OptionsType.IMAGE:
                    mainImage.sprite = imageSprite;
                    break;
                case OptionsType.VIDEO:
                    mainImage.sprite = videoSprite;
                    break;
                case OptionsType.BUTTON:
                    mainImage.sprite = buttonSprite;
                    break;
                case OptionsType.BRANCH:
                    showMain = false;
                    showDefault = true;
                    editActive = false;
                    // Sets the on/off icons from the branch's main-branch flag, so the toggle is
                    // correct as soon as it is shown.
                    UpdateDefault();
                    break;
                default:
                    showMain = false;
                    showDefault = false;
                    editActive = false;
                    break;
            }

            mainImageGO.SetActive(showMain);
            defaultButtonGO.SetActive(showDefault);
            // editActive drives only the delete button's visibility.
            deleteButtonGO.SetActive(editActive);
        }

        public void OnEdit()
        {
            // Any type other than the four listed does nothing.
            switch (optionsType)
            {
                case OptionsType.IMAGE:
                case OptionsType.VIDEO:
                    Dorlenia.SingleAccessPoint<EditorManager>.instance.editorManagerUi.stepInspector.OnSetMultimedia();
                    break;
                case OptionsType.BUTTON:
                    // The as cast gives null when the command is not a Button2DCommand, and that
                    // null is passed on to OpenButtonEditor.
                    Dorlenia.SingleAccessPoint<EditorManager>.instance.editorManagerUi.stepInspector.OpenButtonEditor(baseCommand as Button2DCommand);
                    break;
                case OptionsType.BRANCH:
                    Dorlenia.SingleAccessPoint<EditorManager>.instance.editorManagerUi.stepInspector.OnEditBranch(baseCommand);
                    break;
            }
        }

        public void OnDelete()
        {
            // Only IMAGE, VIDEO and BUTTON delete anything; a BRANCH entry does nothing here. This
            // matches RefreshView hiding the delete button for branches.
            switch (optionsType)
            {
                case OptionsType.IMAGE:
                case OptionsType.VIDEO:
                    Dorlenia.SingleAccessPoint<EditorManager>.instance.editorManagerUi.stepInspector.OnMultimediaDelete();
                    break;
                case OptionsType.BUTTON:
                    Dorlenia.SingleAccessPoint<EditorManager>.instance.editorManagerUi.stepInspector.DeleteButton(baseCommand);
                    break;
            }
        }

        public void OnDefaultOn()
        {
            // This method does not change the on/off icons itself; they change when SetDefault or
            // RefreshView runs again.
            Dorlenia.SingleAccessPoint<EditorManager>.instance.editorManagerUi.stepInspector.SelectDefaultBranch(baseCommand);
        }

        private void UpdateDefault()
        {
            // Non-branch commands, null included, show as not default.
            if(baseCommand is BranchCommand branch)
                SetDefault(branch.IsMainBranch());
            else
                SetDefault(false);
        }
    }
}
