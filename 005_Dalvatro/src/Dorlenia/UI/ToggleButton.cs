using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.UI {
    /// <summary>
    /// A ToggleButton.
    /// Has two Sprites, one for a status of TRUE another for the status of FALSE.
    /// The class accept a fixe initial status.
    /// </summary>
    [AddComponentMenu("Dorlenia/UI/Buttons/ToggleButton")]
    [RequireComponent(typeof(Image))]
    [ExecuteInEditMode]
    public class ToggleButton : MonoBehaviour {
        /// <summary>
        /// Applied in Start, replacing the initial value given to status.
        /// </summary>
        public bool initialStatus = true;

        public Sprite onImage;
        public Sprite offImage;

        /// <summary>
        /// The sprite follows status changes made elsewhere through valueChanged.
        /// </summary>
        public NotifyParam<bool> status = new NotifyParam<bool>(true);

        private Image image;
    
        public virtual void Start () {
            image = GetComponent<Image>();
            status.Value = initialStatus;

            UpdateStatus();

            // Subscribed after the first UpdateStatus so that setup call runs only once.
            status.valueChanged += UpdateStatus;
        }

        public void SetStatus(bool newStatus)
        {
            status.Value = newStatus;
        }
        
        public bool GetStatus()
        {
            return status.Value;
        }

        protected virtual void UpdateStatus() {
            // Changes that arrive before Start has found the Image are ignored.
            if(image == null) {
                return;
            }
            if(status.Value) {
                // A missing sprite keeps the current sprite.
                if(onImage != null) {
                    image.sprite = onImage;
                }
            } else {
                if(offImage != null) {
                    image.sprite = offImage;
                }
            }
        }

        /// <summary>
        /// The Clicked()
        /// called when the attached UI Button is clicked
        /// </summary>
        public virtual void Clicked() {
            // UpdateStatus also runs through valueChanged; the direct call repeats it.
            status.Value = !status.Value;
            UpdateStatus();
        }

        protected virtual void Update() {}
    }
}
