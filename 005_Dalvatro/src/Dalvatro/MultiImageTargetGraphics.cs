/*
 * Holds an inspector-assigned list of graphics that MultiImageButton tints together; the property
 * returns the array itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dalvatro
{
    public class MultiImageTargetGraphics : MonoBehaviour
    {
        [SerializeField]
        private Graphic[] targetGraphics;

        public Graphic[] GetTargetGraphics
        {
            get
            {
                return targetGraphics;
            } 
        }
    }
}
