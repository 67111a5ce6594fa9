/*
 * Shows one browser row: the file's clean name, a download icon while the file is not available
 * locally, and an even or odd skin chosen by row index. Selecting the row hands its data to
 * MultimediaBrowser.
 */
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    public class MultimediaElem : EnhancedScrollerCellView
    {
        [SerializeField]
        private TMP_Text multimediaText;

        [SerializeField]
        private GameObject downloadImage;

        [SerializeField]
        private SkinTag skinTag;

        [SerializeField, SkinName]
        private string evenSkin;

        [SerializeField, SkinName]
        private string oddSkin;

        private MultimediaData multimediaData;
        
        /// <summary>
        /// A value of -1 means no index has been set, and RefreshCellView then leaves the skin
        /// untouched.
        /// </summary>
        private int cachedCellIndex = -1;

        public void Init(MultimediaData multimediaData, int index)
        {
            this.multimediaData = multimediaData;
            this.cachedCellIndex = index;
            RefreshCellView();
        }

        public override void RefreshCellView()
        {
            base.RefreshCellView();
            downloadImage.SetActive(!multimediaData.available);
            multimediaText.text = multimediaData.fileEntry.cleanName;

            if (cachedCellIndex != -1)
            {
                // Row 0 takes evenSkin, row 1 takes oddSkin, and row 2 takes evenSkin again, which
                // gives alternating stripes.
                skinTag.skinName = (cachedCellIndex % 2 == 0) ? evenSkin : oddSkin;
                SkinManager.ApplySkin(gameObject);
            }
        }

        public void OnMultimediaSelect()
        {
            SingleAccessPoint<MultimediaBrowser>.instance.OnSelectMultimedia(multimediaData, false);
        }

        /// <summary>
        /// Writes to the shared data object, so the flag persists when the row is recycled and
        /// redrawn.
        /// </summary>
        public void SetAvailability(bool available)
        {
            multimediaData.available = available;
            downloadImage.SetActive(!available);
        }
    }
}
