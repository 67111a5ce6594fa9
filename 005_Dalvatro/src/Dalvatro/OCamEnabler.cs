/*
 * Each frame, turns off keyboard movement of the assigned orbit camera while a legacy UI or
 * TextMesh Pro input field is selected, so typing into a field doesn't move the camera.
 */
using Dorlenia.Lib3D;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dalvatro
{
    public class OCamEnabler : MonoBehaviour
    {
        [SerializeField] private GestureOrbitCam orbitCam;
        
        
        void Update()
        {
            if (orbitCam != null)
                orbitCam.enableMoveWithKeys = !IsFieldFocused();
        }

        private bool IsFieldFocused()
        {
            // Needs an active EventSystem in the scene, because EventSystem.current is read
            // without a null check.
            GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
            return selectedObject != null &&
                   (selectedObject.GetComponent<InputField>() != null ||
                    selectedObject.GetComponent<TMPro.TMP_InputField>() != null);
        }
    }
}
