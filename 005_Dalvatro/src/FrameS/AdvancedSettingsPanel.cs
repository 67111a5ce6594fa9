/*
 * Shows and hides a panel by switching its GameObject on and off, and rewrites the credits text
 * from a translation key and the version description each time the panel opens.
 */
using UnityEngine;
using Dorlenia;
using TMPro;

namespace FrameS {
    public class AdvancedSettingsPanel : AbstractPanel
    {
        [Header("Credits")]
        [SerializeField] private TMP_Text creditsText;
        [SerializeField] private string creditsKey;
        /// <summary>
        /// The credits are filled before activation, so the text is already current on the first
        /// visible frame.
        /// </summary>
        public override void Open(){
            FillCredits();
            gameObject.SetActive(true);
        }

        public override void Close(){
            gameObject.SetActive(false);
        }

        public override bool IsOpen()
        {
            return gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Toggle tests activeSelf while IsOpen tests activeInHierarchy, so a panel under an
        /// inactive parent reports closed from IsOpen but is still closed by Toggle.
        /// </summary>
        public void Toggle()
        {
            if (gameObject.activeSelf) {
                Close();
            }
            else {
                Open();
            }
        }

        private void FillCredits(){
            creditsText.text = TextManager.Translate(creditsKey, GenericSettings<VersionSettings>.instance.GetVersionDescription());
        }
    }
}
