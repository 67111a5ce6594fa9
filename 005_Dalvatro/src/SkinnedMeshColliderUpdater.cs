/*
 * Keeps a MeshCollider matching the current pose of a SkinnedMeshRenderer by baking the skinned
 * mesh into one reused Mesh and giving it to the collider. It bakes once on the first LateUpdate.
 * After that it bakes again only if autoUpdate is set, each time a countdown of autoUpdateDelay
 * seconds runs out. Any call restarts the countdown.
 */
using UnityEngine;
using Dorlenia;

[RequireComponent(typeof(MeshCollider), typeof(SkinnedMeshRenderer))]
public class SkinnedMeshColliderUpdater : MonoBehaviour
{
    [ConditionalHide("autoUpdate")]
    public float autoUpdateDelay = 2.0f;
    public bool autoUpdate;

    private float delay;
    private MeshCollider meshCollider;
    private SkinnedMeshRenderer skinnedMeshRenderer;

    private Mesh bakedMesh;
    private bool firstUpdate = true;

    private void Awake()
    {
        meshCollider = GetComponent<MeshCollider>();
        skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
        bakedMesh = new Mesh();
        bakedMesh.name = "(Baked Mesh) " + name;
    }

    private void OnDestroy()
    {
        // Detaches the collider before destroying the baked mesh this component owns.
        meshCollider.sharedMesh = null;
        if (bakedMesh != null) Destroy(bakedMesh);
        bakedMesh = null;
    }

    public void UpdateColliderFromSkinned()
    {
        // Detaching first and reassigning after the bake makes the collider take the new shape
        // rather than the old one.
        meshCollider.sharedMesh = null;
        bakedMesh.Clear();
        skinnedMeshRenderer.BakeMesh(bakedMesh, true);
        bakedMesh.RecalculateBounds();
        meshCollider.sharedMesh = bakedMesh;
        delay = autoUpdateDelay;
    }

    private void LateUpdate()
    {
        if (firstUpdate)
        {
            firstUpdate = false;
            UpdateColliderFromSkinned();
        }
        else if (autoUpdate)
        {
            // With autoUpdateDelay 2.0 at 60 frames per second, the collider is rebuilt about
            // every 120 frames.
            if ((delay -= Time.deltaTime) <= 0) UpdateColliderFromSkinned();
        }
    }
}
