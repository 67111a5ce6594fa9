using UnityEngine;
using UnityEngine.UI;

namespace RemoteAssistance {
    /// <summary>
    /// Does not use Unity UI toggle.
    /// This works better when the toggle only has one sprite to toggle.
    /// If the toggle has a simple sprite that it needs to toggle on and off, use this script.
    /// </summary>
    public class ToggleSprite : MonoBehaviour {

        public Image targetImage;
        public Sprite spriteOn;
        public Sprite spriteOff;

        public bool isOn;

        /// <summary>
        /// Both methods only swap the sprite and raise no event. The sprite matches isOn only after
        /// one of them has been called.
        /// </summary>
        public void Set(bool value) {
            isOn = value;

            if (isOn)
                targetImage.sprite = spriteOn;
            else
                targetImage.sprite = spriteOff;
        }

        public void Toggle() {
            isOn = !isOn;

            if (isOn)
                targetImage.sprite = spriteOn;
            else
                targetImage.sprite = spriteOff;
        }
    }
}
