/*
 * Generates a single rectangle mesh of adjustable size in the local XY plane, centred on the
 * origin and facing +Z. It keeps its MeshFilter, renderer and any MeshCollider in step with that
 * mesh. Awake adds the filter and renderer and builds the full mesh once; each later change to
 * size rewrites only vertices and UVs. The mesh is created and destroyed by this component.
 */
using UnityEngine;

namespace Dorlenia.Lib3D
{
    public class DynamicQuad : MonoBehaviour {

        public NotifyParam<Vector2> size = new NotifyParam<Vector2>(Vector2.one);

        public Material defaultMaterial;

        Vector3[] vertices = new Vector3[4];
        Vector2[] uv = new Vector2[4];
        Vector3[] normals = new Vector3[4];
        /// <summary>
        /// Two triangles over the four corners; the layout never changes, so it is uploaded only on
        /// the first commit.
        /// </summary>
        int[] triangles = new int[]{0,1,2,  0,2,3};

        Mesh mesh;

        #region private methods

        void Awake()
        {
            var filter = gameObject.AddComponent<MeshFilter>();
            var renderer = gameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = defaultMaterial;
            renderer.enabled = isActiveAndEnabled;

            mesh = new Mesh();
            filter.sharedMesh = mesh;

            for (int i = 0; i < normals.Length; ++i)
            {
                normals[i] = new Vector3(0, 0, 1);
            }

            SetVertices();
            CommitMesh(true);

            size.valueChanged += () => { SetVertices(); CommitMesh(false); };
        }

        void OnEnable()
        {
            var renderer = GetComponent<MeshRenderer>();
            if (renderer != null)
            {
                renderer.enabled = true;
            }
        }

        void OnDisable()
        {
            var renderer = GetComponent<MeshRenderer>();
            if (renderer != null)
            {
                renderer.enabled = false;
            }
        }

        /// <summary>
        /// The Mesh was created in code, so it is released here explicitly after being detached
        /// from the filter and the collider.
        /// </summary>
        void OnDestroy()
        {
            if (mesh != null)
            {
                var filter = gameObject.GetComponent<MeshFilter>();
                if (filter != null)
                {
                    filter.sharedMesh = null;
                }

                var collider = GetComponent<MeshCollider>();
                if (collider != null)
                {
                    collider.sharedMesh = null;
                }
                
                Destroy(mesh);
                mesh = null;
            }
        }

        public void SetMaterial( Material newMat)
        {
            MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
            mr.sharedMaterial = newMat;
        }

        void SetVertices()
        {
            vertices[0] = new Vector3( size.Value.x/2,  size.Value.y / 2, 0);
            vertices[1] = new Vector3(-size.Value.x/2,  size.Value.y / 2, 0);
            vertices[2] = new Vector3(-size.Value.x/2, -size.Value.y / 2, 0);
            vertices[3] = new Vector3( size.Value.x/2, -size.Value.y / 2, 0);

            // u runs from 0 to the width/height ratio while v runs from 0 to 1, so the texture
            // repeats along the width: size (4, 2) gives r = 2. A height of 0 makes r infinite, or
            // NaN if the width is also 0.
            float r = size.Value.x / size.Value.y;
            uv[0] = new Vector2(0, 1);
            uv[1] = new Vector2(r, 1);
            uv[2] = new Vector2(r, 0);
            uv[3] = new Vector2(0, 0);
        }

        /// <summary>
        /// all is true only from Awake; afterwards the vertex count stays at four, so the normals
        /// and triangles already set can be kept.
        /// </summary>
        void CommitMesh(bool all)
        {
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.uv2 = uv;
            if (all)
            {
                mesh.normals = normals;
                mesh.triangles = triangles;
            }
            mesh.RecalculateBounds();
            mesh.UploadMeshData(false);
            var collider = GetComponent<MeshCollider>();
            if (collider != null)
            {
                // Clearing and reassigning sharedMesh makes the collider pick up the changed
                // vertices.
                collider.sharedMesh = null;
                collider.sharedMesh = mesh;
            }
        }

        #endregion
    }
}
