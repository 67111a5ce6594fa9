// Stand-in for the Unity engine's meshes and renderers: geometry and materials are kept; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public struct BoneWeight { }

    public sealed class Mesh : Object
    {
        readonly List<int[]> submeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector2[] uv3 { get; set; } = new Vector2[0];
        public Vector2[] uv4 { get; set; } = new Vector2[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public int vertexCount => vertices.Length;

        public int subMeshCount
        {
            get => submeshes.Count;
            set { while (submeshes.Count < value) submeshes.Add(new int[0]); if (value < submeshes.Count) submeshes.RemoveRange(value, submeshes.Count - value); }
        }

        public int[] triangles
        {
            get => submeshes.SelectMany(s => s).ToArray();
            set { submeshes.Clear(); submeshes.Add((int[])value.Clone()); RecalculateBounds(); }
        }

        public int[] GetTriangles(int submesh) => (int[])submeshes[submesh].Clone();
        public void GetTriangles(List<int> triangles, int submesh) { triangles.Clear(); triangles.AddRange(submeshes[submesh]); }
        // As in the engine, setting triangles recalculates the bounds.
        public void SetTriangles(int[] tris, int submesh) { submeshes[submesh] = (int[])tris.Clone(); RecalculateBounds(); }
        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh);

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void Clear()
        {
            vertices = new Vector3[0]; normals = new Vector3[0]; tangents = new Vector4[0]; boneWeights = new BoneWeight[0];
            uv = uv2 = uv3 = uv4 = new Vector2[0]; colors32 = new Color32[0];
            submeshes.Clear(); submeshes.Add(new int[0]);
            bounds = new Bounds();
        }

        public void UploadMeshData(bool markNoLongerReadable) { }
    }

    public sealed class MeshFilter : Component
    {
        Mesh meshValue;

        public Mesh sharedMesh { get; set; }

        /// <summary>As in the engine, the first read makes the filter's own copy of a shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && meshValue != sharedMesh) { meshValue = Copy(sharedMesh, sharedMesh.name + " Instance"); sharedMesh = meshValue; }
                return sharedMesh;
            }
            set { sharedMesh = meshValue = value; }
        }

        /// <summary>A new mesh with the geometry of m (as a filter's own copy or as Instantiate makes it).</summary>
        internal static Mesh Copy(Mesh m, string name)
        {
            var copy = new Mesh { name = name, vertices = m.vertices, normals = m.normals, tangents = m.tangents, uv = m.uv, uv2 = m.uv2, uv3 = m.uv3, uv4 = m.uv4, colors32 = m.colors32, boneWeights = m.boneWeights, indexFormat = m.indexFormat, bounds = m.bounds, subMeshCount = m.subMeshCount };
            for (int i = 0; i < m.subMeshCount; i++) copy.SetTriangles(m.GetTriangles(i), i);
            return copy;
        }
    }

    public class Renderer : Component
    {
        Material[] materialsValue = new Material[0];
        bool instanced;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial { get => materialsValue.Length > 0 ? materialsValue[0] : null; set => sharedMaterials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])materialsValue.Clone(); set { materialsValue = (Material[])value.Clone(); instanced = false; } }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(materialsValue); }

        /// <summary>As in the engine, the first read gives the renderer its own copies of the shared materials.</summary>
        public Material material
        {
            get
            {
                if (!instanced) { materialsValue = materialsValue.Select(m => m == null ? null : new Material(m)).ToArray(); instanced = true; }
                return materialsValue.FirstOrDefault();
            }
            set => sharedMaterial = value;
        }

        /// <summary>The world-space box around the drawn mesh.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = this is SkinnedMeshRenderer skinned ? skinned.sharedMesh : GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                return WorldBounds(transform, mesh.bounds);
            }
        }

        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            var world = new Bounds(t.TransformPoint(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                world.Encapsulate(t.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return world;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        public void BakeMesh(Mesh mesh) => BakeMesh(mesh, false);

        /// <summary>Nothing is skinned: the baked mesh is the shared one's rest pose.</summary>
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            mesh.Clear();
            if (sharedMesh == null) return;
            mesh.vertices = sharedMesh.vertices; mesh.normals = sharedMesh.normals; mesh.uv = sharedMesh.uv;
            mesh.triangles = sharedMesh.triangles;
        }
    }
}
