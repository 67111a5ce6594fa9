/*
 * Computes a datasheet list cell's height as the taller of a left column (title, date, language
 * label) and a right column (progress area). Start waits for layout, then measures each column's
 * fixed padding from the prefab: the cell height minus the heights of that column's content.
 * CalculateSize adds a datasheet's own content heights to these paddings.
 */
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    using FrameS;
    using System.Collections;
    using System.Collections.Generic;

    public class DatasheetButton_SizeCalculation_Dalvatro : DatasheetButton
    {

        /// <summary>
        /// NaN marks a padding that has not been measured yet; each one is measured once.
        /// </summary>
        private float cellOffsetLeft = float.NaN;
        private float cellOffsetRight = float.NaN;

        private float progressAreaHeight;

        private IEnumerator Start()
        {
            // Waiting two frames lets the layout settle, so the RectTransform sizes read below are
            // final.
            yield return null;
            yield return null;
            float cellHeight = GetComponent<RectTransform>().rect.height;

            if (float.IsNaN(cellOffsetLeft))
            {
                // For example, a 120 cell with a 30 title, a 20 date and a 20 language label gives
                // a left padding of 50.
                cellOffsetLeft =
                    cellHeight -
                    (titleText ? titleText.GetPreferredValues().y : 0f) -
                    (dateText ? dateText.GetPreferredValues().y : 0f) -
                    (languageLabel ? languageLabel.GetComponent<RectTransform>().rect.height : 0f);
            }

            if (float.IsNaN(cellOffsetRight))
            {
                // Stored because CalculateSize adds it back only for rows whose progress is
                // visible.
                progressAreaHeight = progressArea ? progressArea.GetComponent<RectTransform>().rect.height : 0f;
                cellOffsetRight = cellHeight - progressAreaHeight;
            }
        }


        public override float CalculateSize(DatasheetData datasheetData)
        {
            // Wrap width comes from the first of title, date or language label that is present.
            float width = titleText ? titleText.GetComponent<RectTransform>().rect.width : dateText ? dateText.GetComponent<RectTransform>().rect.width : 
            languageLabel? languageLabel.GetComponent<RectTransform>().rect.width :0f;

            float titleHeight = titleText ? titleText.GetPreferredValues(GetText(datasheetData), width).y : 0f;
 

            float dateHeight = 0f;
            // A creation_date of 0 means no date line, which adds no height.
            if (datasheetData.creation_date != 0)
            {
                System.DateTime creationDate = TimeUtility.UnixTimeStampToDateTime(datasheetData.creation_date);
                dateHeight = dateText ? dateText.GetPreferredValues(TextManager.Translate("DATASHEET_START_DATE", TimeUtility.FormatDate(creationDate)), width, 0).y : 0f;
            }

            string langCode = datasheetData.metadata.language;
            // The language label counts only when a language code is set and the database has a
            // non-null entry for it.
            float langHeight = (string.IsNullOrEmpty(langCode) || GenericSettings<LanguageDatabase>.instance.languageDictionary[langCode] == null) ? 0f :
                    (languageLabel ? languageLabel.GetComponent<RectTransform>().rect.height : 0f);

            float leftHeight = cellOffsetLeft + titleHeight + dateHeight + langHeight;


            float rightHeight = cellOffsetRight;

            // With a 120 cell and a 40 progress area, the right padding is 80, giving 120 when
            // progress is visible. A left side of 50 + 45 + 20 = 115 then yields 120.
            if (IsProgressVisible(datasheetData))
            {
                rightHeight += progressAreaHeight;
            }

            return Mathf.Max(leftHeight, rightHeight);
        }
    }
}
