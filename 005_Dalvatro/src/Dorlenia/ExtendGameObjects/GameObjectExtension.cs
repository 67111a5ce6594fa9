/*
 * Extension helpers for Unity GameObjects, Renderers and Meshes that walk a hierarchy and apply or
 * collect something per object: layers, tags, shared materials, renderer visibility, components,
 * bounds, name lookups and content checks. Most walks use GetComponentsInChildren, whose result
 * starts with the object itself and, when includeInactive is true, also reaches objects under
 * inactive parents. RecursiveSetTag instead recurses through transform children. The material
 * helpers share one rule: a renderer with more than one slot is edited through the sharedMaterials
 * array, and any other renderer through sharedMaterial. No state is kept between calls.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dorlenia.ExtendGameObjects
{
    public static class GameObjectExtension
    {
        public const string DefaultLayerName = "Default";

        /// <summary>
        /// Set layer on this object only
        /// </summary>
        public static void SetLayer(this GameObject obj, string layerName)
        {
            // NameToLayer returns -1 for a name not defined in the project's layer settings; the
            // object is then left unchanged after the error is logged.
            int newLayer = LayerMask.NameToLayer(layerName);
            if (newLayer == -1)
            {
                Debug.LogError("Layer not found " + layerName);
                return;
            }

            obj.layer = newLayer;
        }

        /// <summary>
        /// Filter used by the recursive setters: returning false skips that one object, but its
        /// children are still visited.
        /// </summary>
        public delegate bool ValidateGameObjectFunc(GameObject obj);

        /// <summary>
        /// Resolves the name once and then delegates to the integer overload, so an unknown name
        /// aborts before any object is touched.
        /// </summary>
        public static void RecursiveSetLayer(this GameObject obj, string layerName, ValidateGameObjectFunc validateCallback = null)
        {
            int newLayer = LayerMask.NameToLayer(layerName);
            if (newLayer == -1)
            {
                Debug.LogError("Layer not found " + layerName);
                return;
            }

            obj.RecursiveSetLayer(newLayer, validateCallback);
        }

        public static void RecursiveSetLayer(this GameObject obj, int layerId, ValidateGameObjectFunc validateCallback = null)
        {
            // A null callback means no filter, so every object gets the layer.
            if (validateCallback == null || validateCallback(obj))
            {
                obj.layer = layerId;
            }

            // Passing true also reaches children below inactive parents. The array starts with obj
            // itself, so a callback runs twice for the root.
            Transform[] transforms = obj.GetComponentsInChildren<Transform>(true);
            foreach (Transform t in transforms)
            {
                if (validateCallback == null || validateCallback(t.gameObject))
                {
                    t.gameObject.layer = layerId;
                }
            }
        }

        /// <summary>
        /// Set tag, if empty or null sets to Untagged
        /// </summary>
        public static void SetTag(this GameObject obj, string tag)
        {
            // Untagged is Unity's built-in tag; any other value must be defined in the tag
            // settings, or the assignment throws.
            if (string.IsNullOrEmpty(tag))
            {
                tag = "Untagged";
            }

            obj.tag = tag;
        }

        /// <summary>
        /// Recurses through transform.GetChild instead of GetComponentsInChildren. It therefore
        /// always visits inactive children, checks the filter once per object, and handles each
        /// parent before its children.
        /// </summary>
        public static void RecursiveSetTag(this GameObject obj, string tag, ValidateGameObjectFunc validateCallback = null)
        {
            if (string.IsNullOrEmpty(tag))
            {
                tag = "Untagged";
            }

            if (validateCallback == null || validateCallback(obj))
            {
                obj.tag = tag;
            }

            for (int i = 0; i < obj.transform.childCount; i++)
            {
                obj.transform.GetChild(i).gameObject.RecursiveSetTag(tag, validateCallback);
            }
        }

        public static int SetAllSharedMaterials(this Renderer rend, Material newMat)
        {
            // With zero or one slot, the else branch writes sharedMaterial and reports 1, even for
            // a renderer that had no slot at all.
            if (rend.sharedMaterials.Length > 1)
            {
                // The getter returns a copy of the array, so the edited array must be assigned
                // back below to take effect.
                Material[] newMats = rend.sharedMaterials;
                for (int i = 0; i < newMats.Length; i++)
                {
                    newMats[i] = newMat;
                }

                rend.sharedMaterials = newMats;
                // Returns the slot count, e.g. 3 for a three-slot renderer.
                return rend.sharedMaterials.Length;
            }
            else
            {
                rend.sharedMaterial = newMat;
                return 1;
            }
        }

        /// <summary>
        /// On a single-slot renderer idx is ignored: idx 3 on a one-material renderer still
        /// replaces slot 0. On a multi-slot renderer, an index past the end only logs a warning and
        /// changes nothing.
        /// </summary>
        public static void SetSharedMaterial(this Renderer rend, Material newMat, int idx)
        {
            if (idx < 0)
            {
                Debug.LogError("Negative index is not valid in SetSharedMaterial");
                return;
            }

            if (rend.sharedMaterials.Length > 1)
            {
                if (rend.sharedMaterials.Length > idx)
                {
                    Material[] newMats = rend.sharedMaterials;
                    newMats[idx] = newMat;
                    rend.sharedMaterials = newMats;
                }
                else
                {
                    Debug.LogWarning("Invalid index " + idx + " for renderer " + rend.name);
                }
            }
            else
            {
                rend.sharedMaterial = newMat;
            }
        }

        /// <summary>
        /// Follows the same slot rule as SetSharedMaterial. With one slot, any non-negative idx
        /// returns sharedMaterial. With several slots, an out-of-range idx logs and returns null,
        /// as a negative idx does.
        /// </summary>
        public static Material GetSharedMaterial(this Renderer rend, int idx)
        {
            if (idx < 0)
            {
                Debug.LogError("Negative index is not valid in SetSharedMaterial");
                return null;
            }

            if (rend.sharedMaterials.Length > 1)
            {
                if (rend.sharedMaterials.Length > idx)
                {
                    return rend.sharedMaterials[idx];
                }
                else
                {
                    Debug.LogError("Invalid index " + idx + " for renderer " + rend.name);
                    return null;
                }
            }
            else
            {
                return rend.sharedMaterial;
            }
        }


        /// <summary>
        /// FindSubMeshFromTriangleIndex
        ///https://answers.unity.com/questions/1031965/finding-submesh-index-given-triangle-index.html
        /// </summary>
        public static int FindSubMeshFromTriangleIndex(this Mesh m, int triangleIndex)
        {
            // Maps a triangle index, counted in the mesh-wide triangles array, to the submesh that
            // holds the same three vertex indices in the same order. The method returns 0 for
            // single-submesh meshes, for out-of-range indices and when no submesh matches, so 0
            // cannot tell a hit in submesh 0 from a miss.
            if (m.subMeshCount <= 1)
            {
                return 0;
            }

            // a co-ordinate for every point on the triangle, since this is what we are comparing
            if (triangleIndex * 3 + 2 >= m.triangles.Length)
            {
                return 0;
            }

            // Triangle 4 reads entries 12, 13 and 14; the check above guarantees that index 14
            // exists.
            int[] tri = new[] { m.triangles[triangleIndex * 3], m.triangles[triangleIndex * 3 + 1], m.triangles[triangleIndex * 3 + 2] };
            // One list is reused across submeshes; GetTriangles refills it for each submesh, and
            // the first submesh holding an identical triple wins.
            List<int> indices = new List<int>();

            // go through all of the submeshes
            for (var i = 0; i < m.subMeshCount; i++)
            {
                // get the triangles for this submesh
                m.GetTriangles(indices, i);
                // go through them in groups of 3 (since they are triangles)
                for (int j = 0; j < indices.Count; j += 3)
                {
                    // check if these co-ords are the ones we cast to get.
                    if (indices[j] == tri[0] && indices[j + 1] == tri[1] && indices[j + 2] == tri[2])
                    {
                        indices.Clear();
                        return i;
                    }
                }
            }

            indices.Clear();
            return 0;
        }

        /// <summary>
        /// Shared materials
        /// </summary>
        public static void RecursiveSetMaterial(this GameObject obj, Material newMat, bool includeInactive = true)
        {
            // Assigns through the shared slots, so no per-renderer material instances are created,
            // unlike Renderer.material.
            Renderer[] renderers = obj.GetComponentsInChildren<Renderer>(includeInactive);

            foreach (Renderer r in renderers)
            {
                r.SetAllSharedMaterials(newMat);
            }
        }

        /// <summary>
        /// Each renderer follows SetSharedMaterial's slot rule: single-slot renderers get slot 0
        /// replaced whatever idx is, and each renderer with too few slots logs its own warning.
        /// </summary>
        public static void RecursiveSetMaterial(this GameObject obj, Material newMat, int idx, bool includeInactive = true)
        {
            Renderer[] renderers = obj.GetComponentsInChildren<Renderer>(includeInactive);

            foreach (Renderer r in renderers)
            {
                r.SetSharedMaterial(newMat, idx);
            }
        }

        public static void RecursiveHide(this GameObject obj, bool includeInactive = true)
        {
            // A null object is ignored. Only renderers are disabled; colliders, scripts and active
            // state stay as they are.
            if (obj != null)
            {
                Renderer[] renderers = obj.GetComponentsInChildren<Renderer>(includeInactive);

                foreach (Renderer rend in renderers)
                {
                    rend.enabled = false;
                }
            }
        }

        public static void RecursiveShow(this GameObject obj, bool includeInactive = true)
        {
            if (obj != null)
            {
                // Re-enables every renderer found, including any that were already disabled before
                // RecursiveHide.
                Renderer[] renderers = obj.GetComponentsInChildren<Renderer>(includeInactive);

                foreach (Renderer rend in renderers)
                {
                    rend.enabled = true;
                }
            }
        }

        /// <summary>
        /// Activates obj and then each ancestor in turn until obj is active in the hierarchy.
        /// Example: Root (inactive) &gt; A (inactive) &gt; C. C is activated but is still inactive
        /// in the hierarchy, then A, then Root, whose activeInHierarchy is true, which ends the
        /// loop.
        /// </summary>
        public static void ForceActiveInHierarchy(this GameObject obj)
        {
            while (obj != null)
            {
                obj.SetActive(true);

                if (obj.activeInHierarchy)
                {
                    break;
                }

                obj = obj.transform.parent?.gameObject;
            }
        }


        public delegate void InitComponentFunc<T>(T component);

        /// <summary>
        /// Callback for each component T
        /// </summary>
        public static void RecursiveCallbackOnComponent<T>(this GameObject obj, InitComponentFunc<T> callback, bool includeInactive = true) where T : Component
        {
            // The array is fetched before any callback runs, so components added or destroyed by a
            // callback don't change which ones are visited.
            T[] components = obj.GetComponentsInChildren<T>(includeInactive);

            foreach (T comp in components)
            {
                callback(comp);
            }
        }


        /// <summary>
        /// Enable or disable a Component recursively
        /// </summary>
        public static void RecursiveSetEnableComponent<T>(this GameObject obj, bool enable = true, bool includeInactive = true)
            where T : Behaviour
        {
            // T is limited to Behaviour because that is where enabled lives; Renderer is not a
            // Behaviour, so renderers go through RecursiveHide and RecursiveShow.
            T[] components = obj.GetComponentsInChildren<T>(includeInactive);
            foreach (T comp in components)
            {
                comp.enabled = enable;
            }
        }


        /// <summary>
        /// Add Component if missing
        /// </summary>
        public static T AddComponentIfMissing<T>(this GameObject obj) where T : Component
        {
            // Looks only on obj itself. An existing component is returned as is, without a new one
            // being added.
            T component = obj.GetComponent<T>();
            if (component == null)
            {
                component = obj.AddComponent<T>();
            }

            return component;
        }

        /// <summary>
        /// Add Component to every game object in the hierarchy
        /// </summary>
        public static void RecursiveAddComponent<T>(this GameObject obj, InitComponentFunc<T> initCallback = null) where T : Component
        {
            // Every GameObject has a Transform, so every object in the hierarchy, inactive ones
            // included, gets T.
            RecursiveAddComponent<T, Transform>(obj, initCallback);
        }

        public static void RecursiveAddComponent<T, Required>(this GameObject obj, InitComponentFunc<T> initCallback = null, bool includeInactive = true)
            where T : Component
            where Required : Component
        {
            // Only objects carrying Required get T. For example,
            // RecursiveAddComponent<MeshCollider, MeshFilter> adds a MeshCollider only where a
            // MeshFilter exists. An object holding two Required components appears twice; the
            // second pass finds the existing T and runs the callback on it again.
            Required[] filters = obj.GetComponentsInChildren<Required>(includeInactive);

            foreach (Required filter in filters)
            {
                GameObject filterGameObject = filter.gameObject;

                T comp = filterGameObject.AddComponentIfMissing<T>();

                if (initCallback != null)
                {
                    // The callback also runs for components that existed before this call.
                    initCallback(comp);
                }
            }
        }

        public static void RecursiveRemoveComponent<T>(this GameObject obj, bool includeInactive = true) where T : Component
        {
            T[] components = obj.GetComponentsInChildren<T>(includeInactive);
            foreach (T comp in components)
            {
                // Destroy takes effect at the end of the current frame, so the components are
                // still found by queries made later in this frame.
                Object.Destroy(comp);
            }
        }


        public static Bounds CalculateBounds(this GameObject obj, bool includeInactive = true)
        {
            // The zero-size box at obj's position is returned only when no renderer is found.
            // Otherwise the first renderer's bounds replace it, so the pivot is not forced into
            // the result.
            Bounds total = new Bounds(obj.transform.position, Vector3.zero);
            Renderer[] renderers = obj.GetComponentsInChildren<Renderer>(includeInactive);
            bool first = true;
            foreach (Renderer r in renderers)
            {
                if (first)
                {
                    // Renderer.bounds is a world-space axis-aligned box, so the union is
                    // world-space too.
                    total = r.bounds;
                    first = false;
                }
                else
                {
                    total.Encapsulate(r.bounds);
                }
            }

            return total;
        }

        /// <summary>
        /// Walks up from obj, itself included, and returns the first T found, or null after the
        /// root. GetComponent also searches inactive objects, so inactive ancestors count.
        /// Recursion depth equals hierarchy depth.
        /// </summary>
        public static T GetComponentInParentAll<T>(this GameObject obj) where T : Component
        {
            T component = obj.GetComponent<T>();
            if (component != null)
            {
                return component;
            }

            if (obj.transform.parent == null)
            {
                return null;
            }

            return GetComponentInParentAll<T>(obj.transform.parent.gameObject);
        }

        /// <summary>
        /// Variant that starts from a component: checks that component's GameObject, then continues
        /// upward with the GameObject overload from the parent.
        /// </summary>
        public static T GetComponentInParentAll<T, U>(this U obj)
            where T : Component
            where U : Component
        {
            T component = obj.GetComponent<T>();
            if (component != null)
            {
                return component;
            }

            if (obj.transform.parent == null)
            {
                return null;
            }

            return GetComponentInParentAll<T>(obj.transform.parent.gameObject);
        }

        /// <summary>
        /// Builds a slash-separated path from the root. On Hand under Root &gt; Arm it gives
        /// "Root/Arm/Hand". With includeSelf false it gives "Root/Arm/", and a root with
        /// includeSelf false gives "".
        /// </summary>
        public static string GetParentHierarchy(this Transform obj, bool includeSelf = true)
        {
            string fullPath = includeSelf ? obj.name : "";
            Transform cur = obj;
            while (cur.parent != null)
            {
                fullPath = cur.parent.name + "/" + fullPath;
                cur = cur.parent;
            }

            return fullPath;
        }

        public static string GetParentHierarchy(this GameObject obj, bool includeSelf = true)
        {
            return obj.transform.GetParentHierarchy(includeSelf);
        }

        public static GameObject GetChildGameObjectWithName(this GameObject fromGameObject, string withName, bool includeInactive = true)
        {
            // Searches in GetComponentsInChildren order, starting with fromGameObject itself, so
            // its own name can match. Among duplicates the first match wins, and the comparison is
            // exact and case-sensitive.
            Transform[] ts = fromGameObject.transform.GetComponentsInChildren<Transform>(includeInactive);
            foreach (Transform t in ts)
            {
                if (t.gameObject.name == withName)
                {
                    return t.gameObject;
                }
            }

            return null;
        }


        public static T GetChildComponentWithName<T>(this GameObject parentGameObject, string withName, bool includeInactive = true) where T : Component
        {
            // Same order and matching as GetChildGameObjectWithName; the name compared is that of
            // the GameObject holding T.
            T[] children = parentGameObject.GetComponentsInChildren<T>(includeInactive);
            foreach (T t in children)
            {
                if (t.gameObject.name == withName)
                {
                    return t;
                }
            }

            return null;
        }

        /// <summary>
        /// Get first level children
        /// </summary>
        public static List<GameObject> GetFirstLevelChildrens(this GameObject obj)
        {
            // Direct children only, in sibling order, inactive ones included; the capacity is
            // preset to the child count.
            List<GameObject> list = new List<GameObject>(obj.transform.childCount);
            for (int i = 0; i < obj.transform.childCount; i++)
            {
                list.Add(obj.transform.GetChild(i).gameObject);
            }

            return list;
        }

        public static List<Transform> GetFirstLevelChildTransforms(this GameObject obj)
        {
            List<Transform> list = new List<Transform>(obj.transform.childCount);
            for (int i = 0; i < obj.transform.childCount; i++)
            {
                list.Add(obj.transform.GetChild(i));
            }

            return list;
        }

        /// <summary>
        /// Get children with name that start with name prefix
        /// </summary>
        public static List<GameObject> GetChildrensNameStartsWith(this GameObject fromGameObject, string nameStartWith, bool recursive = true, bool includeInactive = true)
        {
            List<GameObject> result = new List<GameObject>();
            // Recursive mode includes fromGameObject itself and honours includeInactive. Flat mode
            // checks only direct children and always includes inactive ones. The single-argument
            // StartsWith compares culture-sensitively.
            if (recursive)
            {
                Transform[] ts = fromGameObject.transform.GetComponentsInChildren<Transform>(includeInactive);

                foreach (Transform t in ts)
                {
                    if (t.gameObject.name.StartsWith(nameStartWith))
                    {
                        result.Add(t.gameObject);
                    }
                }
            }
            else
            {
                for (int i = 0; i < fromGameObject.transform.childCount; i++)
                {
                    Transform child = fromGameObject.transform.GetChild(i);
                    if (child.gameObject.name.StartsWith(nameStartWith))
                    {
                        result.Add(child.gameObject);
                    }
                }
            }

            return result;
        }

        public static List<GameObject> GetChildrensNameMatch(this GameObject fromGameObject, string namePattern, bool recursive = true, bool includeInactive = true)
        {
            List<GameObject> result = new List<GameObject>();
            if (recursive)
            {
                Transform[] ts = fromGameObject.transform.GetComponentsInChildren<Transform>(includeInactive);

                foreach (Transform t in ts)
                {
                    // Matching is delegated to IOUtility.FileFitMasks, with the object name first
                    // and the pattern second. The recursive and flat split is the same as in
                    // GetChildrensNameStartsWith.
                    if (IOUtility.FileFitMasks(t.gameObject.name, namePattern))
                    {
                        result.Add(t.gameObject);
                    }
                }
            }
            else
            {
                for (int i = 0; i < fromGameObject.transform.childCount; i++)
                {
                    Transform child = fromGameObject.transform.GetChild(i);
                    if (IOUtility.FileFitMasks(child.gameObject.name, namePattern))
                    {
                        result.Add(child.gameObject);
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Get transforms children with problems in the scale
        /// </summary>
        public static List<string> GetChildrensWithScale(this GameObject obj, bool includeInactive = true)
        {
            List<string> result = new List<string>();
            Transform[] ts = obj.GetComponentsInChildren<Transform>(includeInactive);
            foreach (Transform t in ts)
            {
                bool hasIssue = false;
                // A transform is reported when any local scale axis is more than 0.01 from 1: (1,
                // 1.005, 1) passes and (1, 1, 0.98) is reported. The root is checked too. The
                // results are names, not paths, so same-named objects can't be told apart.
                if (Mathf.Abs(t.localScale.x - 1.0f) > 0.01f)
                {
                    hasIssue = true;
                }
                else if (Mathf.Abs(t.localScale.y - 1.0f) > 0.01f)
                {
                    hasIssue = true;
                }
                else if (Mathf.Abs(t.localScale.z - 1.0f) > 0.01f)
                {
                    hasIssue = true;
                }

                if (hasIssue)
                {
                    result.Add(t.name);
                }
            }

            return result;
        }

        /// <summary>
        /// Get transforms children with problems in rotation
        /// </summary>
        public static List<string> GetChildrensWithRotation(this GameObject obj, bool includeInactive = true)
        {
            List<string> result = new List<string>();
            Transform[] ts = obj.GetComponentsInChildren<Transform>(includeInactive);
            foreach (Transform t in ts)
            {
                bool hasIssue = false;
                // Reads world rotation, so a child with identity local rotation under a rotated
                // parent is reported. Each Euler angle is compared with 0 using a 0.01 degree
                // tolerance.
                if (Mathf.Abs(t.rotation.eulerAngles.x) > 0.01f)
                {
                    hasIssue = true;
                }
                else if (Mathf.Abs(t.rotation.eulerAngles.y) > 0.01f)
                {
                    hasIssue = true;
                }
                else if (Mathf.Abs(t.rotation.eulerAngles.z) > 0.01f)
                {
                    hasIssue = true;
                }

                if (hasIssue)
                {
                    result.Add(t.name);
                }
            }

            return result;
        }

        /// <summary>
        /// Get renderer children with more than one material
        /// </summary>
        public static List<string> GetChildrensWithMultiMat(this GameObject obj, bool includeInactive = true)
        {
            List<string> result = new List<string>();
            Renderer[] renders = obj.GetComponentsInChildren<Renderer>(includeInactive);
            foreach (Renderer rend in renders)
            {
                bool hasIssue = false;
                // Counts slots, not distinct materials, so two slots holding the same material are
                // still reported.
                if (rend.sharedMaterials.Length > 1)
                {
                    hasIssue = true;
                }

                if (hasIssue)
                {
                    result.Add(rend.name);
                }
            }

            return result;
        }

        public static void MoveAllChildsTo(this GameObject obj, GameObject newParent, bool worldPositionStays = true)
        {
            // The children are listed first because reparenting removes them from obj, which would
            // shift the child indices during a GetChild loop. With worldPositionStays false,
            // children keep their local values instead of their world placement.
            List<Transform> childs = obj.GetFirstLevelChildTransforms();

            foreach (Transform child in childs)
            {
                child.SetParent(newParent.transform, worldPositionStays);
            }
        }


        /// <summary>
        /// Totals filled in by GetGeometryInfo for obj and every descendant, inactive ones
        /// included.
        /// </summary>
        public class GeometryInfo
        {
            public int triangles;
            public int vertices;
            public int meshCount;
            public int skinnedMeshCount;
            public int transformCount;
        }

        public static GeometryInfo GetGeometryInfo(this GameObject obj)
        {
            GeometryInfo info = new GeometryInfo();

            Transform[] transformGos = obj.GetComponentsInChildren<Transform>(true);
            info.transformCount = transformGos.Length;

            SkinnedMeshRenderer[] skinnedGos = obj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            info.skinnedMeshCount = skinnedGos.Length;

            MeshFilter[] meshFilters = obj.GetComponentsInChildren<MeshFilter>(true);
            List<Mesh> meshesToCount = new List<Mesh>();

            // Preset to the largest possible number of meshes, one per filter and one per skinned
            // renderer.
            meshesToCount.Capacity = meshFilters.Length + skinnedGos.Length;

            for (int i = 0; i < meshFilters.Length; i++)
            {
                MeshFilter meshFilter = meshFilters[i];
                if (meshFilter.sharedMesh == null)
                {
                    Debug.LogWarning("Missing mesh in MeshFilter on child " + meshFilter.name + " of " + obj.name);
                    continue;
                }

                meshesToCount.Add(meshFilter.sharedMesh);
            }

            for (int i = 0; i < skinnedGos.Length; i++)
            {
                SkinnedMeshRenderer meshFilter = skinnedGos[i];
                if (meshFilter.sharedMesh == null)
                {
                    Debug.LogWarning("Missing mesh in SkinnedMeshRenderer on child " + meshFilter.name + " of " + obj.name);
                    continue;
                }

                meshesToCount.Add(meshFilter.sharedMesh);
            }

            // A mesh shared by several objects is counted once per object, so a 100-vertex mesh
            // used three times adds 300. Triangles come from all submeshes' indices divided by 3.
            // meshCount skips missing meshes, so it can be lower than the filter and
            // skinned-renderer count.
            for (int i = 0; i < meshesToCount.Count; i++)
            {
                Mesh mesh = meshesToCount[i];
                info.vertices += mesh.vertexCount;
                info.triangles += mesh.triangles.Length / 3;
                info.meshCount++;
            }

            return info;
        }


        public static IEnumerable<T> FindAllObjectInScene<T>() where T : Component
        {
            // FindObjectsOfTypeAll also returns prefab assets and hidden objects. The filter keeps
            // only components in a valid, loaded scene, inactive ones included, and ToArray fixes
            // the result at call time.
            return Resources.FindObjectsOfTypeAll<T>().Where(go => go.gameObject.scene.IsValid() && go.gameObject.scene.isLoaded).ToArray();
        }
    }
}
