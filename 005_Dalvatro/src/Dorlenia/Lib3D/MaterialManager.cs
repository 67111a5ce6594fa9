/*
 * Hands out reference-counted Material instances keyed by material ID, normal-map name and mirror
 * flag, so equal requests share one instance. An ID starting with '#' becomes a Standard-shader
 * material of that colour. Any other ID is cloned from a Resources asset under Materials, falling
 * back to defaultMaterial. Each CreateMaterialFromResources call should be balanced by
 * FreeMaterial with the returned material; the last release destroys it and frees its normal map
 * through TextureManager.
 */
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using Dorlenia.ExtendColors;
using Dorlenia.ExtendMaterials;
using Debug = UnityEngine.Debug;

namespace Dorlenia.Lib3D
{
    [AddComponentMenu("Dorlenia/Lib3D/Materials/MaterialManager")]
    [RequireComponent(typeof(TextureManager))]
    public class MaterialManager : SingleAccessPoint<MaterialManager>
    {
        public Material defaultMaterial;
        public RenderMaterialThumbnail renderThumbnails;

        /// <summary>
        /// Counts one more user even when an existing instance is returned.
        /// </summary>
        public Material CreateMaterialFromResources (string materialID, string normalMap = "", bool mirror = false)
        {
            return AddMat (materialID, normalMap, mirror).mat;
        }

        public void FreeMaterial (Material mat)
        {
            RemoveMat (mat);
        }

        private void DebugPrintAllMaterials ()
        {
            for (int i = 0; i < allMaterials.Count; ++i) {
                MatData md = allMaterials [i];
                VerbosePrint ("mat[" + i.ToString () + "] count=" + md.refCount.ToString () + " id='" + md.matID + "' normal=" + md.normalMap + " mirror=" + md.mirror);
            }
        }

        private MatData FindMat (Material mat)
        {
            return allMaterials.Find (delegate (MatData x) {
                return (x.mat == mat);
            });
        }

        /// <summary>
        /// All three keys must match, so the same ID with a different normal map or mirror flag
        /// gets its own Material.
        /// </summary>
        private MatData FindMat (string materialID, string normal, bool mirror)
        {
            return allMaterials.Find (delegate (MatData x) {
                return (x.matID == materialID && x.normal == normal && x.mirror == mirror);
            });
        }

        private Material LoadMat (string materialID)
        {
            VerbosePrint ("LoadMat " + materialID);

            Material resultMat = null;

            // color string
            if (materialID.StartsWith ("#")) {
                resultMat = new Material (Shader.Find ("Standard"));
                resultMat.color = ColorExtensions.ColorFromHexString (materialID);
            }

            // material pack
            else {
                Material originalMat = Resources.Load<Material> ("Materials/" + materialID);
                if (originalMat == null) {
                    Debug.LogError ("Material " + materialID + " not found");
                    originalMat = defaultMaterial;
                }
                if (originalMat != null) {
                    // The asset is cloned so that the normal map and mirror changes made later do
                    // not alter the shared asset.
                    resultMat = new Material (originalMat);
                }
            }

            return resultMat;
        }

        private void AddNormal (MatData data, string normal)
        {
            VerbosePrint ("AddNormal " + data.matID + " normal " + normal);
            string normalmapFolder = "";
            Texture normalMap = TextureManager.instance.CreateTextureFromPath (normalmapFolder + normal, Dorlenia.Lib3D.TextureManager.TextureFileSource.Resources);
            data.normalMap = normalMap;
            // Decal materials take the normal through DecalMaterialUtility; all others go through
            // the SetDetailNormalMap extension.
            if (DecalMaterialUtility.IsDecalMaterial (data.mat)) {
                DecalMaterialUtility.SetDetailNormal (data.mat, normalMap);
            } else {
                data.mat.SetDetailNormalMap (normalMap);
            }
        }

        private void SetMirror (MatData data)
        {
            // Negating x of both scale and offset flips the texture horizontally: scale (2, 1)
            // with offset (0.25, 0) becomes (-2, 1) and (-0.25, 0).
            if (data.mirror) {
                Vector2 s = data.mat.mainTextureScale;
                s.x = -s.x;
                data.mat.mainTextureScale = s;
                Vector2 o = data.mat.mainTextureOffset;
                o.x = -o.x;
                data.mat.mainTextureOffset = o;
            }
        }

        private MatData AddMat (string materialID, string normal, bool mirror)
        {
            VerbosePrint ("AddMat " + materialID + " normal " + normal + " mirror " + mirror);

            MatData md = FindMat (materialID, normal, mirror);

            if (md == null) {
                VerbosePrint ("\tnew entry");
                md = new MatData ();

                md.matID = materialID;
                md.normal = normal;
                md.mirror = mirror;
                md.mat = LoadMat (materialID);

                if (!string.IsNullOrEmpty (normal)) {
                    AddNormal (md, normal);
                }

                SetMirror (md);

                allMaterials.Add (md);
            }

            // Incremented for both new and found entries, so a fresh entry starts at 1.
            md.refCount++;

            return md;
        }

        private void ReleaseMat (MatData data)
        {
            if (data == null)
                return;

            VerbosePrint ("ReleaseMat " + data.mat.name);

            // Destroy is deferred by 0.1 seconds, but the entry leaves the list at once, so a
            // later request with the same keys loads a new instance.
            if (--data.refCount <= 0) {
                VerbosePrint ("\tdestroy material");
                Destroy (data.mat, 0.1f);
                data.mat = null;
                Texture normalMap = data.normalMap;
                data.normalMap = null;
                allMaterials.Remove (data);
                TextureManager.instance.FreeTexture (normalMap);
            }
        }

        private void RemoveMat (Material toRemove)
        {
            // Unity's overloaded bool test, so a destroyed Material is ignored as well as null; a
            // material not in the list is ignored too.
            if (!toRemove)
                return;

            VerbosePrint ("RemoveMat " + toRemove.name);

            MatData md = FindMat (toRemove);
            if (md == null)
                return;

            ReleaseMat (md);
        }

        /// <summary>
        /// The body is empty, so the messages built by callers are not written anywhere.
        /// </summary>
        private static void VerbosePrint (string msg)
        {
        }

        class MatData
        {
            public string matID = "";
            public string normal = "";
            public bool mirror = false;
            public int refCount = 0;

            public Material mat = null;
            public Texture normalMap = null;
        };

        /// <summary>
        /// One entry per distinct ID, normal and mirror combination currently in use.
        /// </summary>
        List<MatData> allMaterials = new List<MatData> ();
    }
}
