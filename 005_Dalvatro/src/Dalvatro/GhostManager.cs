/*
 * Builds and tracks see-through copies of scene objects, at most one per source object. Each copy
 * is new GameObjects that mirror the source's hierarchy, local transforms and meshes, all drawn
 * with one shared copy of the ghost material. CreateGhost reuses a stored copy or clones a new one
 * beside the source. DestroyGhost and DestroyAllGhosts drop entries and destroy the copies. Update
 * pulses the shared material's alpha, so every ghost blinks in step.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Dorlenia;
using Dorlenia.ExtendGameObjects;
using Dorlenia.ExtendMaterials;

namespace Dalvatro
{
    public class GhostManager : SingleAccessPoint<GhostManager>
    {
        [Header("Ghost")]
        public Material ghostMaterial;

        public bool blinkEnabled;

        [ConditionalHide("blinkEnabled", true)]
        public float minAlpha = 0.100f;

        [ConditionalHide("blinkEnabled", true)]
        public float maxAlpha = 0.250f;

        [ConditionalHide("blinkEnabled", true)]
        public float blinkPeriod = 2.0f;

        /// <summary>
        /// Runtime copy of ghostMaterial made in Awake; every ghost renderer points at it, so
        /// changing its color changes all ghosts at once.
        /// </summary>
        private Material blinkingMaterial;
        private Color ghostColor;

        /// <summary>
        /// per ottimizzare la questione dei ghost si potrebbe valutare di unificarli gli uni con gli altri, perché per ora vengono creato un gameobject per ognuno
        /// </summary>
        private Dictionary<GameObject, GameObject> ghosts = new Dictionary<GameObject, GameObject>();

        /// <summary>
        /// Set on every ghost object and checked when cloning children, so ghosts parented under a
        /// source object are not cloned again; Unity needs the tag to exist in the project's tag
        /// list.
        /// </summary>
        public static readonly string GHOST_TAG = "ghost";
        private float time;

        /// <summary>
        /// Returns null without creating anything when the command hides the ghost. Otherwise the
        /// ghost takes the object's current local pose, then the command's end position and
        /// orientation where enabled. These apply in the source's space because the ghost shares
        /// its parent.
        /// </summary>
        public GameObject CreateGhost(MoveCommand command)
        {
            if (!command.showGhost)
            {
                return null;
            }

            var ghost_instance = CreateGhost(command.objectID.gameObject);
            if (ghost_instance != null)
            {
                if (command.moveEnabled)
                {
                    ghost_instance.transform.localPosition = command.endPos;
                }

                if (command.rotationEnabled)
                {
                    ghost_instance.transform.localRotation = command.endOrientation;
                }
            }
            return ghost_instance;
        }

        public GameObject CreateGhost(GameObject obj)
        {
            if (obj == null)
            {
                Debug.LogError("CrateGhost called with a null object");
                return null;
            }

            GameObject ghost_result;

            // A stored ghost is reused: it is reactivated and its root takes the source's current
            // local transform, while its children keep the pose they had when first cloned.
            if (ghosts.ContainsKey(obj))
            {
                ghost_result = ghosts[obj];
                ghost_result.SetActive(true);
                CopyLocalTransform(obj, ghost_result);
            }
            else
            {
                ghost_result = new GameObject("Ghost_" + obj.name);
                ghost_result.transform.parent = obj.transform.parent;
                ghost_result.SetActive(true);
                RecursiveClone(obj, ghost_result);
                ghosts.Add(obj, ghost_result);
            }
            return ghost_result;
        }

        private static void CopyLocalTransform(GameObject original, GameObject clone)
        {
            clone.transform.localPosition = original.transform.localPosition;
            clone.transform.localRotation = original.transform.localRotation;
            clone.transform.localScale = original.transform.localScale;
        }

        private void CopyRenderer(GameObject original, GameObject clone)
        {
            MeshRenderer originalMeshRenderer = original.GetComponent<MeshRenderer>();
            if (originalMeshRenderer != null)
            {

                MeshFilter originalMeshFilter = original.GetComponent<MeshFilter>();
                if (originalMeshFilter != null)
                {
                    var cloneMeshFilter = clone.AddComponentIfMissing<MeshFilter>();
                    cloneMeshFilter.sharedMesh = originalMeshFilter.sharedMesh;
                }

                // The clone shares the source mesh instead of copying it, copies the enabled flag,
                // turns shadows off and gets the blinking material in slot 0.
                var cloneMeshRenderer = clone.AddComponentIfMissing<MeshRenderer>();
                cloneMeshRenderer.enabled = originalMeshRenderer.enabled;
                cloneMeshRenderer.receiveShadows = false;
                cloneMeshRenderer.shadowCastingMode = ShadowCastingMode.Off;

                cloneMeshRenderer.SetSharedMaterial(blinkingMaterial, 0);
            }
        }

        private void RecursiveClone(GameObject originalParent, GameObject clonedParent)
        {
            clonedParent.tag = GHOST_TAG;
            CopyLocalTransform(originalParent, clonedParent);
            CopyRenderer(originalParent, clonedParent);

            for (int i = 0; i < originalParent.transform.childCount; ++i)
            {
                var original = originalParent.transform.GetChild(i).gameObject;
                if (original.tag == GHOST_TAG)
                {
                    continue;
                }

                var clone = new GameObject(original.name);
                clone.transform.parent = clonedParent.transform;
                clone.SetActive(original.activeSelf);
                RecursiveClone(original, clone);
            }
        }

        public void DestroyGhost(GameObject obj)
        {
            if (obj == null)
            {
                Debug.LogError("DestroyGhost called with a null object");
                return;
            }

            if (!ghosts.ContainsKey(obj))
            {
                return;
            }

            // Unknown objects were ignored above; the entry is removed before Destroy so the
            // dictionary never keeps a ghost that is being destroyed.
            var ghost = ghosts[obj];
            ghosts.Remove(obj);
            Destroy(ghost);
        }

        public void DestroyAllGhosts()
        {
            // Keys are copied to a list first because DestroyGhost removes entries, which would
            // break enumeration of the dictionary itself. Keys whose source was destroyed compare
            // equal to null in Unity and are skipped.
            var ghostKeys = ghosts.Select(x => x.Key).ToList();
            foreach (var ghost_instance in ghostKeys)
            {
                if (ghost_instance != null)
                {
                    DestroyGhost(ghost_instance);
                }
            }
        }


        public override void Awake()
        {
            base.Awake();

            // Copying the material keeps the blink from changing the shared asset.
            ghostColor = ghostMaterial.color;
            blinkingMaterial = new Material(ghostMaterial);
            blinkingMaterial.UpdateMaterialProperties();
        }

        private void Update()
        {
            if (blinkEnabled)
            {
                // Unscaled time keeps ghosts blinking while Time.timeScale is zero. The loop wraps
                // time into one period; with period 2, time 2.5 becomes 0.5.
                time += Time.unscaledDeltaTime;
                while (time > blinkPeriod)
                {
                    time -= blinkPeriod;
                }
                var seconds = time / blinkPeriod;
                float newAlpha;
                // The first half of the period eases alpha up from minAlpha to maxAlpha and the
                // second half eases it back down. With the defaults and period 2, time 0.5 gives
                // seconds 0.25, t 0.5 and alpha 0.175, peaking at 0.25 at time 1.
                if (seconds > 0.5f)
                {
                    newAlpha = Mathf.SmoothStep(maxAlpha, minAlpha, (seconds - 0.5f) * 2.0f);
                }
                else
                {
                    newAlpha = Mathf.SmoothStep(minAlpha, maxAlpha, seconds * 2.0f);
                }
                var col = ghostColor;
                col.a = newAlpha;
                blinkingMaterial.color = col;
                return;
            }

            blinkingMaterial.color = ghostColor;
        }

        private void OnDestroy()
        {
            DestroyAllGhosts();
            if (blinkingMaterial != null)
            {
                Destroy(blinkingMaterial);
            }

            blinkingMaterial = null;
        }
    }
}
