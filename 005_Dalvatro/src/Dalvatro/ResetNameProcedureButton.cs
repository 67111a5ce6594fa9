/*
 * Button inside the rename popup that puts the selected procedure's saved name and description
 * back into the open popup's fields, replacing what was typed. It is shown only while an
 * EditorManager instance is valid, which is checked each time it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro {
    public class ResetNameProcedureButton : MonoBehaviour
    {
        [SerializeField]
        private GameObject buttonRoot;
        private void OnEnable()
        {
            buttonRoot.SetActive(SingleAccessPoint<EditorManager>.instanceIsValid);
        }

        public void OnResetNameClick()
        {
            PopupInstance popup = PopupManager.GetPopup("ProceduresInputFieldPopup");
            // Does nothing unless the popup exists and is open.
            if (popup != null && popup.IsOpen()) {
                popup.SetInputFieldValue(LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.displayName);

                SecondInputFieldPopup secondInputFieldPopup = popup.GetComponent<SecondInputFieldPopup>();
                if (secondInputFieldPopup != null)
                {
                    secondInputFieldPopup.SetSecondInputFieldValue(LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.description);
                }
            }
        }
    }
}
