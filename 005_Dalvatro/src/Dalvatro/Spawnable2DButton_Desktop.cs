/*
 * Desktop look for a spawned 2D button. SetLook places and sizes the rect from positionData, which
 * gives them as percentages that the manager converts to local units, and applies text, background
 * and border. Each colour comes from a hex string when one is set, and from the Button2DCommand
 * default otherwise. HideImage and ShowImage switch the icon.
 */
using UnityEngine;
using TMPro;
using Dorlenia.ExtendColors;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    public class Spawnable2DButton_Desktop : Spawnable2DButton
    {
        [SerializeField]
        private TMP_Text text;
        [SerializeField]
        private UnityEngine.UI.Graphic background;
        [SerializeField]
        private UIDrawBase border;
        [SerializeField]
        private UnityEngine.UI.Image icon;

        public override void SetLook()
        {
            RectTransform rect = GetComponent<RectTransform>();

            // The manager converts positionData's percentage position and size into local units
            // for the rect.
            Vector2 anchored = manager.PercentToLocalPoint(positionData.position);
            rect.anchoredPosition = anchored;

            Vector2 size = manager.PercentToLocalVector(positionData.size);
            rect.sizeDelta = size;

            // Null, empty or whitespace-only text hides the label.
            if (text != null && !string.IsNullOrWhiteSpace(positionData.text))
            {
                text.gameObject.SetActive(true);
                text.text = positionData.text;
                if (!string.IsNullOrEmpty(positionData.textColor))
                {
                    // The colour is parsed from positionData's hex string.
                    text.color = positionData.textColor.ThreadSafeColorFromHexString();
                }
                else
                {
                    text.color = Button2DCommand.DEFAULT_TEXT_COLOR;
                }
            }
            else if (text != null)
            {
                text.gameObject.SetActive(false);
            }
            if (text != null)
            {
                // The font size is applied even when the label is hidden.
                text.fontSize = positionData.textSize;
            }

            if (background != null)
            {
                // The background is always activated; only its colour depends on the data.
                background.gameObject.SetActive(true);
                if (!string.IsNullOrEmpty(positionData.backgroundColor))
                {
                    background.color = positionData.backgroundColor.ThreadSafeColorFromHexString();
                }
                else
                {
                    background.color = Button2DCommand.DEFAULT_BACKGROUND_COLOR;
                }
            }

            if (border != null)
            {
                // The border flag decides whether the border shows, but the colour is set in both
                // cases.
                border.gameObject.SetActive(positionData.border);
                if (!string.IsNullOrEmpty(positionData.borderColor))
                {
                    border.color = positionData.borderColor.ThreadSafeColorFromHexString();
                }
                else
                {
                    border.color = Button2DCommand.DEFAULT_BORDER_COLOR;
                }
                // The redraw runs through a DelegateCoroutine with zero delay, not by calling
                // ForceRedraw directly.
                new DelegateCoroutine(() => border.ForceRedraw(false), 0.0f).Run(false);
            }
        }

        public override void HideImage()
        {
            if (icon != null)
            {
                icon.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Assigns the sprite before activating the icon; without an icon field nothing happens.
        /// </summary>
        public override void ShowImage(Sprite sprite)
        {
            if (icon != null)
            {
                icon.sprite = sprite;
                icon.gameObject.SetActive(true);
            }
        }
    }
}
