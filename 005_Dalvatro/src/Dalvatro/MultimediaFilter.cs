/*
 * One type toggle in the browser's filter bar. Init sets its type, its starting state and its
 * translated label. A click flips the toggle and then lets MultimediaBrowserUI decide the final
 * states and refilter.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;

namespace Dalvatro
{
    public class MultimediaFilter : MonoBehaviour
    {
        public MultimediaBrowserUI browserUI;
        public MultimediaType multimediaType { get; private set; }

        [SerializeField]
        private Toggle filterToggle;

        [SerializeField]
        private TMP_Text filterText;

        public void Init(MultimediaType type, MultimediaBrowserUI browserUI, bool toggleValue = false)
        {
            multimediaType = type;
            this.browserUI = browserUI;
            // Sets the state without raising the toggle's onValueChanged event, so initialising
            // does not fire its listeners.
            filterToggle.SetIsOnWithoutNotify(toggleValue);
            string multimediaString = "";
            // Chooses a translation key per type: ALL, IMAGE and VIDEO map to the keys ALL, IMAGES
            // and VIDEOS.
            switch (multimediaType)
            {
                case MultimediaType.ALL:
                    multimediaString = "ALL";
                    break;
                case MultimediaType.IMAGE:
                    multimediaString = "IMAGES";
                    break;
                case MultimediaType.VIDEO:
                    multimediaString = "VIDEOS";
                    break;
            }
            filterText.text = TextManager.Translate(multimediaString);
        }

        public void OnClick()
        {
            // Flips the state silently, then leaves the final states to ToggleMultimediaType,
            // which may change this toggle again.
            filterToggle.SetIsOnWithoutNotify(!filterToggle.isOn);
            browserUI.ToggleMultimediaType(this);
        }

        public bool GetToggle()
        {
            return filterToggle.isOn;
        }

        public void SetToggle(bool isOn)
        {
            filterToggle.SetIsOnWithoutNotify(isOn);
        }
    }
}
