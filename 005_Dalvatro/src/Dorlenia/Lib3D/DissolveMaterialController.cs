/*
 * Drives a height-based dissolve on the object's Renderer. It swaps in a copy of the renderer's
 * material that uses the dissolve shader and animates that copy's _DissolveY value. Colors, mask,
 * size, thickness, duration and the min and max levels all come from the shared ManagerDissolvenza
 * instance. Awake builds the copy and sets the starting level, the Start methods choose from and
 * to levels, and Update eases curY between them over the manager's duration before firing
 * dissolveDoneEvent once. FreeMaterial restores the original material and destroys the copy, which
 * is rebuilt on the next switch back.
 */
using UnityEngine;
using Dorlenia.ExtendMaterials;

namespace Dorlenia.Lib3D
{
    //------------------------------------------------------------
    // CLASS DissolveMaterialController
    // Gere le Mesh en dissolution
    // Composant necessaire pour faire une dissolution : 
    // Attacher un script DissolveMaterialController a un gameObject avec un MeshRenderer  
    //------------------------------------------------------------
    public class DissolveMaterialController : MonoBehaviour 
    {
        /// <summary>
        /// Null when the object has no Renderer; every method then skips the material work.
        /// </summary>
        private Renderer rend;
        /// <summary>
        /// origMat is the renderer's material when the copy was built; dissolveMat is that copy,
        /// which this component creates and destroys.
        /// </summary>
        private Material origMat, dissolveMat;

        /// <summary>
        /// Fired when a dissolve reaches its target, and emptied at that moment.
        /// </summary>
        public VoidEvent dissolveDoneEvent;

        /// <summary>
        /// True only from a Start call until the frame Update reaches the target.
        /// </summary>
        private bool moving;
        /// <summary>
        /// Seconds elapsed since the current dissolve started.
        /// </summary>
        private float time;
        /// <summary>
        /// fromY and toY bound the current dissolve; curY is the level last written to _DissolveY.
        /// </summary>
        private float fromY, toY, curY;

        void Awake()
        {
            rend = GetComponent<Renderer>();
            if(rend != null)
            {
                InitDissolveMaterials();

                rend.sharedMaterial = dissolveMat;

                // beginVisible makes the maximum level the starting one; otherwise the minimum is
                // used.
                if (SingleAccessPoint<ManagerDissolvenza>.instance.beginVisible)
                {
                    curY = SingleAccessPoint<ManagerDissolvenza>.instance.adjustedMaxY;
                }
                else
                {
                    curY = SingleAccessPoint<ManagerDissolvenza>.instance.adjustedMinY;
                }
            
                SetDissolveLevel(curY);
                
                if (SingleAccessPoint<ManagerDissolvenza>.instance.autoDisable)
                {
                    // Because the event is emptied after it fires, this subscription restores the
                    // original material only after the first completed dissolve.
                    dissolveDoneEvent += FreeMaterial;
                }
            }
        }

        void OnDestroy()
        {
            FreeMaterial();
        }

        /// <summary>
        /// Can run more than once: after the first call dissolveMat is null, so only the material
        /// assignment repeats.
        /// </summary>
        public void FreeMaterial()
        {
            if(rend != null)
            {
                rend.sharedMaterial = origMat;
                if(dissolveMat != null)
                {
                    Destroy(dissolveMat);
                }
                dissolveMat = null;
            }
        }
        
        /// <summary>
        /// Takes the renderer's current sharedMaterial as the new original and rebuilds the copy
        /// from it, so call it after the model's material has been replaced. The renderer is not
        /// switched to the new copy here.
        /// </summary>
        public void RefreshForNewMaterialsOnModel()
        {
            if(dissolveMat != null)
            {
                Destroy(dissolveMat);
            }
            if(rend != null)
            {
                InitDissolveMaterials();
            }
        }
        
        /// <summary>
        /// Needs rend to be set. The copy starts from the original and gets the dissolve shader and
        /// the manager's dissolve settings. The original's texture, color and float properties are
        /// then copied onto it by name.
        /// </summary>
        private void InitDissolveMaterials()
        {
            origMat = rend.sharedMaterial;
            dissolveMat = new Material(origMat);

            dissolveMat.name = "Dissolve " + origMat.name;

            dissolveMat.shader = Shader.Find("Dorlenia/Dissolve/Standard Dissolve");
            
            dissolveMat.SetColor("_DissolveColor", SingleAccessPoint<ManagerDissolvenza>.instance.dissolveHaloColor);
            dissolveMat.SetTexture("_DissolveTex", SingleAccessPoint<ManagerDissolvenza>.instance.dissolveMask);
            dissolveMat.SetFloat("_DissolveSize", SingleAccessPoint<ManagerDissolvenza>.instance.dissolveSize);
            dissolveMat.SetFloat("_Thickness", SingleAccessPoint<ManagerDissolvenza>.instance.haloThickness);

            //MATERIAL COPY STRUCTURE =============================================
            dissolveMat.CopyTexturePropertyFrom(origMat, "_MainTex", "");
            dissolveMat.CopyColorPropertyFrom(origMat, "_Color", "");
            dissolveMat.CopyTexturePropertyFrom(origMat, "_MetallicGlossMap", "");
            dissolveMat.CopyFloatPropertyFrom(origMat, "_Glossiness", "");
            dissolveMat.CopyFloatPropertyFrom(origMat, "_Metallic", "");
            dissolveMat.CopyTexturePropertyFrom(origMat, "_BumpMap", "");
            dissolveMat.CopyFloatPropertyFrom(origMat, "_BumpScale", "");
            dissolveMat.CopyTexturePropertyFrom(origMat, "_DetailNormalMap", "");
            dissolveMat.CopyFloatPropertyFrom(origMat, "_DetailNormalMapScale", "");
            dissolveMat.CopyTexturePropertyFrom(origMat, "_ParallaxMap", "");
            dissolveMat.CopyFloatPropertyFrom(origMat, "_Parallax", "");
            dissolveMat.CopyTexturePropertyFrom(origMat, "_OcclusionMap", "");
            dissolveMat.CopyFloatPropertyFrom(origMat, "_OcclusionStrength", "");
            dissolveMat.CopyTexturePropertyFrom(origMat, "_EmissionMap", "");
            dissolveMat.CopyColorPropertyFrom(origMat, "_EmissionColor", "");
            
            dissolveMat.UpdateMaterialProperties();
        }

        public bool isAnimating
        {
            get { return moving; }
        }

        /// <summary>
        /// Progress of the running dissolve from 0 to 1; for example, 0.5 s into a 2 s duration
        /// gives 0.25. When idle, it is 0 only if curY equals the adjusted minimum exactly, and 1
        /// for any other level.
        /// </summary>
        public float percent {
            get {
                if (moving)
                {
                    return (time / SingleAccessPoint<ManagerDissolvenza>.instance.duration);
                }
                else
                {
                    if (curY != SingleAccessPoint<ManagerDissolvenza>.instance.adjustedMinY)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }

        public void StartDissolvenceIn()
        {
            DoStartDissolvence(SingleAccessPoint<ManagerDissolvenza>.instance.adjustedMinY, SingleAccessPoint<ManagerDissolvenza>.instance.adjustedMaxY);
        }
        public void StartDissolvenceOut()
        {
            DoStartDissolvence(SingleAccessPoint<ManagerDissolvenza>.instance.adjustedMaxY, SingleAccessPoint<ManagerDissolvenza>.instance.adjustedMinY);
        }

        /// <summary>
        /// Direction decides which bound each end gets. Rising from 0 to 5, from goes through
        /// AdjustMin and to through AdjustMax; falling, the other way round.
        /// </summary>
        public void StartDissolvence(float from, float to)
        {
            if(from < to)
            {
                from = SingleAccessPoint<ManagerDissolvenza>.instance.AdjustMin(from); 
                to = SingleAccessPoint<ManagerDissolvenza>.instance.AdjustMax(to); 
            }
            else
            {
                from = SingleAccessPoint<ManagerDissolvenza>.instance.AdjustMax(from);
                to = SingleAccessPoint<ManagerDissolvenza>.instance.AdjustMin(to);
            }
            DoStartDissolvence(from, to);
        }
        
        /// <summary>
        /// Switching first rebuilds the copy if FreeMaterial destroyed it. Resetting time restarts
        /// the ease even when a dissolve is already running.
        /// </summary>
        private void DoStartDissolvence(float from, float to)
        {
            SwitchToDissolveMaterial();
            fromY = from;
            toY = to;
            
            if(dissolveMat != null)
            {
                dissolveMat.SetFloat("_DissolveY", fromY); // HACK : this one avoid visual glitches
            }
            
            time = 0;
            curY = fromY;
            moving = true;
        }

        /// <summary>
        /// Jumps to a level without animating. A running dissolve keeps going and overwrites curY
        /// on its next Update.
        /// </summary>
        public void SetDissolveLevel(float y)
        {
            SwitchToDissolveMaterial();
            
            curY = y;
            if(dissolveMat != null)
            {
                dissolveMat.SetFloat("_DissolveY", curY);
            }
        }

        private void Update()
        {
            if(!moving)
            {
                return; // Early out
            }

            // Example with duration 1, fromY 0 and toY 2: at time 0.5, SmoothStep gives 1. The
            // frame that pushes time past duration still eases, because Mathf.SmoothStep clamps
            // the fraction to 1; the next frame snaps to toY and fires the event. A duration of 0
            // finishes on the first Update.
            if(time < SingleAccessPoint<ManagerDissolvenza>.instance.duration)
            {
                // Scaled frame time, so the dissolve slows down or halts with Time.timeScale.
                time += Time.deltaTime;

                float a = (time / SingleAccessPoint<ManagerDissolvenza>.instance.duration);
                curY = Mathf.SmoothStep(fromY, toY, a);
                
                if(dissolveMat != null)
                {
                    dissolveMat.SetFloat("_DissolveY", curY);
                }
            }
            else
            {
                curY = toY;
                
                if(dissolveMat != null)
                {
                    dissolveMat.SetFloat("_DissolveY", curY);
                }

                moving = false;
                
                if(dissolveDoneEvent != null)
                {
                    // Clearing the event makes all subscribers one-shot. Listeners have to
                    // subscribe again for every dissolve, which they may do while it fires.
                    var doneEvent = dissolveDoneEvent;
                    dissolveDoneEvent = null; // Cleanup callback list ... one shot callback
                    doneEvent();
                }
            }
        }
        
        /// <summary>
        /// Keeps dissolveMat alive so SwitchToDissolveMaterial can reuse it.
        /// </summary>
        public void SwitchToOrigMaterial()
        {
            if(rend != null)
            {
                rend.sharedMaterial = origMat;
            }
        }

        /// <summary>
        /// Rebuilds the copy from the renderer's current material when FreeMaterial has destroyed
        /// it.
        /// </summary>
        public void SwitchToDissolveMaterial()
        {
            if(rend != null)
            {
                if(dissolveMat == null)
                {
                    InitDissolveMaterials();
                }
                rend.sharedMaterial = dissolveMat;
            }
        }
    }
}
