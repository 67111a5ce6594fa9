/*
 * Shows only the editing handles the edited sticker allows, and forwards color choices to that
 * sticker.
 */
using UnityEngine;

namespace RemoteAssistance {

    public class StickerEditorManager : MarkerEditorManager {

        public GameObject colorModifier;
        public GameObject widthModifier;
        public GameObject heightModifier;
        public GameObject uniformScaleModifier;
        public GameObject rotateModifier;


        /// <summary>
        /// The flags are read only once here, so later changes to them do not update the handles.
        /// The marker must already be a Sticker when this runs.
        /// </summary>
        public void Start() {

            colorModifier.SetActive(((Sticker)marker).modifiers.imageColor);
            rotateModifier.SetActive(((Sticker)marker).modifiers.rotate);
            heightModifier.SetActive(((Sticker)marker).modifiers.scaleHeight);
            widthModifier.SetActive(((Sticker)marker).modifiers.scaleWidth);
            uniformScaleModifier.SetActive(((Sticker)marker).modifiers.scalePreservingRatio);
        }

        public void SetColor(Color color) {
            ((Sticker)marker).SetColor(color);
        }
    }
}
