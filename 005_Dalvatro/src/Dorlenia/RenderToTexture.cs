using UnityEngine;

namespace Dorlenia
{
    /// <summary>
    /// Renders what its camera sees on one layer into a new texture on demand; the camera is
    /// turned off so it renders only then.
    /// </summary>
    public class RenderToTexture : MonoBehaviour
    {
        public Camera rtCamera;
        public int layer;
        public int textureSizeX = 256;
        public int textureSizeY = 256;
        public bool forceSquare = true;
        public bool forcePow2 = true;

        protected virtual void Awake()
        {
            if (rtCamera == null)
                rtCamera = GetComponentInChildren<Camera>();
            if (rtCamera != null)
                rtCamera.enabled = false;
        }

        /// <summary>
        /// The texture size: the larger side on both when square, each side rounded up to a power
        /// of two when pow2.
        /// </summary>
        public Vector2 GetAdjustedSize()
        {
            int x = Mathf.Max(textureSizeX, 1);
            int y = Mathf.Max(textureSizeY, 1);
            if (forceSquare)
                x = y = Mathf.Max(x, y);
            if (forcePow2)
            {
                x = Mathf.NextPowerOfTwo(x);
                y = Mathf.NextPowerOfTwo(y);
            }
            return new Vector2(x, y);
        }

        /// <summary>
        /// With alpha the background is transparent. Null without a camera.
        /// </summary>
        public Texture2D RenderCameraToTexture(bool alpha)
        {
            if (rtCamera == null)
            {
                Debug.LogError("RenderToTexture: no camera on " + name);
                return null;
            }
            Vector2 size = GetAdjustedSize();
            RenderTexture rt = new RenderTexture((int)size.x, (int)size.y, 24);
            rtCamera.cullingMask = 1 << layer;
            if (alpha)
            {
                rtCamera.clearFlags = CameraClearFlags.SolidColor;
                rtCamera.backgroundColor = Color.clear;
            }
            rtCamera.targetTexture = rt;
            rtCamera.Render();
            rtCamera.targetTexture = null;
            Texture2D texture = TexturesUtility.RenderTextureToTexture2D(rt);
            rt.Release();
            Destroy(rt);
            return texture;
        }
    }
}
