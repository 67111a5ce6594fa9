/*
 * Holds the state of a picker for choosing a step's next step: the candidate rows, the row
 * currently chosen and the step the picker was opened from. Open records the starting step and the
 * preselected destination, fills the list with an END row followed by every step except index 0,
 * and reloads the scroller. SelectStep updates the choice as rows are clicked. Close keeps the
 * choice, or restores the preselection when cancelled, and then raises OnCloseEvent so the caller
 * can read stepToGo.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class StepBrowser : MonoBehaviour
    {

        [SerializeField]
        private StepBrowserScroller stepScroller;
        [SerializeField]
        private TMP_Text selectedStepIndex;
        [SerializeField]
        private TMP_Text selectedStepText;

        public List<StepElemDAO> stepListToShow = new List<StepElemDAO>();
        public VoidEvent OnCloseEvent;
        public StepElemDAO stepToGo;
        public DorleniaStep startingStep;

        /// <summary>
        /// Row preselected at Open, or null when that was END; Close with cancel restores it.
        /// </summary>
        private StepElemDAO oldStep;

        /// <summary>
        /// Shared END row with uid NO_NEXT_STEP; it is listed first and is the default choice.
        /// </summary>
        private readonly StepElemDAO endProcDAO = new StepElemDAO() { stepUID = DorleniaStep.NO_NEXT_STEP, stepName = "END OF PROCEDURE", isEnd = true };
        public static readonly string ENDSTEP_LABEL = "END";

        /// <summary>
        /// Defaults the choice to END before any Open.
        /// </summary>
        void Awake()
        {
            stepToGo = endProcDAO;
        }

        /// <summary>
        /// opens the browser
        /// </summary>
        /// <param name="startingStep">last selected step index to avoid loops</param>
        /// <param name="stepToGo">step that you want to select by default</param>
        /// <param name="isEnd">configure list to accept procedure end</param>
        public void Open(DorleniaStep startingStep, DorleniaStep stepToGo, bool isEnd = false)
        {
            gameObject.SetActive(true);
            this.startingStep = startingStep;
            // A null destination preselects the END row.
            if (stepToGo == null)
            {
                //let this list accept the END step elem
                selectedStepIndex.text = endProcDAO.stepUID == DorleniaStep.NO_NEXT_STEP ? ENDSTEP_LABEL : ProcedureManager.instance.anim.GetStepByUid(endProcDAO.stepUID).index.ToString();
                selectedStepText.text = endProcDAO.stepName;
                this.stepToGo = endProcDAO;
                oldStep = null;
            }
            else
            {
                // The chosen row is a new object, separate from the list rows, so rows are matched
                // by uid rather than by reference.
                this.stepToGo = StepToDAO(stepToGo);
                selectedStepIndex.text = this.stepToGo.stepUID == DorleniaStep.NO_NEXT_STEP ? ENDSTEP_LABEL : ProcedureManager.instance.anim.GetStepByUid(this.stepToGo.stepUID).index.ToString();
                selectedStepText.text = stepToGo.name;
                oldStep = this.stepToGo;
            }

            InitList();
        }

        public void Close(bool cancel = false)
        {
            if (cancel)
            {
                stepToGo = oldStep == null ? endProcDAO : oldStep;
            }

            OnCloseEvent?.Invoke();
            gameObject.SetActive(false);
        }

        public void SelectStep(StepElemDAO step)
        {
            stepToGo = step;
            selectedStepIndex.text = step.stepUID == DorleniaStep.NO_NEXT_STEP ? ENDSTEP_LABEL : ProcedureManager.instance.anim.GetStepByUid(step.stepUID).index.ToString();
            selectedStepText.text = step.stepName;
            stepScroller.RefreshActiveCellViews();
        }

        private void InitList()
        {
            stepListToShow.Clear();
            stepListToShow.Add(endProcDAO);
            foreach (var step in ProcedureManager.instance.anim.steps)
            {

                // Steps with index 0 are left out, the same steps whose controls StepBehaviour
                // hides.
                if (step.index == 0)
                {
                    continue;
                }
                stepListToShow.Add(StepToDAO(step));
            }

            stepScroller.ReloadData();
        }

        private StepElemDAO StepToDAO(DorleniaStep step)
        {
            return new StepElemDAO()
            {
                stepUID = step.uid,
                stepName = step.name
            };
        }
    }

    /// <summary>
    /// Row data for the picker; a stepUID of NO_NEXT_STEP marks the END row.
    /// </summary>
    public class StepElemDAO
    {
        public int stepUID;
        public string stepName;
        public bool isEnd;
    }
}
