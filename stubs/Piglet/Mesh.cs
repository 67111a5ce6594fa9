// Stand-in for the Unity engine's Mesh, MeshFilter and MeshRenderer: only what the glTF importer sets (the engine stand-in holds the full types).
namespace UnityEngine
{
    public class Mesh : Object
    {
        int[][] triangles = new int[1][];

        public Vector3[] vertices { get; set; }
        public Vector3[] normals { get; set; }
        public Vector2[] uv { get; set; }
        public int subMeshCount { get => triangles.Length; set => System.Array.Resize(ref triangles, value); }
        public void SetTriangles(int[] triangles, int submesh) => this.triangles[submesh] = triangles;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials { get; set; }
    }

    public class MeshRenderer : Renderer { }
}
