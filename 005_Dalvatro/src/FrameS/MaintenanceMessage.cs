/*
 * On start, shows the maintenance object with UserManager's message when there is one; otherwise
 * the object stays as the scene set it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;

namespace FrameS
{
    public class MaintenanceMessage : MonoBehaviour
    {
        public GameObject maintenanceObj;
        public TMP_Text maintenaceText;

        void Start()
        {
            if( !string.IsNullOrEmpty( UserManager.instance.maintenanceMessage ) )
            {
                maintenanceObj.SetActive( true );
                maintenaceText.text = UserManager.instance.maintenanceMessage;
            }
        }
    }
}
