/*
 * A single chat row cell for ChatBox that holds text and an optional click action. Its height is a
 * static offset plus the preferred height of the current text. The offset is the row height minus
 * the text's preferred height, measured once on the first enable.
 */
using TMPro;
using UnityEngine;
using EnhancedUI.EnhancedScroller;

namespace RemoteAssistance
{
    public class ChatMessage : EnhancedScrollerCellView
    {
        [SerializeField]
        private TMP_Text messageText;

        /// <summary>
        /// NaN means the offset is not measured yet. The field is static, so the first cell enabled
        /// sets it for all cells. Example: a 60-high row with text preferring 40 gives 20, and
        /// later text preferring 100 gives a size of 120.
        /// </summary>
        private static float cellOffset = float.NaN;
        private System.Action onClick;

        private void OnEnable()
        {
            if(float.IsNaN(cellOffset))
            {
                cellOffset = GetComponent<RectTransform>().sizeDelta.y - messageText.GetPreferredValues().y;
            }
        }

        /// <summary>
        /// This overload leaves the click action and font style from the previous Init in place.
        /// </summary>
        public void Init(string text)
        {
            SetTextes(text);
        }

        public void Init(string text, System.Action onClick)
        {
            this.onClick = onClick;
            // Italic and underline mark a file entry; they are cleared for plain text so a recycled
            // cell does not keep them.
            if (onClick != null)
                messageText.fontStyle |= FontStyles.Italic | FontStyles.Underline;
            else
                messageText.fontStyle &= ~(FontStyles.Italic | FontStyles.Underline);

            SetTextes(text);
        }

        public float CalculateSize()
        {
            return cellOffset + messageText.GetPreferredValues().y;
        }

        #region Private methods
        private void SetTextes(string text)
        {
            messageText.text = text;
        }
        #endregion

        #region UI events
        public void OnClick()
        {
            // Runs the action from the last Init(text, onClick). Nothing happens for plain text
            // entries.
            onClick?.Invoke();
        }
        #endregion
    }
}
