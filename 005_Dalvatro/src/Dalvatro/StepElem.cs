/*
 * Draws one row of the step picker and reports clicks to its StepBrowser. RefreshCellView resolves
 * the row's uid to the step's current index, or END, and disables the button for the step the
 * picker was opened from. It applies the selected skin when the row's uid matches the browser's
 * current choice.
 */
using EnhancedUI.EnhancedScroller;
using Dorlenia;
using Dorlenia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dalvatro
{
    public class StepElem : EnhancedScrollerCellView
    {
        public StepBrowser stepBrowser;

        [Space]
        [SerializeField]
        AbstractButton mainButton;
        [SerializeField]
        private TMP_Text stepIndex;
        [SerializeField]
        private TMP_Text stepName;
        [Header("Selected")]
        [SerializeField]
        private SkinTag skinTag;
        [SerializeField]
        [SkinName] private string skinIdle;
        [SerializeField]
        [SkinName] private string skinSelected;


        private StepElemDAO step;

        public void Init(StepElemDAO step, StepBrowser stepBrowser)
        {
            this.step = step;
            this.stepBrowser = stepBrowser;
            RefreshCellView();
        }

        public override void RefreshCellView()
        {
            base.RefreshCellView();

            stepIndex.text = step.stepUID == DorleniaStep.NO_NEXT_STEP ? StepBrowser.ENDSTEP_LABEL : ProcedureManager.instance.anim.GetStepByUid(step.stepUID).index.ToString();
            stepName.text = step.stepName;

            //non possiamo cliccare su noi stessi
            mainButton.SetInteractable(stepBrowser.startingStep.uid != step.stepUID);

            // Uids are compared because Open and InitList create separate row objects for the same
            // step.
            skinTag.skinName = stepBrowser.stepToGo.stepUID == step.stepUID ? skinSelected : skinIdle;
            SkinManager.ApplySkin(gameObject);
        }

        /// <summary>
        /// SelectStep redraws every visible cell, so the highlight moves from the old row to this
        /// one.
        /// </summary>
        public void OnClick()
        {
            stepBrowser.SelectStep(step);
        }
    }
}
