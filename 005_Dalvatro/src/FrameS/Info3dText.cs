/*
 * Lets a GameObject carry a serializable record holding a version, an id, a model name and a
 * position.
 */
using UnityEngine;

namespace FrameS
{
    public class Info3dText : MonoBehaviour
    {
        public Info3dTextData data = new Info3dTextData();
    }

    [System.Serializable]
    public class Info3dTextData
    {
        public int version = 0;
        public long id = 0;
        public string modelName;
        public Vector3 position;
    }
}
