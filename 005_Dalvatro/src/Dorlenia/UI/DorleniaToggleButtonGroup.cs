/*
 * Radio-style group of checkboxes: one per entry in filterOptions, with exactly one on at a time,
 * its index exposed as selectedOption and reported through OnSelectionChanged. Init creates or
 * reuses the checkboxes and routes their value changes to OnChangeSelection, which applies the
 * single selection through UpdateUI. Clear destroys the checkboxes and resets the state so the
 * next Init builds them again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using Zallevel;
using Dalvatro;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Dorlenia.UI;

namespace Dorlenia.UI
{
    public class DorleniaToggleButtonGroup : MonoBehaviour
    {
        [SerializeField]
        private List<string> filterOptions = new List<string>();
        [SerializeField]
        private Transform container;
        public List<AbstractDorleniaCheckbox> toggleButtons = new List<AbstractDorleniaCheckbox>();
        [SerializeField]
        private AbstractDorleniaCheckbox toggleButtonPrefab;

        public UnityEngine.Events.UnityEvent<int> OnSelectionChanged;

        private bool initDone = false;
        public int selectedOption { get; private set; }

        #region UNITY
        private void Awake() => Init();

        private void OnDestroy() => Clear();

        #endregion

        /// <summary>
        /// Runs from Awake and from SetSelectedOption, guarded by initDone so listeners are added
        /// only once. Checkboxes are instantiated from the prefab only when the list count differs
        /// from filterOptions, so a list already matching the options is reused as it is. The
        /// starting selection is applied without raising OnSelectionChanged.
        /// </summary>
        private void Init()
        {
            if (initDone)
                return;

            if (filterOptions.Count != toggleButtons.Count)
                for (int i = 0; i < filterOptions.Count; i++)
                {
                    var toggleButton = Instantiate(toggleButtonPrefab, container);
                    toggleButtons.Add(toggleButton);
                    toggleButton.Text = filterOptions[i];
                }

            for (int i = 0; i < filterOptions.Count; i++)
            {
                // Copy of i for the lambda; capturing i itself would give every listener the
                // loop's final value.
                int index = i;
                toggleButtons[i].OnCheckboxValueChanged.AddListener((isOn)=>OnChangeSelection(index, isOn, false));
            }

            OnChangeSelection(selectedOption, true, true);

            initDone = true;
        }

        /// <summary>
        /// Clear options and reset selection to 0 if needed
        /// </summary>
        public void Clear()
        {
            foreach (var child in toggleButtons)
            {
                Destroy(child.gameObject);
            }
            toggleButtons.Clear();

            selectedOption = 0;
            initDone = false;
        }

        /// <summary>
        /// An out-of-range index logs an error and falls back to option 0 without notifying,
        /// leaving selectedOption at 0; for example index 5 with three options ends on option 0.
        /// </summary>
        public void SetSelectedOption (int optionIndex, bool withoutNotify=false)
        {
            Init();
            if (optionIndex >= 0 && optionIndex < toggleButtons.Count)
            {
                selectedOption = optionIndex;
                OnChangeSelection(selectedOption, true, withoutNotify);
            }
            else
            {
                Debug.LogError($"Index {optionIndex} not valid, options count: {toggleButtons.Count}");
                OnChangeSelection(0, true, true);
            }
        }

        public void ShowHideOption (int optionIndex, bool show)
        {
            // index 0 is not hidable
            if (optionIndex > 0 && optionIndex < toggleButtons.Count)
                toggleButtons[optionIndex].gameObject.SetActive(show);
        }

        #region PRIVATE AREA
        /// <summary>
        /// A false value from any option only forces the current selection back on and returns, so
        /// clicking the option that is already on leaves it on and raises no event.
        /// </summary>
        private void OnChangeSelection(int indexSelected, bool isOn, bool withoutNotify=false)
        {
            if (!isOn)
            {
                // isOn follows IsOn from prev option when click on OFF one
                toggleButtons[selectedOption].IsOn = true;
                return;
            }

            selectedOption = indexSelected;
            UpdateUI();

            if (!withoutNotify)
                OnSelectionChanged.Invoke(selectedOption);
        }

        private void UpdateUI ()
        {
            // The selected checkbox is switched on before the others are switched off.
            toggleButtons[selectedOption].IsOn = true;

            for (int i = 0; i < toggleButtons.Count; i++)
            {
                if (i != selectedOption)
                    toggleButtons[i].IsOn = false;
            }
        }
        #endregion
    }
}
