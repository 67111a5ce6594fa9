/*
 * Applies the same character filter as RegexCharacterValidation to a TMP_InputField. Its own Start
 * hooks that field and builds the shared protected regex from the pattern.
 */
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class RegexCharacterValidatorPro : RegexCharacterValidation
{
    TMP_InputField tmpInputField;

    void Start()
    {
        tmpInputField = GetComponent<TMP_InputField>();
        if (tmpInputField != null)
        {
            tmpInputField.onValidateInput += delegate (string text, int charIndex, char addedChar) {
                return Validate(text, addedChar);
            };
        }
        else
        {
            Debug.LogError("No valid inputfield found");
        }
        regex = new Regex(pattern);
    }
}
