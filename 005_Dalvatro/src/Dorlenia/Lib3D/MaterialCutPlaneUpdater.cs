/*
 * Publishes this object's world position and a world-space normal as global shader vectors every
 * frame, in the editor too, for any shader that reads _CutPlaneCenter and _CutPlaneNormal.
 */
using UnityEngine;

namespace Dorlenia.Lib3D
{
    [ExecuteInEditMode]
    public class MaterialCutPlaneUpdater : MonoBehaviour
    {
        public Vector3 localNormal = Vector3.forward;
        public bool enableRadius;
        [ConditionalHide("enableRadius", true)]
        public float radiusScale = 0.7071f; // should be sqrt(2)/2

        void LateUpdate()
        {
            // faceNormal holds this transform's world position, used as the plane centre.
            var faceNormal = transform.position;
            Vector3 planeNormal = transform.TransformDirection(localNormal);
            if (enableRadius)
            {
                Vector4 cutPlaneCenter = new Vector4();
                cutPlaneCenter.x = faceNormal.x;
                cutPlaneCenter.y = faceNormal.y;
                cutPlaneCenter.z = faceNormal.z;
                // w carries a radius: x scale times radiusScale, e.g. scale 2 gives about 1.414.
                cutPlaneCenter.w = transform.lossyScale.x * radiusScale;
                Shader.SetGlobalVector("_CutPlaneCenter", cutPlaneCenter);
            }
            else
            {
                // Passed as a Vector3, so w becomes 0.
                Shader.SetGlobalVector("_CutPlaneCenter", faceNormal);
            }
            Shader.SetGlobalVector("_CutPlaneNormal", planeNormal);

        }




    }
}
