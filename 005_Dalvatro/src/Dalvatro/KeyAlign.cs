/*
 * Editor row that shows a label and a nine-way alignment choice as one image sprite. The stored
 * Align2D value drives UpdateUI, which sets alignImage to the matching one of nine serialized
 * sprites. SetAlign stores the value, repaints, and by default fires onValueChange; ResetAll
 * returns to bottom-left without firing it. The int overload is meant for the popup's entries: it
 * applies the choice and then toggles the popup, which closes it when it was open.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dalvatro
{
    public class KeyAlign : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text keyText;
        [SerializeField]
        private Image alignImage;
        [SerializeField]
        private GameObject alignPopup;

        [Space]
        [SerializeField]
        private Sprite topLeft;
        [SerializeField]
        private Sprite topCenter;
        [SerializeField]
        private Sprite topRight;
        [SerializeField]
        private Sprite centerLeft;
        [SerializeField]
        private Sprite centerCenter;
        [SerializeField]
        private Sprite centerRight;
        [SerializeField]
        private Sprite bottomLeft;
        [SerializeField]
        private Sprite bottomCenter;
        [SerializeField]
        private Sprite bottomRight;

        [Space]
        public UnityAction onValueChange;

        /// <summary>
        /// Holds the enum's default value until ResetAll or SetAlign runs. Nothing repaints the
        /// image before one of those two calls.
        /// </summary>
        private Align2D align;

        public void SetKey(string key)
        {
            keyText.text = key;
        }

        public void ResetAll()
        {
            // Unlike SetAlign, this does not invoke onValueChange.
            align = Align2D.BOTTOM_LEFT;
            UpdateUI();
        }

        public void SetAlign(Align2D align, bool triggerOnChange = true)
        {
            this.align = align;
            UpdateUI();
            if (triggerOnChange)
                onValueChange?.Invoke();
        }

        public void SetAlign(int alignInt)
        {
            // The int is cast without a range check. A value that matches no Align2D member is
            // still stored, but the sprite stays unchanged because UpdateUI's switch has no
            // default case.
            SetAlign((Align2D)alignInt);
            OnOpenAlign();
        }

        public Align2D GetAlign()
        {
            return align;
        }

        public void OnOpenAlign()
        {
            // activeInHierarchy is also false when a parent is inactive; in that case this call
            // activates the popup itself.
            if (alignPopup.activeInHierarchy)
                alignPopup.SetActive(false);
            else
                alignPopup.SetActive(true);
        }

        private void UpdateUI()
        {
            switch(align)
            {
                case Align2D.TOP_LEFT:
                    alignImage.sprite = topLeft;
                    break;
                case Align2D.TOP_CENTER:
                    alignImage.sprite = topCenter;
                    break;
                case Align2D.TOP_RIGHT:
                    alignImage.sprite = topRight;
                    break;
                case Align2D.CENTER_LEFT:
                    alignImage.sprite = centerLeft;
                    break;
                case Align2D.CENTER_CENTER:
                    alignImage.sprite = centerCenter;
                    break;
                case Align2D.CENTER_RIGHT:
                    alignImage.sprite = centerRight;
                    break;
                case Align2D.BOTTOM_LEFT:
                    alignImage.sprite = bottomLeft;
                    break;
                case Align2D.BOTTOM_CENTER:
                    alignImage.sprite = bottomCenter;
                    break;
                case Align2D.BOTTOM_RIGHT:
                    alignImage.sprite = bottomRight;
                    break;
            }
        }
    }
}
