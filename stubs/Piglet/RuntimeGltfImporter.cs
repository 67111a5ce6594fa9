// Stand-in for Piglet's runtime glTF importer: SharpGLTF reads the file; its nodes become GameObjects with MeshFilter/Mesh and MeshRenderer, one named material per primitive;
// its animations become clips of a legacy Animation on the model's root, each under the animation's name and as long as it (the clips move nothing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharpGLTF.Schema2;
using UnityEngine;
using GltfMesh = SharpGLTF.Schema2.Mesh;
using GltfMaterial = SharpGLTF.Schema2.Material;
using Mesh = UnityEngine.Mesh;
using Material = UnityEngine.Material;
using GltfAnimation = SharpGLTF.Schema2.Animation;

namespace Piglet
{
    public class GltfImportOptions
    {
        public bool CreateMipmaps;
        /// <summary>The stand-in reads no textures: a material keeps its name and base colour either way.</summary>
        public bool ImportMaterials = true;
        public bool ShowModelAfterImport = true;
        /// <summary>Turns the materials' linear base colour factors into gamma space.</summary>
        public bool ConvertColorFactorToGamma;
    }

    /// <summary>The import, one step each MoveNext; its callbacks report progress, the model or the exception.</summary>
    public class GltfImportTask
    {
        readonly IEnumerator steps;

        public event Action<GameObject> OnCompleted;
        public event Action<GltfImportStep, int, int> OnProgress;
        public event Action OnAborted;
        public event Action<Exception> OnException;
        public bool RethrowExceptionAfterCallbacks = true;

        internal GltfImportTask(string path, GltfImportOptions options) { steps = Import(path, options); }

        public bool MoveNext()
        {
            try { return steps.MoveNext(); }
            catch (Exception e)
            {
                OnException?.Invoke(e);
                if (RethrowExceptionAfterCallbacks) throw;
                return false;
            }
        }

        IEnumerator Import(string path, GltfImportOptions options)
        {
            ModelRoot model = ModelRoot.Load(path);
            OnProgress?.Invoke(GltfImportStep.Read, 1, 1);
            yield return null;

            var materials = new Dictionary<GltfMaterial, Material>();
            var meshes = new Dictionary<GltfMesh, (Mesh, Material[])>();
            int done = 0;
            foreach (GltfMesh gltfMesh in model.LogicalMeshes)
            {
                meshes[gltfMesh] = (ReadMesh(gltfMesh), gltfMesh.Primitives.Select(p => ReadMaterial(p.Material, materials, options)).ToArray());
                OnProgress?.Invoke(GltfImportStep.Mesh, ++done, model.LogicalMeshes.Count);
                yield return null;
            }

            var root = new GameObject(System.IO.Path.GetFileNameWithoutExtension(path));
            root.SetActive(false);
            done = 0;
            foreach (Node node in model.DefaultScene?.VisualChildren ?? model.LogicalNodes.Where(n => n.VisualParent == null))
                AddNode(node, root.transform, meshes, ref done);
            OnProgress?.Invoke(GltfImportStep.Node, done, model.LogicalNodes.Count);
            if (model.LogicalAnimations.Count > 0)
            {
                var animation = root.AddComponent<UnityEngine.Animation>();
                foreach (GltfAnimation gltfAnimation in model.LogicalAnimations)
                {
                    string name = gltfAnimation.Name ?? "Animation" + gltfAnimation.LogicalIndex;
                    animation.AddClip(new AnimationClip { name = name, length = gltfAnimation.Duration }, name);
                }
            }
            root.SetActive(options.ShowModelAfterImport);
            OnCompleted?.Invoke(root);
        }

        /// <summary>glTF is right-handed and Unity left-handed: z is mirrored, so the triangles turn the other way.</summary>
        static Mesh ReadMesh(GltfMesh gltfMesh)
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uv = new List<Vector2>();
            var triangles = new List<int[]>();
            foreach (MeshPrimitive primitive in gltfMesh.Primitives)
            {
                int first = vertices.Count;
                var positions = primitive.GetVertexAccessor("POSITION").AsVector3Array();
                var primNormals = primitive.GetVertexAccessor("NORMAL")?.AsVector3Array();
                var primUv = primitive.GetVertexAccessor("TEXCOORD_0")?.AsVector2Array();
                for (int i = 0; i < positions.Count; i++)
                {
                    vertices.Add(new Vector3(positions[i].X, positions[i].Y, -positions[i].Z));
                    normals.Add(primNormals == null ? Vector3.zero : new Vector3(primNormals[i].X, primNormals[i].Y, -primNormals[i].Z));
                    uv.Add(primUv == null ? Vector2.zero : new Vector2(primUv[i].X, 1f - primUv[i].Y));
                }
                triangles.Add(primitive.GetTriangleIndices().SelectMany(t => new[] { first + t.A, first + t.C, first + t.B }).ToArray());
            }
            var mesh = new Mesh { name = gltfMesh.Name, vertices = vertices.ToArray(), normals = normals.ToArray(), uv = uv.ToArray(), subMeshCount = triangles.Count };
            for (int i = 0; i < triangles.Count; i++) mesh.SetTriangles(triangles[i], i);
            return mesh;
        }

        static Material ReadMaterial(GltfMaterial gltfMaterial, Dictionary<GltfMaterial, Material> materials, GltfImportOptions options)
        {
            if (gltfMaterial == null) return null;
            if (materials.TryGetValue(gltfMaterial, out Material material)) return material;
            System.Numerics.Vector4 factor = gltfMaterial.FindChannel("BaseColor")?.Color ?? System.Numerics.Vector4.One;
            var color = new Color(factor.X, factor.Y, factor.Z, factor.W);
            material = new Material(Shader.Find("Standard")) { name = gltfMaterial.Name, color = options.ConvertColorFactorToGamma ? color.gamma : color };
            return materials[gltfMaterial] = material;
        }

        static void AddNode(Node node, Transform parent, Dictionary<GltfMesh, (Mesh mesh, Material[] materials)> meshes, ref int done)
        {
            var go = new GameObject(node.Name ?? "Node" + node.LogicalIndex);
            go.transform.SetParent(parent, false);
            var local = node.LocalTransform;
            go.transform.localPosition = new Vector3(local.Translation.X, local.Translation.Y, -local.Translation.Z);
            go.transform.localRotation = new Quaternion(-local.Rotation.X, -local.Rotation.Y, local.Rotation.Z, local.Rotation.W);
            go.transform.localScale = new Vector3(local.Scale.X, local.Scale.Y, local.Scale.Z);
            if (node.Mesh != null)
            {
                go.AddComponent<MeshFilter>().sharedMesh = meshes[node.Mesh].mesh;
                go.AddComponent<MeshRenderer>().sharedMaterials = meshes[node.Mesh].materials;
            }
            done++;
            foreach (Node child in node.VisualChildren) AddNode(child, go.transform, meshes, ref done);
        }
    }

    public static class RuntimeGltfImporter
    {
        public static GltfImportTask GetImportTask(string path, GltfImportOptions options) => new GltfImportTask(path, options);
    }
}
