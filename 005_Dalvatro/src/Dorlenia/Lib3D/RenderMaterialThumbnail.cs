/*
 * Renders a given material onto this object's renderer and captures the inherited render camera
 * into a Texture2D. RenderMaterialThumbnailCoroutine wraps that call in a coroutine that reports
 * failure when no material is set, and success otherwise. The thumbnail component must have passed
 * Awake before CreateTextureFromMaterial is called.
 */
using UnityEngine;
using Dorlenia.ExtendGameObjects;

namespace Dorlenia.Lib3D
{
    [RequireComponent(typeof(Renderer))]
    public class RenderMaterialThumbnail : RenderToTexture
    {
        private Renderer targetQuad;

        protected override void Awake()
        {
            base.Awake();
            targetQuad = GetComponent<Renderer>();
        }
        /// <summary>
        /// Returns null and logs an error if Awake has not yet found the renderer.
        /// </summary>
        public Texture2D CreateTextureFromMaterial(Material mat)
        {
            if (targetQuad == null)
            {
                Debug.LogError("targetQuad null");
                return null;
            }
            // Puts the quad and its children on the inherited layer before the camera renders.
            targetQuad.gameObject.RecursiveSetLayer(layer);
            targetQuad.sharedMaterial = mat;
            Texture2D texture = RenderCameraToTexture(true);
            // The quad is left without a material afterwards, so it keeps no reference to the
            // caller's material.
            targetQuad.sharedMaterial = null;
            return texture;
        }

    }

    internal class RenderMaterialThumbnailCoroutine : BaseCoroutine, CoroutineProvider<Texture2D>
    {
        private Texture2D texture;
        private RenderMaterialThumbnail renderThumb;
        public Material srcMat;

        public RenderMaterialThumbnailCoroutine(RenderMaterialThumbnail renderThumb, Material srcMat = null)
        {
            this.renderThumb = renderThumb;
            this.srcMat = srcMat;
        }
        public override System.Collections.IEnumerator MainCoroutine()
        {
            if (srcMat == null)
            {
                // Fails with code -1 without rendering.
                this.CallCompletedWithFailure(-1, "srcMat null in RenderMaterialThumbnailCoroutine");
                yield break;
            }
            texture = renderThumb.CreateTextureFromMaterial(this.srcMat);
                // Waits one frame after rendering before reporting success.
                yield return null;
            this.CallCompletedWithSuccess();
        }

        public Texture2D GetContent()
        {
            return texture;
        }

        public void FreeContent()
        {
            Debug.LogWarning("content cant be freed, teture isn't a local resource");
        }
    }
}
