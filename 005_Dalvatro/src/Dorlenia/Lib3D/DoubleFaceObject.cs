/*
 * Gives a whole hierarchy one switch for double-faced rendering. Awake attaches a DoubleFaceMesh
 * wherever a MeshRenderer or SkinnedMeshRenderer is found, and SetDoubleFace records the state and
 * forwards it to each of them. Start applies beginDoubleFace only after every Awake has run.
 */
using UnityEngine;
using Dorlenia.ExtendGameObjects;

namespace Dorlenia.Lib3D
{
    public class DoubleFaceObject : MonoBehaviour
    {
        public bool beginDoubleFace = false;

        [field: HideInInspector]
        public bool isDoubleFace { get; private set; }

        void Awake()
        {
            // add double face control to any children with mesh renderer or skin mesh renderer
            gameObject.RecursiveAddComponent<DoubleFaceMesh, MeshRenderer>();
            gameObject.RecursiveAddComponent<DoubleFaceMesh, SkinnedMeshRenderer>();
        }

        void Start()
        {
            if (beginDoubleFace)
            {
                SetDoubleFace(true);
            }
        }

        public void SetDoubleFace(bool doubleFace)
        {
            isDoubleFace = doubleFace;
            gameObject.RecursiveCallbackOnComponent<DoubleFaceMesh>(x => x.SetDoubleFace(doubleFace));
        }

    }
}
