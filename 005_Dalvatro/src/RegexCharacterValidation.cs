/*
 * Filters each typed character of a legacy InputField through a regex, turns spaces into hyphens
 * and blocks two hyphens in a row.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class RegexCharacterValidation : MonoBehaviour
{
    public string pattern;
    InputField inputField;
    string temp;
    protected Regex regex;

    void Start() {
        inputField = GetComponent<InputField>();
        if (inputField != null)
        {
            // Returning '\0' from onValidateInput tells the field to drop the typed character.
            inputField.onValidateInput += delegate (string text, int charIndex, char addedChar) {
                return Validate(text, addedChar);
            };
        }
        else
        {
            Debug.LogError("No valid inputfield found");
        }
        regex = new Regex(pattern);
    }

    /// <summary>
    /// The regex is tested before a space is turned into '-', so the pattern must accept ' ' for
    /// spaces to come through as hyphens. For example, with "[a-z ]" the letter 'A' is rejected.
    /// </summary>
    public char Validate(string text, char charToValidate) {
        temp = charToValidate.ToString() ?? "";
        //matches?
        if (!regex.IsMatch(temp))
            return '\0';

        //is space?
        if (charToValidate == ' ')
            charToValidate = '-';

        // Only the last character of text is compared, not the one at the insert position. For
        // example, with "ab-" a typed space becomes '-' and is rejected.
        if (text.Length > 0)
            if (charToValidate == '-')
                if (charToValidate == text[text.Length - 1])
                    return '\0';

        return charToValidate;
    }
}
