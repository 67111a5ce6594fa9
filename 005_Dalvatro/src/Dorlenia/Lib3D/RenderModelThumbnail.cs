/*
 * Puts a given model and all its children on the inherited layer and renders the camera into a
 * Texture2D.
 */
using System;
using UnityEngine;
using Dorlenia.ExtendGameObjects;

namespace Dorlenia.Lib3D
{
    [Obsolete("Not yet fully functional")]
    public class RenderModelThumbnail : RenderToTexture
    {
        private GestureOrbitCam orbitCam;

        protected override void Awake()
        {
            base.Awake();
            if (rtCamera != null)
            {
                orbitCam = rtCamera.GetComponent<GestureOrbitCam>();
            }
        }
        public Texture2D CreateTextureFromModel(GameObject targetObj)
        {
            // A null model logs an error and gives null. The model's layer is not restored after
            // rendering.
            if (targetObj == null)
            {
                Debug.LogError("targetObj null");
                return null;
            }

            targetObj.RecursiveSetLayer(layer);

            Texture2D texture = RenderCameraToTexture(true);

            return texture;
        }

    }
}
