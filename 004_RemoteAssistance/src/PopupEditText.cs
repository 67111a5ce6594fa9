/*
 * Popup that writes its typed text into the edited label and then destroys itself. Calling Close
 * alone discards the text.
 */
using TMPro;
using UnityEngine;

namespace RemoteAssistance {
    public class PopupEditText : MonoBehaviour {

        [SerializeField]
        TextMeshProUGUI newText;

        public MarkerEditorManager markerEditorManager;

        public void Close() {
            Destroy(gameObject);
        }

        public void SetText() {
            ((Label)markerEditorManager.marker).SetText(newText.text);

            Close();
        }
    }
}
