/*
 * Displays one 2D message in one of three prebuilt panels (top, center, bottom), each with its own
 * text field. SetMessage writes the same text into all three fields. AlignMessage stores the
 * vertical and horizontal alignment, shows the matching panel and applies the horizontal alignment
 * to all three texts. ShowHideMessage relies on the stored vertical value, so the correct panel
 * appears only after AlignMessage has run.
 */
using Dalvatro;
using TMPro;
using UnityEngine;

namespace Dalvatro
{
    public class MessageHandler : MonoBehaviour
    {
        [SerializeField] private GameObject topPanel;
        [SerializeField] private TMP_Text topMessage;
        [SerializeField] private GameObject centralPanel;
        [SerializeField] private TMP_Text centralMessage;
        [SerializeField] private GameObject bottomPanel;
        [SerializeField] private TMP_Text bottomMessage;


       

        /// <summary>
        /// These hold the last values passed to AlignMessage; until then they keep the enum's
        /// default value.
        /// </summary>
        private Show2DMessageCommand.VerticalAlign verticalAlign;
        private Show2DMessageCommand.HorizontalAlign horizontalAlign;

        public void ShowHideMessage(bool show)
        {
            // Every panel is hidden first so at most one stays visible; a vertical value outside
            // the three cases leaves all of them hidden.
            topPanel.SetActive(false);
            centralPanel.SetActive(false);
            bottomPanel.SetActive(false);

            if (show)
            {
                switch (verticalAlign)
                {
                    case Show2DMessageCommand.VerticalAlign.TOP:
                        topPanel.SetActive(true);
                        break;

                    case Show2DMessageCommand.VerticalAlign.CENTER:
                        centralPanel.SetActive(true);
                        break;

                    case Show2DMessageCommand.VerticalAlign.BOTTOM:
                        bottomPanel.SetActive(true);
                        break;
                }
            }
        }

        /// <summary>
        /// All three fields are filled so the text is correct whichever panel is later activated.
        /// </summary>
        public void SetMessage(string message)
        {
            topMessage.text = message;
            centralMessage.text = message;
            bottomMessage.text = message;

        }

        public void AlignMessage(Show2DMessageCommand.VerticalAlign verticalAlign, Show2DMessageCommand.HorizontalAlign horizontalAlign)
        {
            this.verticalAlign = verticalAlign;
            this.horizontalAlign = horizontalAlign;
            // Aligning also makes the message visible, so no separate ShowHideMessage(true) call
            // is needed.
            ShowHideMessage(true);
            HorizontalAlign();
        }

        public void AlignMessage(Show2DMessageCommand command)
        {
            AlignMessage(command.verticalPos, command.horizontalAlign);
        }

        private void HorizontalAlign()
        {
            // An unmatched horizontal value falls back to default(TextAlignmentOptions).
            TextAlignmentOptions options = default(TextAlignmentOptions);

            switch (horizontalAlign)
            {
                case Show2DMessageCommand.HorizontalAlign.LEFT:
                    options = TextAlignmentOptions.Left;
                    break;
                case Show2DMessageCommand.HorizontalAlign.CENTER:
                    options = TextAlignmentOptions.Center;
                    break;
                case Show2DMessageCommand.HorizontalAlign.RIGHT:
                    options = TextAlignmentOptions.Right;
                    break;
            }

            topMessage.alignment = options;
            centralMessage.alignment = options;
            bottomMessage.alignment = options;
        }
    }
}
