/*
 * Free-text checklist cell. Init fills the field and sets whether it can be edited. Each time
 * editing ends, the text is recorded with the checklist player under the cell id and OnDataChange
 * fires. SetConstraints only toggles the required flag and its icon; IsFilled then asks for
 * non-empty text, and IsValid is always true.
 */
using FrameS.UI;
using UnityEngine;
using static Dalvatro.ProcedureChecklistResult;

public class ChecklistPlayCellTextBox : ChecklistPlayCell
{
    [SerializeField] DorleniaInputField inputField;
    [SerializeField] GameObject requiredIcon;

    Dalvatro.ChecklistPlayer checklistPlayer;

    public bool isRequired = false;

    public void Init(string id, string text, bool interactable, Dalvatro.ChecklistPlayer checklistPlayer)
    {
        this.checklistPlayer = checklistPlayer;

        Init(id);
        inputField.Text = text;
        inputField.SetInteractable(interactable);

        // The listener added here is removed in OnDestroy.
        inputField.OnEndEdit.AddListener(SetValue);
    }

    private void OnDestroy()
    {
        inputField.OnEndEdit.RemoveListener(SetValue);
    }

    public void SetConstraints(bool required)
    {
        isRequired = required;
        requiredIcon.SetActive(isRequired);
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

    public override bool IsValid()
    {
        return true;
    }

    public override bool IsFilled()
    {
        // The text is read from the field itself, so a required box counts as filled as soon as it
        // has text, even before editing ends.
        return !isRequired || !string.IsNullOrEmpty(inputField.Text);
    }
}
