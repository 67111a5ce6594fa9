/*
 * Gathers every OrbitCamStatus under this object, including inactive ones, switches them all off
 * in Awake, and then steps an index through them in a loop. GetNextCamera and GetPrevCamera only
 * move the index and return the chosen component; they do not activate it.
 */
using UnityEngine;

namespace Dorlenia.Lib3D
{
    public class MultiCamManager : MonoBehaviour
    {
        OrbitCamStatus[] allCameras = new OrbitCamStatus[0];
        /// <summary>
        /// -1 marks an empty camera list.
        /// </summary>
        int currentCameraIdx = -1;

        [Header("EDITOR only parameters")]
        public OrbitCamStatus.Mode newCamMode = OrbitCamStatus.Mode.Fixed;
        public Vector3 newCamTargetOffset = new Vector3(0, 2, 0);

        void Awake()
        {
            allCameras = GetComponentsInChildren<OrbitCamStatus>(true);

            foreach (var cam in allCameras)
            {
                Component c = cam;
                var cc = c.GetComponent<Camera>();
                if (cc != null)
                {
                    // Each camera is turned off so that none renders until it is chosen.
                    cc.enabled = false;
                }
                c.gameObject.SetActive(false);
            }

            if (allCameras.Length != 0)
            {
                currentCameraIdx = 0;
            }
            else
            {
                currentCameraIdx = -1;
            }
        }

        public OrbitCamStatus GetCurrentCamera()
        {
            if (currentCameraIdx >= 0 && currentCameraIdx < allCameras.Length)
                return allCameras[currentCameraIdx];
            return null;
        }

        public OrbitCamStatus GetNextCamera()
        {
            currentCameraIdx++;
            // Wraps past the end to the first camera. With an empty list the index becomes 0 and
            // GetCurrentCamera returns null; GetPrevCamera likewise ends at -1 and returns null.
            if (currentCameraIdx >= allCameras.Length)
            {
                currentCameraIdx = 0;
            }
            return GetCurrentCamera();
        }

        public OrbitCamStatus GetPrevCamera()
        {
            currentCameraIdx--;
            if (currentCameraIdx < 0)
            {
                currentCameraIdx = allCameras.Length - 1;
            }
            return GetCurrentCamera();
        }
    }

}
