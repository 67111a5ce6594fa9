/*
 * Opens and closes its TMP dropdown once at startup, then hides the panel at the end of the first
 * frame. While the panel is shown, the round image's two lower corners are squared; while it is
 * hidden, they are rounded.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using Dorlenia.UI;

namespace Dalvatro
{

    public class CustomDropdownPanel : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown dropdown;
        [SerializeField] private UIRoundRectangle roundImage;

        private IEnumerator Start()
        {
            // Opens and immediately closes the dropdown once, before the panel is first hidden.
            dropdown.Show();
            dropdown.Hide();
            // Hiding waits until the end of the first frame, so the panel is active for that whole
            // frame.
            yield return new WaitForEndOfFrame();
            ShowPanel(false);
        }


        public void ShowPanel(bool value)
        {
            gameObject.SetActive(value);
            roundImage.roundDLCorner = !value;
            roundImage.roundDRCorner = !value;
        }


        public void TogglePanel()
        {
            ShowPanel(!gameObject.activeInHierarchy);
        }

    }
}
