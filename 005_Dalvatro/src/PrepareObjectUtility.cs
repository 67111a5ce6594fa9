/*
 * Static helpers that prepare a loaded model: they attach submesh detectors, legacy-animation
 * players and colliders, switch a cut-plane mode on its materials, and map a raycast hit to a
 * submesh index. GetCollidedSubMesh uses the detectors that OptimizePrefab attaches when they
 * exist, and otherwise the hit object's mesh.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.ExtendGameObjects;
using Dorlenia.ExtendMaterials;
using Dorlenia.Lib3D;

public class PrepareObjectUtility : MonoBehaviour
{
    public static void OptimizePrefab(GameObject prefab)
    {
        // Runs for MeshFilter and then for SkinnedMeshRenderer, so skinned meshes get a detector
        // too, and each detector's mapping is prepared at once.
        prefab.RecursiveAddComponent<OptimizedSubMeshDetector, MeshFilter>(detector =>
        {
            detector.PrepareSubMeshMapping(true);
        }, true);

        prefab.RecursiveAddComponent<OptimizedSubMeshDetector, SkinnedMeshRenderer>(detector =>
        {
            detector.PrepareSubMeshMapping(true);
        }, true);
    }
    public static BaseAnimationPlayer PrepareAnimator(GameObject prefab)
    {
        // Only a legacy Animation component on the root itself is checked; without one, null is
        // returned and no player is added.
        if (prefab.GetComponent<Animation>() != null)
        {
            LegacyAnimationPlayer player = prefab.AddComponentIfMissing<LegacyAnimationPlayer>();
            player.autoPlayIndex = -1;
            return player;
        }
        return null;
    }

    public static void AddColliders(GameObject prefab) 
    {
        prefab.RecursiveAddComponent<MeshCollider, MeshFilter>(null, true);
        prefab.RecursiveAddComponent<MeshCollider, SkinnedMeshRenderer>(null, true);
        prefab.RecursiveAddComponent<SkinnedMeshColliderUpdater, SkinnedMeshRenderer>(null, true);
    }
    public static void SetCutSupport(GameObject obj, bool enable)
    {
        // Edits sharedMaterials, so every renderer that uses the same material asset changes, and
        // only materials passing IsUnrealLikeMaterial are touched.
        if (enable)
            obj.RecursiveCallbackOnComponent<Renderer>((renderer) =>
            {
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
                foreach (Material mat in renderer.sharedMaterials)
                {
                    if (mat.IsUnrealLikeMaterial())
                    {
                        mat.SetCutMode(true);
                        if (mat.HasProperty("_CutPlaneEnable"))
                            mat.SetFloat("_CutPlaneEnable", 1f);
                        mat.SetKeyword("_CUTPLANE", true);
                    }
                }
            }, true);
        else
            obj.RecursiveCallbackOnComponent<Renderer>((renderer) =>
            {
                // Disabling sets shadow casting to On, not to the mode that was in place before
                // enabling.
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                foreach (Material mat in renderer.sharedMaterials)
                {
                    if (mat.IsUnrealLikeMaterial())
                    {
                        mat.SetCutMode(false);
                        if (mat.HasProperty("_CutPlaneEnable"))
                            mat.SetFloat("_CutPlaneEnable", 0f);
                        mat.SetKeyword("_CUTPLANE", false);
                    }
                }
            }, true);
    }

    public static int GetCollidedSubMesh(RaycastHit pointerCollidedWith)
    {
        OptimizedSubMeshDetector detector = pointerCollidedWith.collider.GetComponent<OptimizedSubMeshDetector>();
        if (detector != null)
        {
            return detector.FindSubMeshFromTriangleIndex(pointerCollidedWith.triangleIndex);
        }
        MeshFilter filter = pointerCollidedWith.collider.GetComponent<MeshFilter>();
        if (filter != null)
        {
            return filter.sharedMesh.FindSubMeshFromTriangleIndex(pointerCollidedWith.triangleIndex);
        }
        // With no detector and no MeshFilter, such as a skinned mesh without a detector, the
        // result falls back to submesh 0.
        return 0;
    }
}
