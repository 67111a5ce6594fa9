/*
 * Sets the text of each assigned input field, legacy or TextMeshPro, to the system clipboard
 * contents; if both are assigned, both are filled.
 */
using UnityEngine;

namespace Dorlenia.UI {
    [DisallowMultipleComponent]
    public class InputFieldPasteUtility : MonoBehaviour {
        [SerializeField] UnityEngine.UI.InputField inputField;
        [SerializeField] TMPro.TMP_InputField inputField_TMPro;

        public void PasteFromClipboard() {
            if(inputField != null){
                inputField.text = GUIUtility.systemCopyBuffer;
            }
            if(inputField_TMPro != null) {
                inputField_TMPro.text = GUIUtility.systemCopyBuffer;
            }
        }
    }
}
