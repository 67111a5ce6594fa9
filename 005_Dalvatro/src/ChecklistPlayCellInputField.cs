/*
 * Single-line input cell that records its text with the checklist player under the cell id
 * whenever editing ends, then raises OnDataChange. SetConstraints sets the content type, optional
 * decimal bounds and the required flag. When any constraint is given, it also hooks a live check
 * that recolors the background: idle color while the text is empty, otherwise the valid or invalid
 * color. IsValid returns the result of the most recent check, and IsFilled only asks for non-empty
 * text when the cell is required.
 */
using FrameS;
using FrameS.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Dalvatro.ProcedureChecklistResult;

public class ChecklistPlayCellInputField : ChecklistPlayCell
{
    [SerializeField] DorleniaInputField inputField;
    [SerializeField] Color idleColor;
    [SerializeField] Color validColor;
    [SerializeField] Color invalidColor;
    [SerializeField] Graphic background;
    [SerializeField] GameObject requiredIcon;

    public DorleniaInputField InputField => inputField;

    Dalvatro.ChecklistPlayer checklistPlayer;

    /// <summary>
    /// NaN means no bound; CheckValue skips any comparison against a NaN bound.
    /// </summary>
    float minValue = float.NaN;
    float maxValue = float.NaN;

    public bool isRequired = false;
    public bool isValid = true;

    public void Init(string id, string text, bool interactable, Dalvatro.ChecklistPlayer checklistPlayer)
    {
        this.checklistPlayer = checklistPlayer;
        background.color = idleColor;
        Init(id);

        inputField.Text = text;
        inputField.SetInteractable(interactable);
        inputField.SetFocusable(interactable);

        inputField.OnEndEdit.AddListener(SetValue);
    }

    private void OnDestroy()
    {
        inputField.OnValueChanged.RemoveListener(OnCheckValue);
        inputField.OnEndEdit.RemoveListener(SetValue);
    }

    private void SetValue(string val)
    {
        checklistPlayer.AddToChecklistResults(new()
        {
            key = id,
            value = val
        });

        OnDataChange?.Invoke();
    }

    public void SetConstraints(TMP_InputField.ContentType contentType, float? min, float? max, bool required)
    {
        // The listener is removed before it is added, so calling this more than once does not
        // stack duplicate OnCheckValue calls.
        if (min != null || max != null || required)
        {
            inputField.OnValueChanged.RemoveListener(OnCheckValue);
            inputField.OnValueChanged.AddListener(OnCheckValue);
        }

        inputField.ContentType = contentType;

        // A null bound leaves the earlier value in place rather than clearing it.
        if (min != null) minValue = min.Value;
        if (max != null) maxValue = max.Value;

        isRequired = required;
        requiredIcon.SetActive(isRequired);

        // The first check passes true, so prefilled text that passes keeps the idle color and only
        // failures turn red.
        CheckValue(true);
    }

    private void OnCheckValue(string val)
    {
        CheckValue(false);
    }

    private void CheckValue(bool showOnlyInvalid)
    {
        isValid = true;
        bool isIdle = false;
        // Only DecimalNumber content is parsed and range-checked; any other non-empty text counts
        // as valid. Example: with min 0 and max 10, "12" fails the max test, "abc" fails to parse,
        // and both mark the field invalid.
        if (string.IsNullOrEmpty(inputField.Text))
        {
            isIdle = true;
        }
        else if (inputField.ContentType == TMP_InputField.ContentType.DecimalNumber)
        {
            if (float.TryParse(inputField.Text, out float res))
            {
                if (!float.IsNaN(minValue) && res < minValue)
                    isValid = false;

                if (!float.IsNaN(maxValue) && res > maxValue)
                    isValid = false;
            }
            else
            {
                isValid = false;
            }
        }

        if (isIdle)
        {
            background.color = idleColor;
        }
        else if (showOnlyInvalid)
        {
            // In this mode a passing value keeps the idle color, so only failures are highlighted.
            background.color = isValid ? idleColor : invalidColor;
        }
        else
        {
            background.color = isValid ? validColor : invalidColor;
        }
    }

    public void EnableAutofill(DorleniaInputField target)
    {
        // The order in which the listeners will be called depends
        // on the moment the listeners were added.

        // Autofill input after typing in the target field
        target.OnEndEdit.AddListener(AutofillInput);
    }

    /// <summary>
    /// Runs when the target field's editing ends. It copies the logged-in user's username into this
    /// field and records it the same way as a manual edit.
    /// </summary>
    private void AutofillInput(string val)
    {
        // Ending the target's edit with empty text leaves this field unchanged.
        if (string.IsNullOrEmpty(val)) return;

        inputField.Text = Dorlenia.LazyCreateSingleton<UserManager>.instance.loggedUser.username;
        SetValue(inputField.Text);
    }

    public override bool IsValid()
    {
        return isValid;
    }

    public override bool IsFilled()
    {
        // Filled only checks for non-empty text; out-of-range text still counts as filled and is
        // reported through IsValid instead.
        return !isRequired || !string.IsNullOrEmpty(inputField.Text);
    }
}
