/*
 * Computes a procedure button's height for a given procedure from one live button's measurements.
 * Start measures the fixed parts of the layout once, and CalculateSize adds the measured text
 * heights and the optional areas. The result is the taller of the left column (texts plus chip)
 * and the right column (progress plus buttons).
 */
using System.Collections;
using System.Collections.Generic;
using FrameS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    public class ProcedureButton_SizeCalculation_Dalvatro : ProcedureButton_Dalvatro
    {
        /// <summary>
        /// NaN marks "not measured yet". Start fills only values still NaN, and CalculateSize
        /// depends on them, so results are meaningful only after Start has measured.
        /// </summary>
        float cellOffsetLeft = float.NaN, cellOffsetRight = float.NaN;
        float chipHeight, buttonsAreaHeight, progressAreaHeight;
        /// <summary>
        /// Yields twice before reading any rect heights, so the measurements are taken after two
        /// frames rather than on the first.
        /// </summary>
        IEnumerator Start()
        {
            yield return null;
            yield return null;
            var thisRegHeight = GetComponent<RectTransform>().rect.height;
            if (float.IsNaN(this.cellOffsetLeft))
            {
                this.chipHeight = this.statusPanel ? this.statusPanel.GetComponent<RectTransform>().rect.height : 0.0f;
                // The left offset is the height not used by the texts and chip. For example,
                // height 120, title 30, description 40, scene 0 and chip 20 give 30.
                this.cellOffsetLeft = thisRegHeight - (this.titleText ? this.titleText.GetPreferredValues().y : 0) - (this.descriptionText ? this.descriptionText.GetPreferredValues().y : 0) - (this.sceneText ? this.sceneText.GetPreferredValues().y : 0) - chipHeight;
            }
            if (float.IsNaN(this.cellOffsetRight))
            {
                this.buttonsAreaHeight = this.buttonsArea ? this.buttonsArea.GetComponent<RectTransform>().rect.height : 0.0f;
                this.progressAreaHeight = this.progressArea ? this.progressArea.GetComponent<RectTransform>().rect.height : 0.0f;
                // The right offset is the height not used by the progress and button areas. For
                // example, 120 - 20 - 40 = 60.
                this.cellOffsetRight = thisRegHeight - progressAreaHeight - buttonsAreaHeight;
            }
        }

        public override float CalculateSize(ProcedureInfo procedureInfo)
        {
            // Texts are measured at the width of the first assigned text rect, in the order title,
            // description, scene, or at 0 if none is assigned.
            var refRectWidth = this.titleText ? this.titleText.GetComponent<RectTransform>().rect.width : this.descriptionText ? this.descriptionText.GetComponent<RectTransform>().rect.width : this.sceneText ? this.sceneText.GetComponent<RectTransform>().rect.width : 0.0f;
            var titleHeight = this.titleText ? this.titleText.GetPreferredValues(procedureInfo.displayName, refRectWidth, 0).y : 0;
            // The description counts only when the status holder shows descriptions and the text
            // is non-empty. The scene counts only when it is non-empty and the procedure is not
            // PROC_2D.
            var descriptionHeight = this.descriptionText && LazyCreateSingleton<StatusHolder>.instance.showProcedureDescription && !string.IsNullOrEmpty(procedureInfo.description) ? this.descriptionText.GetPreferredValues(procedureInfo.description, refRectWidth, 0).y : 0;
            var sceneHeight = this.sceneText && !string.IsNullOrEmpty(procedureInfo.sceneName) && procedureInfo.procedureType != ProcedureType.PROC_2D ? this.sceneText.GetPreferredValues(procedureInfo.sceneName, refRectWidth, 0).y : 0;
            var totalH = cellOffsetLeft + titleHeight + descriptionHeight + sceneHeight;
            if (IsAnyChipVisible(procedureInfo))
                totalH += this.chipHeight;
            var totalRH = cellOffsetRight;
            if (IsProgressVisible(procedureInfo))
                totalRH += this.progressAreaHeight;
            if (IsButtonAreaVisible(procedureInfo))
                totalRH += this.buttonsAreaHeight;
            // Using the examples above, the left column is 30 + 30 + 60 + 20 (chip) = 140 and the
            // right column is 60 + 20 + 40 = 120, so the result is 140.
            return Mathf.Max(totalH, totalRH);
        }


    }
}
