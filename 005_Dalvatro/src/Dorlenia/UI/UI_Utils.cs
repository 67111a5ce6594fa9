/*
 * Static helpers for UI controls: turning off keyboard and controller navigation, dropping focus
 * from a Selectable, focusing a legacy or TextMeshPro input field through a DelegateCoroutine, and
 * testing whether an input field holds the EventSystem selection.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorlenia.UI {
    public static class UI_Utils {
        public static void DisableNavigation(Selectable selectable) {
            // Navigation is a struct, so it is copied, changed and assigned back; setting
            // selectable.navigation.mode directly wouldn't compile.
            Navigation nav = selectable.navigation;
            nav.mode = Navigation.Mode.None;
            selectable.navigation = nav;
        }

        public static void RemoveFocus(Selectable selectable) {
            // Switching interactable off and back on drops the current selection from the control
            // while leaving its interactable value unchanged.
            bool v = selectable.interactable;
            selectable.interactable = false;
            selectable.interactable = v;
        }

        public static void SetFocus(InputField inputField) {
            new DelegateCoroutine(() => { 
                inputField.ActivateInputField();
                inputField.Select();
            }, 0 ).Run(false);
        }

        public static void SetFocus(TMP_InputField inputField) {
            new DelegateCoroutine(() => { 
                inputField.ActivateInputField();
                inputField.Select();
            }, 0 ).Run(false);
        }

        public static bool IsAnyInputFieldFocused() {
            if(EventSystem.current == null) {
                return false;
            }

            // Either a legacy InputField or a TextMeshPro field counts as focused; with no
            // EventSystem, none does.
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if(selected!=null && selected.GetComponent<InputField>() != null) {
                return true;
            }
            if(selected != null && selected.GetComponent<TMP_InputField>() != null) {
                return true;
            }

            return false;
        }
    }
}
