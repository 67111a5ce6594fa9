using UnityEngine;
using TMPro;
using Dorlenia;

/// <summary>
/// Marked obsolete; uses of it raise compiler warnings.
/// </summary>
[System.Obsolete("to remove, never implemented...")]
public class PersistencyOptions : MonoBehaviour
{
    public enum PersistencyChoice
    {
        /// <summary>
        /// These values are stored in PlayerPrefs as ints, so renumbering them changes what saved
        /// choices mean.
        /// </summary>
        Never = 0,
        Always = 1,
        ByProcedure = 2
    }

    private const string PREFS_AUDIO_OPTIONS_PERSISTENCY = "persistency";

    [SerializeField]
    private TMP_Text selectedOptionText;
    [SerializeField]
    private GameObject openArrow;
    [SerializeField]
    private GameObject closeArrow;
    [SerializeField]
    private GameObject dropdownContainer;

    private void OnEnable()
    {
        OpenCloseDropdown(false);
        SetSelectedOptionText(GetSavedPersistencyOption());
    }

    public static PersistencyChoice GetSavedPersistencyOption()
    {
        // Returns Always (1) when no value has been saved.
        return (PersistencyChoice) PlayerPrefs.GetInt(PREFS_AUDIO_OPTIONS_PERSISTENCY, 1);
    }

    private void SetSelectedOptionText(PersistencyChoice option)
    {
        // Any stored int outside 0 to 2 is shown as Never.
        selectedOptionText.text = option switch
        {
            PersistencyChoice.Never => "PERSISTENCY_OPTION_NEVER".Translate(),
            PersistencyChoice.Always => "PERSISTENCY_OPTION_ALWAYS".Translate(),
            PersistencyChoice.ByProcedure => "PERSISTENCY_OPTION_BYPROCEDURE".Translate(),
            _ => "PERSISTENCY_OPTION_NEVER".Translate(),
        };
    }

    private void OpenCloseDropdown(bool open)
    {
        openArrow.SetActive(!open);
        closeArrow.SetActive(open);
        dropdownContainer.SetActive(open);
    }

    public void SelectOption(int index)
    {
        var choice = (PersistencyChoice)index;
        SetSelectedOptionText(choice);
        // Stores the raw index with no range check; SetSelectedOptionText then shows an
        // out-of-range value as Never.
        PlayerPrefs.SetInt(PREFS_AUDIO_OPTIONS_PERSISTENCY, index);
        OpenCloseDropdown(false);
    }

    public void ToggleDropdown()
    {
        // Uses activeInHierarchy, so the dropdown reads as closed when a parent is inactive, and a
        // toggle will open it.
        OpenCloseDropdown(!dropdownContainer.activeInHierarchy);
    }
}
