/*
 * Shows one checklist entry as a dropdown and puts a "None" placeholder first while no real option
 * is chosen. Init copies the caller's options, picks the starting index and hooks SaveData to
 * value changes. SaveData records each real choice with the checklist player, drops the
 * placeholder once a real value is picked, and raises OnDataChange. IsFilled compares the last
 * value with the placeholder.
 */
using System.Collections.Generic;
using System.Linq;
using FrameS.UI;
using UnityEngine;
using static Dalvatro.ProcedureChecklistResult;

public class ChecklistPlayCellDropdown : ChecklistPlayCell
{
    [SerializeField] DorleniaDropdown dropdown;
    [SerializeField] GameObject requiredIcon;

    Dalvatro.ChecklistPlayer checklistPlayer;
    List<string> dropdownOptions = new();

    private readonly string NONE_VAL = "None";
    private string currentStringValue = "";

    public bool isRequired = false;

    public void Init(string id, List<string> _dropdownOptions, string selected, bool interactable, Dalvatro.ChecklistPlayer checklistPlayer)
    {
        currentStringValue = NONE_VAL;
        this.checklistPlayer = checklistPlayer;

        Init(id);

        dropdownOptions = _dropdownOptions.ToList();

        if (string.IsNullOrEmpty(selected))
        {
            dropdownOptions.Insert(0, NONE_VAL);
            dropdown.SetOptions(dropdownOptions);
            currentStringValue = dropdownOptions[0];
        }
        else
        {
            int idx = dropdownOptions.IndexOf(selected);
            // A saved value that is not among the options is shown as the placeholder at index 0,
            // not as an error.
            if (idx == -1)
            {
                dropdownOptions.Insert(0, NONE_VAL);
                idx = 0;
            }

            dropdown.SetOptions(dropdownOptions);
            dropdown.SetValue(idx);
            currentStringValue = dropdownOptions[idx];
        }

        dropdown.SetFocusable(interactable);
        dropdown.OnValueChanged.AddListener(SaveData);
    }

    private void SaveData(int idx)
    {
        string val = dropdownOptions[idx];
        currentStringValue = val;

        // Choosing the placeholder sends nothing to the checklist player; it only updates
        // currentStringValue and raises OnDataChange.
        if (val != NONE_VAL)
        {
            checklistPlayer.AddToChecklistResults(new()
            {
                key = id,
                value = val
            });

            // Example: options [None, A, B] and the user picks index 2 (B). B is recorded, None is
            // removed to give [A, B], and the dropdown is set to index 1 so B stays selected.
            if (dropdownOptions[0] == NONE_VAL)
            {
                dropdownOptions.RemoveAt(0);

                dropdown.SetOptions(dropdownOptions);
                dropdown.SetValue(idx - 1);
            }
        }

        OnDataChange?.Invoke();
    }

    public void SetConstraints(bool required)
    {
        isRequired = required;
        requiredIcon.SetActive(isRequired);
    }

    public override bool IsValid()
    {
        return true;
    }

    public override bool IsFilled()
    {
        // A cell that is not required always counts as filled; a required one needs any value
        // other than the placeholder.
        return !isRequired || (currentStringValue != NONE_VAL);
    }
}
