/*
 * Drives the editor's left panel. It holds a virtualised step list fed through the scroller
 * delegate methods, an index box that selects a step in the editor, and an error marker shown when
 * any step of the loaded animation is unreachable. Cell contents are read directly from the
 * procedure manager's animation steps, so callers must reload or refresh after changing those
 * steps. GetCellView uses the data index as the list index, while ScrollToShowStep and
 * ReloadDataWithoutScroll jump to data index step.index - 1.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class EditorLeftContainer : MonoBehaviour, IEnhancedScrollerDelegate
    {
        [SerializeField] private GameObject errorInfo;

        [Header("Step Index")]
        [SerializeField] private TMP_InputField selectedStepIndexField;
        [SerializeField] private TMP_Text lastStepIndexText;

        [Header("Steps List")]
        [SerializeField] private StepBehaviour stepPrefab;
        [SerializeField] private EnhancedScroller stepsEnhancedScroller;

        public bool isEditSteps { get; private set; }

        private void Awake()
        {
            // The scroller pulls its cell count, cell sizes and cell views from this component.
            stepsEnhancedScroller.Delegate = this;
        }

        private void Start()
        {
            errorInfo.SetActive(false);
        }

        public void UpdateData()
        {
            selectedStepIndexField.SetTextWithoutNotify(SingleAccessPoint<ProcedureManager>.instance.engine.curStep.index.ToString() ?? "");
            // Shows the highest index; for example, 5 steps give "\ 4".
            lastStepIndexText.text = "\\ " + (SingleAccessPoint<ProcedureManager>.instance.anim.steps.Count - 1).ToString();
        }

        /// <summary>
        /// Parses with invariant culture. Empty text and 0 or negative values become 1, and values
        /// above Count - 1 become Count - 1 (9 with 5 steps gives 4). Unparsable text restores the
        /// current step's index and selects nothing.
        /// </summary>
        public void OnEndEditStepIndex(string indexString)
        {
            int index;
            if (string.IsNullOrEmpty(indexString))
            {
                index = 1;
            }
            else if (int.TryParse(indexString, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
            {
                if (index <= 0)
                {
                    index = 1;
                }
                else if (index > SingleAccessPoint<ProcedureManager>.instance.anim.steps.Count - 1)
                {
                    index = SingleAccessPoint<ProcedureManager>.instance.anim.steps.Count - 1;
                }
            }
            else
            {
                selectedStepIndexField.SetTextWithoutNotify(SingleAccessPoint<ProcedureManager>.instance.engine.curStep.index.ToString() ?? "");
                return;
            }

            // The clamped index is written back without firing the field's change event.
            selectedStepIndexField.SetTextWithoutNotify(index.ToString() ?? "");

            SingleAccessPoint<EditorManager>.instance.SelectStep(SingleAccessPoint<ProcedureManager>.instance.anim.steps[index], true);
        }

        #region EnhancedScroller Handlers

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            var cellView = scroller.GetCellView(stepPrefab) as StepBehaviour;
            cellView.Init(SingleAccessPoint<ProcedureManager>.instance.anim.steps[dataIndex], this);
            return cellView;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // The first row (data index 0) requests the prefab's first-row height, and every other
            // row requests the other height.
            return stepPrefab.GetPrefabHeight(dataIndex == 0);
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            // Reports zero cells while there is no procedure manager or animation, so the scroller
            // can load before a procedure exists.
            return SingleAccessPoint<ProcedureManager>.instance == null || SingleAccessPoint<ProcedureManager>.instance.anim == null ? 0 : SingleAccessPoint<ProcedureManager>.instance.anim.steps.Count;
        }

        #endregion


        private List<DorleniaStep> stepToShow = new List<DorleniaStep>();

        public void RefreshActiveCellView()
        {
            // Redraws only the visible cells without reloading, then recomputes the
            // unreachable-step marker when an animation is loaded.
            stepsEnhancedScroller.RefreshActiveCellViews();

            if (errorInfo != null && SingleAccessPoint<ProcedureManager>.instance.anim != null)
                errorInfo.SetActive(SingleAccessPoint<ProcedureManager>.instance.anim.steps.Any(s => !s.reachable));
        }

        public void ScrollToShowStep(DorleniaStep step)
        {
            if (step == null || step.index <= 0)
            {
                return;
            }

            var dataIndex = step.index - 1;
            // Jumps only when the row is at or beyond the scroller's current first or last data
            // index; for example, step 7 maps to data index 6.
            if (dataIndex <= stepsEnhancedScroller.StartDataIndex || dataIndex >= stepsEnhancedScroller.EndDataIndex)
            {
                stepsEnhancedScroller.JumpToDataIndex(dataIndex);
                errorInfo.SetActive(SingleAccessPoint<ProcedureManager>.instance.anim.steps.Any(s => !s.reachable));
            }
        }

        public void ReloadDataWithoutScroll(DorleniaStep stepToJumpTo)
        {
            // Reloads every cell from the current step list, then jumps to the given step's row
            // when its index is above 0.
            stepsEnhancedScroller.ReloadData();
            if (stepToJumpTo != null && stepToJumpTo.index > 0)
            {
                stepsEnhancedScroller.JumpToDataIndex(stepToJumpTo.index - 1);
            }

            errorInfo.SetActive(SingleAccessPoint<ProcedureManager>.instance.anim.steps.Any(s => !s.reachable));
        }
    }
}
