/*
 * Tints objects by adding one extra material, built on a shared overlay shader, to the end of a
 * renderer's material list, and takes it off again by matching that shader name. The extension
 * methods pass every call to the ColorOverlayManager instance. The manager caches one material per
 * color-and-blink key and keeps a reference count on it, so renderers asking for the same overlay
 * share one material, which is destroyed only when its last user removes it. Each material's name
 * equals its dictionary key, and removal uses that name to find the entry to release. Every frame
 * the manager pulses the alpha of blinking materials, and EnableBlink(false) stops the pulse and
 * restores their stored color.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorlenia.ExtendVector;
using Dorlenia.ExtendColors;
using System.Linq;

namespace Dorlenia.Lib3D
{
    /// <summary>
    /// GameObject and Renderer extensions that only forward to ColorOverlayManager.instance, so the
    /// manager is reached the same way from either kind of target.
    /// </summary>
    public static class ColorOverlayObjectExtension
    {
        public static void SetOverlayColor(this GameObject obj, Color color, bool recurseChildrens = false, bool includeInactive = true, ObjectValidateFunction validateFunction = null, bool blinking = false)
        {
            ColorOverlayManager.instance.SetOverlayColor(obj, color, recurseChildrens, includeInactive, validateFunction, blinking);
        }

        public static void SetOverlayColor(this Renderer renderer, Color color, bool blinking = false)
        {
            ColorOverlayManager.instance.SetOverlayColor(renderer, color, blinking);
        }

        public static void RemoveOverlayColor(this GameObject obj, bool recurseChildrens = false, bool includeInactive = true)
        {
            ColorOverlayManager.instance.RemoveOverlayColor(obj, recurseChildrens, includeInactive);
        }

        public static void RemoveOverlayColor(this Renderer renderer)
        {
            ColorOverlayManager.instance.RemoveOverlayColor(renderer);
        }

        /// <summary>
        /// Only the first Renderer that GetComponentInChildren returns (the object itself or a
        /// descendant) is checked, so an overlay on a different child is not reported.
        /// </summary>
        public static bool HasOverlayColor(this GameObject obj, bool includeInactive = true)
        {
            Renderer rend = obj.GetComponentInChildren<Renderer>(includeInactive);
            return ColorOverlayManager.instance.HasOverlayColor(rend);
        }
        public static bool HasOverlayColor(this Renderer renderer)
        {
            return ColorOverlayManager.instance.HasOverlayColor(renderer);
        }

        /// <summary>
        /// As in HasOverlayColor, only the first Renderer found is read; the result is null when
        /// there is no renderer or it carries no overlay.
        /// </summary>
        public static Color? GetOverlayColor(this GameObject obj, bool includeInactive = true)
        {
            Renderer rend = obj.GetComponentInChildren<Renderer>(includeInactive);
            return ColorOverlayManager.instance.GetOverlayColor(rend);
        }
        public static Color? GetOverlayColor(this Renderer renderer)
        {
            return ColorOverlayManager.instance.GetOverlayColor(renderer);
        }
    }

    public class ColorOverlayManager : LazyCreateSingleton<ColorOverlayManager>
    {
        /// <summary>
        /// Overlay materials are recognised by this shader name alone, so any material using this
        /// shader counts as an overlay when it is read or removed.
        /// </summary>
        static readonly string OVERLAY_SHADER_NAME = "Dorlenia/Decal/Color Overlay";

        /// <summary>
        /// The two prefixes give blinking and steady materials of the same color different keys,
        /// and Update and EnableBlink pick out blinking ones by the blinking prefix.
        /// </summary>
        static readonly string KEY_PREFIX = "ColorOverlay";
        static readonly string BLINKING_KEY_PREFIX = "BlinkingOverlay";

        public bool blinkEnabled { get; private set; } = true;
        /// <summary>
        /// Alpha pulses between minAlpha and maxAlpha once every blinkPeriod seconds; Update shows
        /// the curve.
        /// </summary>
        public float minAlpha = .1f;
        public float maxAlpha = .7f;
        public float blinkPeriod = 2f;
        /// <summary>
        /// Phase within the current period, in unscaled seconds. Starting at 0.5 in a 2-second
        /// period puts the first frame a quarter of the way into the rise.
        /// </summary>
        float time = 0.5f;

        /// <summary>
        /// A cached overlay material together with the number of renderer assignments that
        /// currently use it.
        /// </summary>
        class OverlayMatData
        {
            public Material material;
            public int refCount;
        }

        /// <summary>
        /// Keyed by the string from GetKey, which is also the name of the material it holds.
        /// </summary>
        private Dictionary<string, OverlayMatData> materialsDictionary = new Dictionary<string, OverlayMatData>();
        /// <summary>
        /// Blink state from before the latest EnableBlink call; it is used to spot a change from
        /// enabled to disabled.
        /// </summary>
        private bool lastBlink;

        /// <summary>
        /// With recursion, every renderer under obj (obj included, and inactive ones if
        /// includeInactive is set) that passes validateFunction gets the overlay, and
        /// validateFunction is given each renderer's own GameObject. Without recursion, only a
        /// Renderer directly on obj is considered.
        /// </summary>
        public void SetOverlayColor(GameObject obj, Color color, bool recurseChildrens = false, bool includeInactive = true, ObjectValidateFunction validateFunction = null, bool blinking = false)
        {
            if (recurseChildrens)
            {
                Renderer[] renders = obj.GetComponentsInChildren<Renderer>(includeInactive);
                foreach (Renderer rend in renders)
                {
                    if (validateFunction == null || validateFunction(rend.gameObject))
                    {
                        SetOverlayColor(rend, color, blinking);
                    }
                }
            }
            else
            {
                Renderer rend = obj.GetComponent<Renderer>();
                if (rend != null)
                {
                    if (validateFunction == null || validateFunction(obj))
                    {
                        SetOverlayColor(rend, color, blinking);
                    }
                }
            }
        }

        public void SetOverlayColor(Renderer renderer, Color color, bool blinking = false)
        {
            if (renderer == null)
            {
                return;
            }
            // Returning when the renderer already has an overlay with the same key stops a
            // repeated request from raising the reference count. Otherwise the old overlay is
            // released first, so a renderer carries only one overlay from this manager.
            if (GetOverlayColorKey(renderer) == GetKey(color, blinking))
            {
                return;
            }
            RemoveOverlayColor(renderer);
            var matData = GetMaterialForColor(color, blinking);
            List<Material> materials = new List<Material>();
            // Adding the overlay after the existing materials keeps the originals at their
            // indices; Unity draws the last submesh again with any material beyond the submesh
            // count.
            renderer.GetSharedMaterials(materials);
            materials.Add(matData.material);
            // Assigning the array back is what changes the renderer; editing the list alone has no
            // effect on it.
            renderer.sharedMaterials = materials.ToArray();
        }

        public void RemoveOverlayColor(GameObject obj, bool recurseChildrens = false, bool includeInactive = true)
        {
            if (recurseChildrens)
            {
                Renderer[] renders = obj.GetComponentsInChildren<Renderer>(includeInactive);
                foreach (Renderer rend in renders)
                {
                    RemoveOverlayColor(rend);
                }
            }
            else
            {
                Renderer rend = obj.GetComponent<Renderer>();
                if (rend != null)
                {
                    RemoveOverlayColor(rend);
                }
            }
        }

        public void RemoveOverlayColor(Renderer renderer)
        {
            if (renderer == null)
            {
                return;
            }
            List<Material> materials = new List<Material>();
            renderer.GetSharedMaterials(materials);
            // A renderer with one material or none is treated as having no overlay, here and in
            // the read methods below.
            if (materials.Count <= 1)
            {
                return;                
            }            
            // Matches are collected first because the list cannot be changed while it is being
            // enumerated.
            List<Material> toRemove = new List<Material>();
            foreach (var mat in materials)
            {
                if (mat.shader.name == OVERLAY_SHADER_NAME)
                {
                    toRemove.Add(mat);
                }
            }
            foreach (var mat in toRemove)
            {
                materials.Remove(mat);
                // Each removed material releases one reference under its name, which
                // GetMaterialForColor set to the key.
                RemoveMatReference(mat.name);
            }
            renderer.sharedMaterials = materials.ToArray();
        }

        public bool HasOverlayColor(Renderer renderer)
        {
            if (renderer == null)
            {
                return false;
            }
            List<Material> materials = new List<Material>();
            renderer.GetSharedMaterials(materials);
            if (materials.Count <= 1)
            {
                return false;
            }
            foreach (var mat in materials)
            {
                if (mat.shader.name == OVERLAY_SHADER_NAME)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the name (which is the key) of the first overlay material, so SetOverlayColor
        /// can detect a repeated request.
        /// </summary>
        private string GetOverlayColorKey(Renderer renderer)
        {
            if (renderer == null)
            {
                return null;
            }
            List<Material> materials = new List<Material>();
            renderer.GetSharedMaterials(materials);
            if (materials.Count <= 1)
            {
                return null;
            }
            foreach (var mat in materials)
            {
                if (mat.shader.name == OVERLAY_SHADER_NAME)
                {
                    return mat.name;
                }
            }
            return null;
        }

        public Color? GetOverlayColor(Renderer renderer)
        {
            if (renderer == null)
            {
                return null;
            }
            List<Material> materials = new List<Material>();
            renderer.GetSharedMaterials(materials);
            if (materials.Count <= 1)
            {
                return null;
            }
            foreach (var mat in materials)
            {
                if (mat.shader.name == OVERLAY_SHADER_NAME)
                {
                    // Gives back the stored color; for a blinking material the alpha is whatever
                    // Update wrote last.
                    return mat.GetColor("_Color");
                }
            }
            return null;
        }

        /// <summary>
        /// Destroys every cached material and empties the cache whatever the reference counts are;
        /// material arrays on renderers are not changed here.
        /// </summary>
        public void FreeAllColors()
        {
            foreach(var mat_i in materialsDictionary.Values)
            {
                Destroy(mat_i.material);
            }
            materialsDictionary.Clear();
        }

        public void DebugPrint()
        {
            if (materialsDictionary.Count <= 0)
            {
                Debug.Log("no overlay material at the moment");
            }
            else
            {
                foreach (var mat_i in materialsDictionary.Values)
                {
                    Debug.Log(mat_i.material.name + ", refCount=" + mat_i.refCount);
                }
            }
        }

        /// <summary>
        /// Opaque red without blinking gives "ColorOverlay " followed by the hex text from
        /// ToHexString; the same color with blinking gives "BlinkingOverlay " followed by the same
        /// text.
        /// </summary>
        private string GetKey(Color color, bool blinking)
        {
            string key = color.ToHexString(true, true);
            if (blinking)
            {
                key = BLINKING_KEY_PREFIX + " " + key;
            }
            else
            {
                key = KEY_PREFIX + " " + key;
            }
            return key;
        }

        /// <summary>
        /// Reuses the cached material for the key, or creates one with the overlay shader, names it
        /// after the key and sets _Color. Either way the count goes up by one, and one
        /// RemoveMatReference call balances it when the overlay is removed.
        /// </summary>
        private OverlayMatData GetMaterialForColor(Color color, bool blinking)
        {
            OverlayMatData dict = null;
            string key = GetKey(color, blinking);
            if (materialsDictionary.ContainsKey(key))
            {
                dict = materialsDictionary[key];
            }
            else
            {
                dict = new OverlayMatData();
                dict.material = new Material(Shader.Find(OVERLAY_SHADER_NAME));
                dict.material.name = key;
                dict.material.SetColor("_Color", color);
                materialsDictionary.Add(key, dict);
            }
            ++dict.refCount;
            return dict;
        }

        /// <summary>
        /// A missing key is logged and otherwise ignored. When references reach zero the material
        /// is destroyed and its entry removed, so the next request for that key builds a new
        /// material.
        /// </summary>
        private void RemoveMatReference(string key)
        {
            if (!materialsDictionary.ContainsKey(key))
            {
                Debug.LogError("material not present in dictionary");
                return;
            }

            var dict = materialsDictionary[key];
            --dict.refCount;
            if (dict.refCount <= 0)
            {
                Destroy(dict.material);
                materialsDictionary.Remove(key);
            }
        }

        /// <summary>
        /// Colors are restored only on a change from enabled to disabled; enabling again simply
        /// lets Update resume the pulse.
        /// </summary>
        public void EnableBlink(bool enable)
        {
            lastBlink = blinkEnabled;
            blinkEnabled = enable;
            if (!blinkEnabled && lastBlink)
            {
                foreach(var item in materialsDictionary.Where(x=>x.Key.StartsWith(BLINKING_KEY_PREFIX)).Select(x => x.Value.material))
                {
                    //colore chiave
                    string colorString = item.name.Substring(Mathf.Max(0, item.name.Length - 9));

                    // The color is parsed back from the last nine characters of the material name
                    // (Mathf.Max keeps the start index at zero for shorter names), and it replaces
                    // the pulsed color.
                    item.SetColor("_Color", colorString.ColorFromHexString());
                }
            }

        }

        /// <summary>
        /// Runs on unscaled time, so blinking continues while timeScale is zero. The while loop
        /// wraps the phase even after a frame longer than a whole period.
        /// </summary>
        private void Update()
        {
            if (blinkEnabled)
            {
                time += Time.unscaledDeltaTime;
                while (time > blinkPeriod)
                {
                    time -= blinkPeriod;
                }
                float linearPerc = time / blinkPeriod;
                // The first half of the period rises and the second half falls. With blinkPeriod
                // 2, minAlpha 0.1 and maxAlpha 0.7: time 0.5 gives linearPerc 0.25 and
                // SmoothStep(0.1, 0.7, 0.5) = 0.4; time 1.0 gives 0.7; time 1.5 gives
                // SmoothStep(0.7, 0.1, 0.5) = 0.4.
                float alpha = linearPerc > 0.5f ? Mathf.SmoothStep(maxAlpha, minAlpha, (linearPerc - 0.5f) * 2) : Mathf.SmoothStep(minAlpha, maxAlpha, linearPerc * 2);
                foreach (var mat in materialsDictionary.Where(x => x.Key.StartsWith(BLINKING_KEY_PREFIX)).Select(x => x.Value.material))
                {
                    // Only alpha is replaced, so the RGB set from the key stays as it is.
                    Color oldColor = mat.GetColor("_Color");
                    oldColor.a = alpha;
                    mat.SetColor("_Color", oldColor);
                }
            }
        }
    }
}
