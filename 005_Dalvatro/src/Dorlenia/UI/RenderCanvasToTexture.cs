/*
 * Renders a UI canvas into a texture via the RenderToTexture base. When autoDisableCanvas is set,
 * the canvas's object is switched off after Awake and after each render.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.UI {
    [RequireComponent(typeof(CanvasScaler))]
    public class RenderCanvasToTexture : RenderToTexture {
        public bool autoDisableCanvas = true;

        CanvasScaler canvas;
        protected override void Awake() {
            base.Awake();
            canvas = GetComponent<CanvasScaler>();
            if(autoDisableCanvas && canvas!=null) {
                canvas.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Turns off forceSquare and forcePow2 before asking GetAdjustedSize for the size, then
        /// sets the scaler's reference resolution to that size and returns it.
        /// </summary>
        public Vector2 SetSize(int sizeX, int sizeY) {
            forceSquare=false;
            forcePow2=false;
            textureSizeX=sizeX;
            textureSizeY=sizeY;
            Vector2 adjusted = GetAdjustedSize();
            canvas.referenceResolution=adjusted;
            return adjusted;
        }

        public Texture2D CreateTextureFromCanvas(bool wantAlpha = true) {
            Texture2D result = RenderCameraToTexture(wantAlpha);
            if(autoDisableCanvas) {
                canvas.gameObject.SetActive(false);
            }
            return result;
        }
    }
}
