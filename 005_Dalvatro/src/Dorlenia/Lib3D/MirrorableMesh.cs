/*
 * Gives a mesh object a mirrored form across its local X axis and switches between the original
 * and mirrored form on request. Awake caches the mesh filter, colliders and mesh, and precomputes
 * the original and mirrored local position, rotation and box-collider center. SetMirrorX then
 * assigns one of the two sets to the filter, colliders and transform. The mirrored mesh is built
 * only the first time it is shown. OnDestroy restores the original mesh and destroys that built
 * copy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorlenia.Lib3D
{
	public class MirrorableMesh : MonoBehaviour
	{
		[Space]
		[ConditionalHide("disableMirror", false, true)]
		public bool flipLocalPos = true;
		[ConditionalHide("disableMirror", false, true)]
		public bool flipLocalRotation = true;

		/// <summary>
		/// When set, SetMirrorX still records the requested state but changes nothing on the
		/// object.
		/// </summary>
		public bool disableMirror = false;
		/// <summary>
		/// Reverses the meaning of the SetMirrorX argument, so passing false shows the mirrored
		/// form.
		/// </summary>
		public bool invertMirror = false;

		public void SetMirrorX(bool mirror)
		{
			isMirror = mirror;

			if (disableMirror)
				return;

			// The check is true exactly when the mirrored form will be shown. For example, with
			// invertMirror true and mirror false, showMirror becomes true and the mesh is built.
			// It is built once and then reused on every later switch.
			if ((mirror != invertMirror) && mirrorMesh == null)
				CreateMirrorMesh();

			bool showMirror = mirror;
			if (invertMirror)
				showMirror = !mirror;

			if (showMirror)
			{
				if (mirrorMesh != null)
				{
					if (filter != null)
						filter.sharedMesh = mirrorMesh;

					if (meshCollider != null)
					{
						// force UpdateAll collider
						meshCollider.sharedMesh = null;
						meshCollider.sharedMesh = mirrorMesh;
					}
				}

				// The box collider is not mirrored through a mesh, so only its center is swapped
				// to the precomputed mirrored value.
				if(boxCollider)
					boxCollider.center = mirrorBoxCenter;

				if (flipLocalPos)
					transform.localPosition = mirrorLocalPos;

				if (flipLocalRotation)
					transform.localRotation = mirrorRotation;
			}
			else
			{
				if (filter != null)
					filter.sharedMesh = originalMesh;

				if (meshCollider != null)
				{
					// force UpdateAll collider
					meshCollider.sharedMesh = null;
					meshCollider.sharedMesh = originalMesh;
				}

				if (boxCollider)
					boxCollider.center = boxCenter;

				if (flipLocalPos)
					transform.localPosition = origLocalPos;

				if (flipLocalRotation)
					transform.localRotation = origRotation;
			}
		}

		/// <summary>
		/// Kept so that Awake can apply a SetMirrorX call that happened before it ran, once
		/// components are cached.
		/// </summary>
		private bool isMirror = false;
		private Mesh originalMesh;
		private Mesh mirrorMesh;
		private MeshFilter filter;
		private MeshCollider meshCollider;
		private Vector3 origLocalPos, mirrorLocalPos;
		private Quaternion origRotation, mirrorRotation;
		private BoxCollider boxCollider;
		private Vector3 boxCenter, mirrorBoxCenter;

		private void Awake()
		{
			filter = GetComponent<MeshFilter>();
			if (filter != null)
				originalMesh = filter.sharedMesh;

			meshCollider = GetComponent<MeshCollider>();
			boxCollider = GetComponent<BoxCollider>();
			if (boxCollider)
			{
				mirrorBoxCenter = boxCenter = boxCollider.center;
				// For example, a center of (0.5, 1, 0) gives a mirrored center of (-0.5, 1, 0).
				mirrorBoxCenter.x = -boxCenter.x;
			}

			mirrorLocalPos = origLocalPos = transform.localPosition;
			mirrorLocalPos.x = -origLocalPos.x;

			mirrorRotation = origRotation = transform.localRotation;
			// Reflecting a rotation across the YZ plane negates the quaternion's y and z
			// components. A 90° turn about Y, (0, 0.707, 0, 0.707), becomes (0, -0.707, 0, 0.707),
			// a -90° turn.
			mirrorRotation.y = -origRotation.y;
			mirrorRotation.z = -origRotation.z;

			if (isMirror)
				SetMirrorX(isMirror);
		}

		private void OnDestroy()
		{
			// The original mesh is put back first so the filter and collider are not left pointing
			// at a destroyed mesh. The mirrored copy is owned by this component and is destroyed
			// here.
			if (mirrorMesh != null)
			{
				if (filter != null)
					filter.sharedMesh = originalMesh;

				if (meshCollider != null)
				{
					// force UpdateAll collider
					meshCollider.sharedMesh = null;
					meshCollider.sharedMesh = originalMesh;
				}

				Destroy(mirrorMesh);
				mirrorMesh = null;
			}
		}

		private void CreateMirrorMesh()
		{
			if (filter == null)
				return;

			if (originalMesh == null)
			{
				Debug.LogError("missing Mesh in " + name, gameObject);
				return;
			}

			var skin = GetComponent<SkinnedMeshRenderer>();
			// Without these early returns, mirrorMesh stays null, SetMirrorX leaves the mesh
			// unchanged and still moves the transform.
			if (skin != null || originalMesh.boneWeights.Length > 0)
			{
				Debug.LogError("Mirroring of skinned meshes is not supported (" + name, gameObject);
				return;
			}

			if (originalMesh.subMeshCount > 1)
			{
				Debug.LogError("Mirroring of multi SubMesh is not supported (" + name, gameObject);
				return;
			}

			List<Vector3> newVertices = new List<Vector3>(originalMesh.vertices);
			List<Vector2> newUVs = new List<Vector2>(originalMesh.uv);
			List<Vector2> newUV2s = new List<Vector2>(originalMesh.uv2);
			List<Vector2> newUV3s = new List<Vector2>(originalMesh.uv3);
			List<Vector2> newUV4s = new List<Vector2>(originalMesh.uv4);
			List<Vector3> newNormals = new List<Vector3>(originalMesh.normals);
			List<Vector4> newTangents = new List<Vector4>(originalMesh.tangents);
			List<Color32> newColor32 = new List<Color32>(originalMesh.colors32);

			int[] newTriangles = new int[originalMesh.triangles.Length];
			System.Array.Copy(originalMesh.triangles, newTriangles, originalMesh.triangles.Length);

			for (int i = 0; i < newVertices.Count; i++)
			{
				Vector3 v = newVertices[i];
				v.x *= -1;
				newVertices[i] = v;
			}

			for (int i = 0; i < newNormals.Count; i++)
			{
				Vector3 n = newNormals[i];
				n.x *= -1;
				newNormals[i] = n;
			}

			for (int i = 0; i < newTangents.Count; i++)
			{
				// x is negated, and w is negated to keep the bitangent handedness after reflection.
				Vector4 t = newTangents[i];
				t.x *= -1;
				t.w *= -1;
				newTangents[i] = t;
			}

			// flip triangles
			int newTriangleCount = newTriangles.Length / 3;
			int[] newTrianglesTmp = new int[newTriangles.Length];
			System.Array.Copy(newTriangles, newTrianglesTmp, newTriangles.Length);
			// Negating x reverses each triangle's winding and would turn front faces away.
			// Swapping the second and third indices, so (0,1,2) becomes (0,2,1), restores the
			// facing.
			for (int i = 0; i < newTriangleCount; i++)
			{
				int tmp = newTrianglesTmp[i * 3];
				int t2 = newTrianglesTmp[i * 3 + 1];
				int t3 = newTrianglesTmp[i * 3 + 2];

				newTriangles[i * 3 + 0] = tmp;
				newTriangles[i * 3 + 1] = t3;
				newTriangles[i * 3 + 2] = t2;
			}

			// The copy is cleared so every vertex channel comes only from the arrays assigned
			// below.
			mirrorMesh = Instantiate(originalMesh);
			mirrorMesh.Clear();
			mirrorMesh.name = originalMesh.name + "_Mirror";

			mirrorMesh.vertices = newVertices.ToArray();
			mirrorMesh.uv = newUVs.ToArray();

			// Optional channels are assigned only when the source mesh has them, so absent
			// channels stay absent.
			if (newUV2s.Count > 0)
				mirrorMesh.uv2 = newUV2s.ToArray();
			if (newUV3s.Count > 0)
				mirrorMesh.uv3 = newUV3s.ToArray();
			if (newUV4s.Count > 0)
				mirrorMesh.uv4 = newUV4s.ToArray();

			if (newColor32.Count > 0)
				mirrorMesh.colors32 = newColor32.ToArray();

			mirrorMesh.normals = newNormals.ToArray();
			mirrorMesh.tangents = newTangents.ToArray();

			mirrorMesh.triangles = newTriangles;

			mirrorMesh.RecalculateBounds();
			// Passing false keeps the mesh readable on the CPU after upload.
			mirrorMesh.UploadMeshData(false);
		}

	}
}
