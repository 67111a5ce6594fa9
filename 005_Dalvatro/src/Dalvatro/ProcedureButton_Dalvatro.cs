/*
 * Procedure list button that adds a training status chip. In Training menu mode, procedures whose
 * training play status is ready or in progress show a translated label on the chip.
 * IsAnyChipVisible reports the chip so sizing can allow for it, and SetChipsStatus shows it and
 * keeps the status panel visible when this chip is the only one on.
 */
using FrameS;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    public class ProcedureButton_Dalvatro : ProcedureButton
    {
        [Header("Status Chip")]
        [SerializeField]
        private GameObject chipStatus;
        [SerializeField]
        private TMP_Text chipStatusText;

        /// <summary>
        /// Base chips are checked first. Otherwise the result is true only when the chip is
        /// assigned, the mode is Training and the status is ready or in_progress.
        /// </summary>
        protected override bool IsAnyChipVisible(ProcedureInfo procedureInfo)
        {
            bool currentVisibility = base.IsAnyChipVisible(procedureInfo);
            if (currentVisibility)
                return true;
            var statusT = procedureInfo.GetTrainingPlayStatus();
            return this.chipStatus != null && LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Training && (statusT == ExecutionStatus.ready || statusT == ExecutionStatus.in_progress);   
        }

        protected override void SetChipsStatus()
        {
            base.SetChipsStatus();

            var isTraining = LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Training;
            var trainStatus = procedureInfo.GetTrainingPlayStatus();

            if (this.chipStatus)
            {
                // Hidden first, so any status other than ready or in_progress, or any mode other
                // than Training, leaves it off.
                this.chipStatus.SetActive(false);
                if (isTraining)
                {
                    string training = null;
                    switch (trainStatus)
                    {
                        case ExecutionStatus.ready:
                            training = "READY_CHIP";
                            break;
                        case ExecutionStatus.in_progress:
                            training = "INPROGRESS_CHIP";
                            break;
                    }
                    if (training != null)
                    {
                        this.chipStatus.SetActive(true);
                        if (this.chipStatusText)
                        {
                            this.chipStatusText.text = TextManager.Translate(training);
                        }
                    }
                }
            }

            if (this.statusPanel)
            {
                // Re-evaluated after the base pass. If the base hid the panel but the chip is
                // shown, for example for a ready procedure, the panel is switched back on.
                var stillvisible = (this.statusPanel.activeSelf || (this.chipStatus && this.chipStatus.activeSelf));
                this.statusPanel.SetActive(stillvisible);
            }
        }
    }
}
