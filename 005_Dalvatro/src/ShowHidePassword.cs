/*
 * Toggles a TMP input field between masked and plain text and swaps an icon to match. Start
 * applies the hidden state, because isPassVisible starts out false.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia.UI;

public class ShowHidePassword : MonoBehaviour
{
    public Sprite showSprite;
    public Sprite hideSprite;
    public TMP_InputField TMPinputField;
    public Image image;
    private bool isPassVisible;

    void Start() {
        ShowHideText(isPassVisible);
    }

    public void OnClickShowHide() {
        ShowHideText(!isPassVisible);
        // Focus goes back to the field so the user can keep typing after clicking the toggle.
        UI_Utils.SetFocus(TMPinputField);
    }

    void ShowHideText(bool show) {
        if (show) {
            TMPinputField.inputType = TMP_InputField.InputType.Standard;
            image.sprite = showSprite;
        }
        else {
            TMPinputField.inputType = TMP_InputField.InputType.Password;
            image.sprite = hideSprite;
        }
        isPassVisible = show;
        // Without forcing the label update, the text would keep its old masking until the next
        // edit.
        TMPinputField.ForceLabelUpdate();
    }
}
