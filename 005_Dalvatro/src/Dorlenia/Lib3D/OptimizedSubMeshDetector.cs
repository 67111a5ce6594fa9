using System.Collections.Generic;
using UnityEngine;

namespace Dorlenia.Lib3D
{
    /// <summary>
    /// Maps a raycast triangle index to its submesh from the submeshes' triangle counts, read once
    /// from the mesh of the MeshFilter or SkinnedMeshRenderer beside it.
    /// </summary>
    public class OptimizedSubMeshDetector : MonoBehaviour
    {
        // first triangle index of each submesh
        private int[] subMeshStarts;

        public void PrepareSubMeshMapping(bool force)
        {
            if (subMeshStarts != null && !force)
                return;

            MeshFilter filter = GetComponent<MeshFilter>();
            SkinnedMeshRenderer skinned = GetComponent<SkinnedMeshRenderer>();
            Mesh mesh = filter != null ? filter.sharedMesh : skinned != null ? skinned.sharedMesh : null;
            if (mesh == null)
            {
                subMeshStarts = new int[0];
                return;
            }

            subMeshStarts = new int[mesh.subMeshCount];
            List<int> indices = new List<int>();
            int start = 0;
            for (int i = 0; i < mesh.subMeshCount; i++)
            {
                subMeshStarts[i] = start;
                mesh.GetTriangles(indices, i);
                start += indices.Count / 3;
            }
        }

        /// <summary>
        /// 0 when the mesh has no submesh data.
        /// </summary>
        public int FindSubMeshFromTriangleIndex(int triangleIndex)
        {
            PrepareSubMeshMapping(false);
            for (int i = subMeshStarts.Length - 1; i > 0; i--)
            {
                if (triangleIndex >= subMeshStarts[i])
                    return i;
            }
            return 0;
        }
    }
}
