/*
 * Hides a TextMeshPro placeholder while the field is clicked and brings it back when editing ends
 * with no text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class InputFieldClickHandler : MonoBehaviour, IPointerClickHandler {

    public TMP_InputField inputField;
    public TextMeshProUGUI placeHolder;

    public void OnPointerClick(PointerEventData eventData) {
        if (placeHolder != null) {
            placeHolder.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Both null and empty text count as empty. placeHolder is null-checked, but inputField is not.
    /// </summary>
    public void OnEndEditCallback() {
        if (string.IsNullOrEmpty(inputField.text)) {
            ResetPlaceHolder();
        }
    }

    void ResetPlaceHolder() {
        if (placeHolder != null) {
            placeHolder.gameObject.SetActive(true);
        }
    }
}
