/*
 * Hides its GameObject when the left mouse button is released outside its rect, unless the editor
 * topbar's CloseDropdown reports that it handled the close.
 */
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{

    public class DropdownCloser : MonoBehaviour
    {
        void Update()
        {
            if (Input.GetMouseButtonUp(0) && gameObject.activeInHierarchy)
            {
                if (!RectTransformUtility.RectangleContainsScreenPoint(gameObject.transform as RectTransform, Input.mousePosition))
                {
                    // When CloseDropdown returns true, the topbar has handled it and this object
                    // is not deactivated here.
                    if (SingleAccessPoint<EditorTopbar>.instance.CloseDropdown(gameObject))
                        return;

                    gameObject.SetActive(false);
                }
            }
        }
    }
}
