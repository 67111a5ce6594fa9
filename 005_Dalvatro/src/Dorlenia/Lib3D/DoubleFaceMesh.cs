/*
 * Makes a mesh visible from both sides by building a second mesh that holds every vertex twice.
 * The copies have negated normals and tangents, and each triangle is repeated on the copies with
 * reversed winding. The doubled mesh is built once, on demand, from the mesh on a MeshFilter or,
 * if there is no MeshFilter, from a SkinnedMeshRenderer. SetDoubleFace then swaps the renderer's
 * shared mesh between the original and the doubled one, and can also refresh a MeshCollider and an
 * OptimizedSubMeshDetector. The original mesh asset is never edited, and OnDestroy puts it back
 * and destroys the doubled mesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Dorlenia.Lib3D
{

    /// <summary>
    /// adds a copy of every face with flipped normals so that both sides of the mesh are visible (original mesh is not modified)
    /// </summary>
    public class DoubleFaceMesh : MonoBehaviour
    {

        /// <summary>
        /// Update polls this until initialisation has run, so it fires once, on the first frame the
        /// component is active and enabled.
        /// </summary>
        [Tooltip("Auto set the mesh as double at first frame\nUse true to emulate older version.")]
        public bool autoSetDoubleAtStart;

        /// <summary>
        /// Read only in Update, and only together with autoSetDoubleAtStart.
        /// </summary>
        [Tooltip("Auto destroy the component when init is done\nUse true to emulate older version.")]
        public bool autoDestroy;


        /// <summary>
        /// true if the mesh is double faced
        /// </summary>
        /// <value>true, if double face</value>
        [HideInInspector]
        public bool isDoubleFace { get; private set; }


        /// <summary>
        /// GenerateDoubleFace sets this even when no mesh was found, so generation is not retried.
        /// </summary>
        bool initDone;
        /// <summary>
        /// originalMesh is the shared mesh captured at generation; it is restored when switching
        /// back and on destroy. doubleMesh is created by this component and destroyed in OnDestroy.
        /// </summary>
        Mesh originalMesh;
        Mesh doubleMesh;

        /// <summary>
        /// updates the double face mesh state
        /// </summary>
        /// <param name="doubleFace"></param>
        public void SetDoubleFace(bool doubleFace = true, bool updateCollider = false)
        {
            // A request that changes nothing is ignored. Switching off before anything was
            // generated also returns, since the renderer still shows its original mesh.
            if (doubleFace == isDoubleFace) return;
            if (!doubleFace && !initDone) return;

            // The doubled mesh is created on the first request to turn it on.
            if (!initDone) GenerateDoubleFace();
            isDoubleFace = doubleFace;
            // A MeshFilter takes priority over a SkinnedMeshRenderer, in the same order
            // GenerateDoubleFace uses.
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter != null)
            {
                if (isDoubleFace)
                {//new mesh
                    meshFilter.sharedMesh = doubleMesh;
                }
                else
                {//original mesh
                    meshFilter.sharedMesh = originalMesh;
                }

                MeshCollider col = GetComponent<MeshCollider>();
                // The collider is changed only when updateCollider is true. It is cleared before
                // the mesh is assigned. In this branch the sub-mesh detector is refreshed only
                // together with the collider, while the skinned branch always refreshes it.
                if (updateCollider && col != null)
                {
                    col.sharedMesh = null;
                    col.sharedMesh = meshFilter.sharedMesh;


                    var subMeshDetector = GetComponent<OptimizedSubMeshDetector>();

                    if (subMeshDetector != null)
                    {
                        subMeshDetector.PrepareSubMeshMapping(true);
                    }
                }
            }
            else
            {
                //test skinned mesh
                SkinnedMeshRenderer skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
                if (skinnedMeshRenderer != null)
                {
                    if (isDoubleFace)
                    {//new mesh
                        skinnedMeshRenderer.sharedMesh = doubleMesh;
                    }
                    else
                    {//original mesh
                        skinnedMeshRenderer.sharedMesh = originalMesh;
                    }

                    var subMeshDetector = GetComponent<OptimizedSubMeshDetector>();

                    if (subMeshDetector != null)
                    {
                        subMeshDetector.PrepareSubMeshMapping(true);
                    }
                }
                else
                {
                    // isDoubleFace has already changed at this point, even though no renderer was
                    // updated.
                    Debug.LogWarning("DoubleFaceMesh require a MeshRenderer or SkinnedMeshRender (" + name);
                }
            }
        }

        /// <summary>
        /// creates a double face mesh. This allows runtime functions to modify mesh dobule face state
        /// </summary>
        public void GenerateDoubleFace()
        {
            if (initDone) return;
            // CreateDoubleMesh returns true whenever a MeshFilter exists, even one without a mesh.
            // The skinned path is therefore tried only on objects with no MeshFilter.
            bool isMesh = CreateDoubleMesh();
            if (!isMesh)
            {
                CreateDoubleSkinnedMesh();
            }
            initDone = true;
        }

        void OnDestroy()
        {
            // Destroying the component, including through autoDestroy in Update, runs this and
            // puts the original mesh back on the renderer.
            if (doubleMesh != null)
            {
                MeshFilter meshFilter = GetComponent<MeshFilter>();
                if (meshFilter != null)
                {
                    meshFilter.sharedMesh = originalMesh;

                    MeshCollider col = GetComponent<MeshCollider>();
                    // The collider is reset only when the doubled mesh was active, because only
                    // then could it be holding the doubled mesh.
                    if (isDoubleFace && col != null)
                    {
                        col.sharedMesh = null;
                        col.sharedMesh = meshFilter.sharedMesh;
                    }
                    Destroy(doubleMesh);
                    doubleMesh = null;
                    return;
                }
                //test skinned mesh
                SkinnedMeshRenderer skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
                if (skinnedMeshRenderer != null)
                {
                    skinnedMeshRenderer.sharedMesh = originalMesh;
                }
                Destroy(doubleMesh);
                doubleMesh = null;
            }
        }

        void Update()
        {
            if (autoSetDoubleAtStart && isActiveAndEnabled && !initDone)
            {
                SetDoubleFace(true);
                if (autoDestroy)
                {
                    Destroy(this);
                }
            }
        }

        bool CreateDoubleMesh()
        {
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                return false;
            }
            originalMesh = meshFilter.sharedMesh;
            if (originalMesh == null)
            {
                Debug.LogWarning("MeshFilter without a Mesh in " + name);
                return true;
            }
            doubleMesh = CreateDoubleFace(originalMesh);
            return true;
        }

        void CreateDoubleSkinnedMesh()
        {
            SkinnedMeshRenderer skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
            if (skinnedMeshRenderer == null)
            {
                return;
            }
            originalMesh = skinnedMeshRenderer.sharedMesh;
            if (originalMesh == null)
            {
                Debug.LogWarning("SkinnedMeshRenderer without a Mesh in " + name);
                return;
            }
            doubleMesh = CreateDoubleFace(originalMesh);
        }

        Mesh CreateDoubleFace(Mesh oldMesh)
        {
            // Indices in the result reach twice the vertex count minus one, so from 32768 vertices
            // upward they pass the 16-bit limit of 65535. For example, 40000 vertices give indices
            // up to 79999 and need UInt32. Otherwise the source mesh's own index format is kept.
            bool useBigIndex32 = oldMesh.vertices.Length >= 32768 || oldMesh.triangles.Length >= 32768;
            List<Vector3> vertices = new List<Vector3>(oldMesh.vertices);
            List<Vector2> uv = new List<Vector2>(oldMesh.uv);
            List<Vector2> uv2 = new List<Vector2>(oldMesh.uv2);
            List<Vector2> uv3 = new List<Vector2>(oldMesh.uv3);
            List<Vector2> uv4 = new List<Vector2>(oldMesh.uv4);
            // Normals and tangents get arrays of double length with the originals in the first
            // half. The second half is filled with negated copies further down. Empty sources give
            // empty arrays.
            Vector3[] newNormals = new Vector3[oldMesh.normals.Length * 2];
            Array.Copy(oldMesh.normals, newNormals, oldMesh.normals.Length);
            Vector4[] newTangents = new Vector4[oldMesh.tangents.Length * 2];
            Array.Copy(oldMesh.tangents, newTangents, oldMesh.tangents.Length);
            List<Color32> colors32 = new List<Color32>(oldMesh.colors32);
            List<BoneWeight> bones = new List<BoneWeight>(oldMesh.boneWeights);

            List<List<int>> oldTriangles = new List<List<int>>(oldMesh.subMeshCount);
            List<int> tmpSubTriangles = new List<int>();

            // Each sub-mesh's index list is stored twice in a row, and the second copy is
            // overwritten with flipped triangles later. GetTriangles refills the shared temporary
            // list on each pass.
            for (int subMeshIndex = 0; subMeshIndex < oldMesh.subMeshCount; subMeshIndex++)
            {
                oldMesh.GetTriangles(tmpSubTriangles, subMeshIndex);
                List<int> resultSubTriangles = new List<int>(tmpSubTriangles.Count * 2);
                resultSubTriangles.AddRange(tmpSubTriangles); //original
                resultSubTriangles.AddRange(tmpSubTriangles); //reverse face
                oldTriangles.Add(resultSubTriangles);
            }
            // Appending the attributes a second time places the back-face copy of original vertex
            // v at index v + vertexLength.
            vertices.AddRange(oldMesh.vertices);
            uv.AddRange(oldMesh.uv);
            uv2.AddRange(oldMesh.uv2);
            uv3.AddRange(oldMesh.uv3);
            uv4.AddRange(oldMesh.uv4);
            colors32.AddRange(oldMesh.colors32);
            bones.AddRange(oldMesh.boneWeights);


            int normalLength = oldMesh.normals.Length;
            for (int i = 0; i < normalLength; i++) newNormals[normalLength + i] = -newNormals[i];
            int tangentsLength = oldMesh.tangents.Length;
            // Tangents are negated in all four components.
            for (int i = 0; i < tangentsLength; i++) newTangents[tangentsLength + i] = -newTangents[i];
            int vertexLength = oldMesh.vertices.Length;


            for (int subMeshIndex = 0; subMeshIndex < oldTriangles.Count; subMeshIndex++)
            {
                List<int> curTriangles = oldTriangles[subMeshIndex];
                // Each list holds the original indices twice, so Count / 6 is the original
                // triangle count. Example: one triangle (0,1,2) on a 3-vertex mesh gives
                // [0,1,2,0,1,2] and doubleSize 1. The second half becomes [3,5,4]: the copied
                // vertices with v2 and v3 swapped, which reverses the winding and so the visible
                // side.
                int doubleSize = curTriangles.Count / 6;
                for (int i = 0; i < doubleSize; i++)
                {
                    int v1 = curTriangles[i * 3];
                    int v2 = curTriangles[i * 3 + 1];
                    int v3 = curTriangles[i * 3 + 2];

                    curTriangles[doubleSize * 3 + i * 3] = vertexLength + v1;
                    curTriangles[doubleSize * 3 + i * 3 + 1] = vertexLength + v3;
                    curTriangles[doubleSize * 3 + i * 3 + 2] = vertexLength + v2;
                }
            }

            // Instantiate makes a new mesh object and Clear empties its geometry. The index format
            // is set before any indices are assigned, so 32-bit values are accepted.
            Mesh mesh = Instantiate(oldMesh);
            mesh.Clear();
            mesh.indexFormat = useBigIndex32 ? UnityEngine.Rendering.IndexFormat.UInt32 : oldMesh.indexFormat;
            mesh.subMeshCount = oldMesh.subMeshCount;
            mesh.name = oldMesh.name + "_DoubleFace";

            // Vertices are assigned first because Unity checks the other vertex arrays and the
            // triangle indices against the vertex count. Optional channels that were empty on the
            // source are left unset.
            mesh.vertices = vertices.ToArray();
            mesh.uv = uv.ToArray();
            if (uv2.Count > 0)
            {
                mesh.uv2 = uv2.ToArray();
            }
            if (uv3.Count > 0)
            {
                mesh.uv3 = uv3.ToArray();
            }
            if (uv4.Count > 0)
            {
                mesh.uv4 = uv4.ToArray();
            }
            if (colors32.Count > 0)
            {
                mesh.colors32 = colors32.ToArray();
            }
            if (bones.Count > 0)
            {
                mesh.boneWeights = bones.ToArray();
            }
            mesh.normals = newNormals;
            if (newTangents.Length > 0)
            {
                mesh.tangents = newTangents;
            }
            for (int i = 0; i < oldTriangles.Count; i++)
            {
                mesh.SetTriangles(oldTriangles[i], i);
            }
            // Passing false keeps the mesh data readable from scripts after the upload.
            mesh.UploadMeshData(false);
            return mesh;
        }
    }
}
