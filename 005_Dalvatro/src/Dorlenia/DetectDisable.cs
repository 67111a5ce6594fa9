/*
 * Logs this object's name each time the component gets disabled.
 */
using UnityEngine;

namespace Dorlenia
{
    public class DetectDisable : MonoBehaviour
    {





        private void OnDisable()
        {
            Debug.Log("disabling " + name);
        }

    }
}
