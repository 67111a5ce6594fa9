/*
 * Moves keyboard focus to the next interactable input field when Tab is pressed. It wraps from the
 * last field back to the first and skips fields that are not interactable. The field list is built
 * from a container's direct children or passed in by the caller.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Dalvatro
{
    public class TabBehaviorHandler : MonoBehaviour
    {
        public List<TMP_InputField> inputFieldsList;
        void Update()
        {
            // Nothing happens until one of the Init overloads has supplied a list.
            if (Input.GetKeyDown(KeyCode.Tab) && inputFieldsList != null)
            {
                FocusNextInputField(GetSelectedInputFieldIndex());
            }
        }

        /// <summary>
        /// Only direct children of the container that have a TMP_InputField are collected, in
        /// hierarchy order.
        /// </summary>
        public void Init(Transform fieldContainerRoot)
        {
            if (inputFieldsList == null)
            {
                inputFieldsList = new List<TMP_InputField>();
            }
            else
            {
                inputFieldsList.Clear();
            }
            foreach (Transform child in fieldContainerRoot.transform)
            {
                if (child.gameObject.TryGetComponent(out TMP_InputField input))
                {
                    inputFieldsList.Add(input);
                }
            }
        }

        public void Init(List<TMP_InputField> fieldList)
        {
            // Stores the caller's list itself, so later changes to that list change the Tab order.
            inputFieldsList = fieldList;
        }

        private int GetInputFieldIndex(TMP_InputField inputField)
        {
            return inputFieldsList.IndexOf(inputField);
        }

        private int GetSelectedInputFieldIndex()
        {
            // Uses the first focused field; -1 when none is focused, so Tab then goes to index 0.
            TMP_InputField selectedInput = inputFieldsList.Where(x => x.isFocused).FirstOrDefault();
            if (selectedInput == null)
            {
                return -1;
            }
            return GetInputFieldIndex(selectedInput);
        }

        private void FocusNextInputField(int currentIndex)
        {
            if (inputFieldsList != null && inputFieldsList.Count > 0)
            {
                // Example: with three fields and index 2 focused, next is 3, which wraps to 0.
                int nextIndex = currentIndex + 1;
                if (nextIndex > inputFieldsList.Count - 1)
                {
                    nextIndex = 0;
                }

                int checkedFields = 0;
                // Skips non-interactable fields with wrap-around; after one full round of checks
                // it returns without focusing anything.
                while(!inputFieldsList[nextIndex].interactable)
                {
                    nextIndex++;
                    if (nextIndex > inputFieldsList.Count - 1)
                    {
                        nextIndex = 0;
                    }
                    checkedFields++;
                    if (checkedFields >= inputFieldsList.Count)
                    {
                        return;
                    }
                }        

                // Activating and then selecting the field puts it into edit mode with keyboard
                // focus.
                inputFieldsList[nextIndex].ActivateInputField();
                inputFieldsList[nextIndex].Select();
            }
        }

    }
}
