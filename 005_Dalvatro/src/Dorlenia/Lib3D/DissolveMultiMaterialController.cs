/*
 * Runs a vertical dissolve on one renderer that may have any number of materials. It does this by
 * swapping each material for a copy that uses a dissolve shader and animating _DissolveY on the
 * copies. Awake builds the copies, puts them on the renderer and sets the starting level from
 * ManagerDissolvenza. The Start methods set the from and to heights, and Update eases between them
 * over the duration and then fires dissolveDoneEvent once. FreeMaterial puts the original
 * materials back and destroys the copies, and any later dissolve call rebuilds them through
 * SwitchToDissolveMaterial.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

using Dorlenia.ExtendVector;
using Dorlenia.ExtendMaterials;

namespace Dorlenia.Lib3D
{
    public class DissolveMultiMaterialController : MonoBehaviour
    {
        /// <summary>
        /// Parallel arrays: dissolveMats[i] is the copy of origMats[i], so each submesh keeps its
        /// slot. Both stay empty while there is no renderer.
        /// </summary>
        private Material[] origMats = new Material[0];
        private Material[] dissolveMats = new Material[0];
        private Renderer rend;
        private float duration = 0.3f;

        public VoidEvent dissolveDoneEvent;

        private bool moving = false;
        private float time = 0;
        private float fromY;
        private float toY;

        private float curY = 0;

        /// <summary>
        /// Fully visible level, used only by Awake. It is built from a fixed height of 2 rather
        /// than the manager's maxY; with haloThickness 0.2 it is 2 + 0.2 + 0.01 = 2.21.
        /// </summary>
        private float adjustedMaxY => 2 + ManagerDissolvenza.instance.haloThickness + 0.01f;

        private void Awake()
        {
            // Without a Renderer no copies are built, and the material arrays stay empty.
            rend = GetComponent<Renderer>();
            if (rend != null)
            {
                InitDissolveMaterials();
                rend.sharedMaterials = dissolveMats;

                if (ManagerDissolvenza.instance.beginVisibleMulti)
                {
                    curY = adjustedMaxY;
                }
                else
                {
                    curY = ManagerDissolvenza.instance.adjustedMinY;
                }
                SetDissolveLevel(curY);
                if (ManagerDissolvenza.instance.autoDisableMulti)
                {
                    // With autoDisableMulti the originals are restored after the first completed
                    // dissolve. The event is cleared when it fires, so later runs keep the
                    // dissolve copies on the renderer unless something subscribes again.
                    dissolveDoneEvent += FreeMaterial;
                }

                duration = ManagerDissolvenza.instance.durationMulti;
            }
        }

        void OnDestroy()
        {
            FreeMaterial();
        }

        /// <summary>
        /// Leaving dissolveMats empty makes ready false and makes SwitchToDissolveMaterial build
        /// fresh copies on its next call.
        /// </summary>
        public void FreeMaterial()
        {
            if (rend != null)
            {
                rend.sharedMaterials = origMats;
                for (var i = 0; i < dissolveMats.Length; i++)
                {
                    if (dissolveMats[i] != null)
                    {
                        Destroy(dissolveMats[i]);
                    }
                }
                dissolveMats = new Material[0];
            }
        }

        /// <summary>
        /// Discards both arrays and builds copies from whatever the renderer holds at call time, so
        /// the new originals must already be assigned. The renderer itself is not switched here.
        /// </summary>
        public void RefreshForNewMaterialsOnModel()
        {
            origMats = new Material[0];
            for (var i = 0; i < dissolveMats.Length; i++)
            {
                if (dissolveMats[i] != null)
                {
                    Destroy(dissolveMats[i]);
                }
            }
            dissolveMats = new Material[0];

            if (rend != null)
            {
                InitDissolveMaterials();
            }
        }

        private void InitDissolveMaterials()
        {
            origMats = new Material[rend.sharedMaterials.Length];
            dissolveMats = new Material[rend.sharedMaterials.Length];

            for (var i = 0; i < rend.sharedMaterials.Length; i++)
            {
                origMats[i] = rend.sharedMaterials[i];
                var orig = origMats[i];
                // new Material(orig) copies the original. After the shader is replaced, the
                // dissolve parameters come from the manager and the standard-shader properties are
                // copied again by name.
                var newMat = new Material(orig);
                newMat.name = "Dissolve " + orig.name;
                newMat.shader = Shader.Find("Dorlenia/Dissolve/Standard Dissolve");

                newMat.SetColor("_DissolveColor", ManagerDissolvenza.instance.dissolveHaloColor);
                newMat.SetTexture("_DissolveTex", ManagerDissolvenza.instance.dissolveMask);
                newMat.SetFloat("_DissolveSize", ManagerDissolvenza.instance.dissolveSize);
                newMat.SetFloat("_Thickness", ManagerDissolvenza.instance.haloThickness);

                newMat.CopyTexturePropertyFrom(orig, "_MainTex", "");
                newMat.CopyColorPropertyFrom(orig, "_Color", "");
                newMat.CopyTexturePropertyFrom(orig, "_MetallicGlossMap", "");
                newMat.CopyFloatPropertyFrom(orig, "_Glossiness", "");
                newMat.CopyFloatPropertyFrom(orig, "_Metallic", "");
                newMat.CopyTexturePropertyFrom(orig, "_BumpMap", "");
                newMat.CopyFloatPropertyFrom(orig, "_BumpScale", "");
                newMat.CopyTexturePropertyFrom(orig, "_DetailNormalMap", "");
                newMat.CopyFloatPropertyFrom(orig, "_DetailNormalMapScale", "");
                newMat.CopyTexturePropertyFrom(orig, "_ParallaxMap", "");
                newMat.CopyFloatPropertyFrom(orig, "_Parallax", "");
                newMat.CopyTexturePropertyFrom(orig, "_OcclusionMap", "");
                newMat.CopyFloatPropertyFrom(orig, "_OcclusionStrength", "");
                newMat.CopyTexturePropertyFrom(orig, "_EmissionMap", "");
                newMat.CopyColorPropertyFrom(orig, "_EmissionColor", "");

                newMat.UpdateMaterialProperties();

                dissolveMats[i] = newMat;
            }
        }

        /// <summary>
        /// Goes from the manager's padded minY to its padded maxY and keeps the current duration
        /// field.
        /// </summary>
        public void StartDissolvenceIn()
        {
            DoStartDissolvence(ManagerDissolvenza.instance.adjustedMinY, ManagerDissolvenza.instance.adjustedMaxY);
        }

        public void StartDissolvenceOut()
        {
            DoStartDissolvence(ManagerDissolvenza.instance.adjustedMaxY, ManagerDissolvenza.instance.adjustedMinY);
        }

        /// <summary>
        /// A duration of zero or less falls back to durationMulti. Whatever the direction, the
        /// lower end is padded down by dissolveSize and the upper end up by haloThickness + 0.01.
        /// With 0.3 and 0.2, (0, 4) becomes (-0.3, 4.21) and (4, 0) becomes (4.21, -0.3).
        /// </summary>
        public void StartDissolvence(float from, float to, float duration = 0)
        {
            if (duration <= 0)
            {
                this.duration = ManagerDissolvenza.instance.durationMulti;
            }
            else
            {
                this.duration = duration;
            }
            if (from < to)
            {
                from = ManagerDissolvenza.instance.AdjustMin(from);
                to = ManagerDissolvenza.instance.AdjustMax(to);
            }
            else
            {
                from = ManagerDissolvenza.instance.AdjustMax(from);
                to = ManagerDissolvenza.instance.AdjustMin(to);
            }
            DoStartDissolvence(from, to);
        }

        void DoStartDissolvence(float from, float to)
        {
            // Re-applies the dissolve copies in case SwitchToOrigMaterial or FreeMaterial ran
            // earlier; after FreeMaterial the copies are rebuilt from the restored originals.
            SwitchToDissolveMaterial();

            fromY = from;
            toY = to;
            for (var i = 0; i < dissolveMats.Length; i++)
            {
                if (dissolveMats[i] != null)
                {
                    dissolveMats[i].SetFloat("_DissolveY", fromY);
                }
            }
            // Resetting time restarts the ease, even if an earlier run was still moving.
            time = 0;
            curY = fromY;
            moving = true;
        }

        /// <summary>
        /// Sets the level at once with no animation. A running animation keeps going and overwrites
        /// this level on the next frame.
        /// </summary>
        public void SetDissolveLevel(float y)
        {
            SwitchToDissolveMaterial();
            curY = y;
            for (var i = 0; i < dissolveMats.Length; i++)
            {
                if (dissolveMats[i] != null)
                {
                    dissolveMats[i].SetFloat("_DissolveY", curY);                    
                }
            }
        }

        void Update()
        {
            if (moving)
            {
                if (time < duration)
                {
                    // Runs on scaled time, so dissolves halt while timeScale is zero. perc can
                    // pass 1 on the last step; Mathf.SmoothStep clamps it, so the value lands at
                    // toY.
                    time += Time.deltaTime;
                    float perc = time / duration;
                    curY = Mathf.SmoothStep(fromY, toY, perc);
                    for (var i = 0; i < dissolveMats.Length; i++)
                    {
                        if (dissolveMats[i] != null)
                        {
                            dissolveMats[i].SetFloat("_DissolveY", curY);
                        }
                    }
                }
                else
                {
                    // The last frame snaps exactly to toY before moving is cleared.
                    curY = toY;
                    for (var i = 0; i < dissolveMats.Length; i++)
                    {
                        if (dissolveMats[i] != null)
                        {
                            dissolveMats[i].SetFloat("_DissolveY", curY);
                        }
                    }
                    moving = false;

                    if (dissolveDoneEvent != null)
                    {
                        // The event is cleared as it fires, so subscribers must re-subscribe for
                        // each run.
                        var doneEvent = dissolveDoneEvent;
                        dissolveDoneEvent = null;
                        doneEvent();
                    }
                }
            }
        }

        /// <summary>
        /// True while dissolve copies exist, that is, after Awake or a rebuild and before
        /// FreeMaterial.
        /// </summary>
        public bool ready
        {
            get
            {
                return dissolveMats.Length > 0;
            }
        }

        /// <summary>
        /// Only the renderer changes; the copies stay alive and keep their level for the next
        /// switch.
        /// </summary>
        public void SwitchToOrigMaterial()
        {
            if (rend != null)
            {
                rend.sharedMaterials = origMats;
            }
        }

        public void SwitchToDissolveMaterial()
        {
            if (rend != null)
            {
                if (dissolveMats.Length == 0)
                {
                    InitDissolveMaterials();
                }
                rend.sharedMaterials = dissolveMats;
            }
        }

        public delegate void MatUpdateCallback(Material mat);

        /// <summary>
        /// Runs the callback on the originals first and then on the copies; after FreeMaterial only
        /// the originals remain.
        /// </summary>
        public void UpdateMaterials(MatUpdateCallback matUpdateCallback)
        {
            foreach (var mat in origMats)
            {
                matUpdateCallback(mat);
            }
            foreach (var mat in dissolveMats)
            {
                matUpdateCallback(mat);
            }
        }
    }
}
