/*
 * Shows and hides a color-picker panel. Opening marks the procedure dirty and seeds the selector
 * with the current color. Closing can first revert the selector to that seeded color.
 */
using Dorlenia;
using UnityEngine;
using Dorlenia.UI;

namespace Dalvatro
{
    public class ColorPickerPopup : DraggableBase
    {
        public GameObject panelToOpen;
        public PopupColorSelector popupColorSelector;

        public void OpenPanel(Color currentColor) {
            LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
            panelToOpen.SetActive(true);
            popupColorSelector.InitPopup(currentColor);
        }

        public void ClosePanel(bool revert = false) {
            if (revert)
            {
                popupColorSelector.Revert();
            }
            panelToOpen.SetActive(false);
        }
    }
}
