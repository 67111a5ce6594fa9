/*
 * Confirms the linked popup when an edit ends with Return held, so Enter in the field acts as OK.
 * Other ways of ending the edit do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UI = Dorlenia.UI;

namespace Dalvatro
{
    public class EditAIPopup : MonoBehaviour
    {
        [SerializeField]
        private UI.PopupInstance popupInstance;
        
        public void OnEndEdit(string value)
        {
            if (Input.GetKey(KeyCode.Return))
            {
                if(popupInstance != null)
                {
                    popupInstance.Ok();
                }
            }
        }
    }
}
