/*
 * Builds a box from six DynamicQuad children and keeps them sized and placed from one Vector3
 * size. The base sits on the local origin and y runs up to the top face. The per-axis floats
 * sizeX, sizeY and sizeZ edit that same size: each handler writes its axis into size, and the
 * change to size runs UpdateSize. UpdateSize repositions the faces, refreshes bounds and writes
 * the three floats back under a guard flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorlenia.Lib3D
{
    public class DynamicBox : MonoBehaviour {

        /// <summary>
        /// True only while UpdateSize writes the per-axis values back, so their handlers return
        /// early instead of assigning size again and re-entering UpdateSize.
        /// </summary>
        bool updatingVector = false;
        public NotifyParam<Vector3> size = new NotifyParam<Vector3>(Vector3.one);

        public NotifyParam<float> sizeX = new NotifyParam<float>(1.0f);
        public NotifyParam<float> sizeY = new NotifyParam<float>(1.0f);
        public NotifyParam<float> sizeZ = new NotifyParam<float>(1.0f);

        public Material defaultMaterial;

        List<DynamicQuad> faces = new List<DynamicQuad>(NUM_FACES);
        Bounds _bounds;
        public Bounds bounds { get { return _bounds; } }

        #region private methods

        /// <summary>
        /// Index order of faces; Awake creates them in this order, so each value doubles as a list
        /// index.
        /// </summary>
        enum FaceOrder { forward = 0, back, right, left, up, down}

        const int NUM_FACES = 6;

        void Awake () {
            for (int i=0; i<NUM_FACES; ++i)
            {
                GameObject subobj = new GameObject("side_" + ((FaceOrder)i).ToString());
                subobj.transform.parent = transform;
                // AddComponent runs the quad's Awake at once, so its MeshRenderer exists before
                // SetMaterial. defaultMaterial must be assigned before this Awake to take effect.
                DynamicQuad face = subobj.AddComponent<DynamicQuad>();
                if (defaultMaterial != null)
                {
                    face.SetMaterial(defaultMaterial);
                }
                faces.Add(face);
            }
            // LookAt aims at a world point; the new child still sits at the world origin here, so
            // each face turns to look along that world axis.
            faces[(int)FaceOrder.forward].transform.LookAt(Vector3.forward);
            faces[(int)FaceOrder.back].transform.LookAt(Vector3.back);
            faces[(int)FaceOrder.right].transform.LookAt(Vector3.right);
            faces[(int)FaceOrder.left].transform.LookAt(Vector3.left);
            faces[(int)FaceOrder.up].transform.LookAt(Vector3.up);
            faces[(int)FaceOrder.down].transform.LookAt(Vector3.down);

            _bounds.center = Vector3.zero;
            // Runs before the handlers are attached, so any sizeX, sizeY or sizeZ values set in
            // the inspector are overwritten from size.
            UpdateSize();

            size.valueChanged += UpdateSize;

            sizeX.valueChanged += () =>
            {
                if (updatingVector) return;
                var s = size.Value;
                s.x = sizeX.Value;
                size.Value = s;
            };

            sizeY.valueChanged += () =>
            {
                if (updatingVector) return;
                var s = size.Value;
                s.y = sizeY.Value;
                size.Value = s;
            };

            sizeZ.valueChanged += () =>
            {
                if (updatingVector) return;
                var s = size.Value;
                s.z = sizeZ.Value;
                size.Value = s;
            };

        }

        /// <summary>
        /// Example: size (2, 4, 6) gives 2x4 forward and back quads at z = 3 and z = -3, and 6x4
        /// side quads at x = 1 and x = -1. The 2x6 top and bottom quads sit at y = 4 and y = 0, and
        /// bounds are centred at (0, 2, 0).
        /// </summary>
        void UpdateSize()
        {
            faces[(int)FaceOrder.forward].size.Value = new Vector2(size.Value.x, size.Value.y);
            faces[(int)FaceOrder.back].size.Value = new Vector2(size.Value.x, size.Value.y);

            faces[(int)FaceOrder.forward].transform.localPosition = new Vector3(0, size.Value.y / 2, size.Value.z / 2);
            faces[(int)FaceOrder.back].transform.localPosition    = new Vector3(0, size.Value.y / 2, -size.Value.z / 2);

            faces[(int)FaceOrder.right].size.Value = new Vector2(size.Value.z, size.Value.y);
            faces[(int)FaceOrder.left].size.Value = new Vector2(size.Value.z, size.Value.y);

            faces[(int)FaceOrder.right].transform.localPosition = new Vector3(size.Value.x / 2, size.Value.y / 2, 0);
            faces[(int)FaceOrder.left].transform.localPosition   = new Vector3(-size.Value.x / 2, size.Value.y / 2, 0);

            faces[(int)FaceOrder.up].size.Value = new Vector2(size.Value.x, size.Value.z);
            faces[(int)FaceOrder.down].size.Value = new Vector2(size.Value.x, size.Value.z);

            faces[(int)FaceOrder.up].transform.localPosition    = new Vector3(0, size.Value.y, 0);
            faces[(int)FaceOrder.down].transform.localPosition = new Vector3(0, 0, 0);

            _bounds.size = size.Value;
            _bounds.center = new Vector3(0.0f, size.Value.y * 0.5f, 0.0f);

            updatingVector = true;
            sizeX.Value = size.Value.x;
            sizeY.Value = size.Value.y;
            sizeZ.Value = size.Value.z;
            updatingVector = false;
        }
    }
    #endregion
}
