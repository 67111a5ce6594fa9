/*
 * Shows a step's 2D image in a UI Image. It builds a Sprite from a loaded Texture2D and keeps both
 * references so FreeImage can destroy them. Show2DImageCheck lets a caller skip a reload when the
 * requested name matches the current sprite. Image2DReady and Image2DFailure handle the load
 * result; on failure a placeholder sprite is shown. The fullscreen subclass copies the sprite into
 * a second Image, switches which of the two is active, and leaves fullscreen when disabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvatro
{
    public class StepImageHandler : MonoBehaviour
    {
        [SerializeField] protected Image stepImage;
        [SerializeField, Tooltip("placeholder image for image 2D when an error happens")] protected Sprite errorImage;

        private Texture2D stepTex;
        protected Sprite stepSprite;

        public bool Show2DImageCheck(string newImageName)
        {
            // This works because Image2DReady names the sprite after the image. After FreeImage
            // the sprite is null, so the method returns false and the caller has to load again.
            var same = (stepSprite != null) && (newImageName == stepSprite.name);
            if (same)
            {
                ShowHidePanel(true);
            }
            return same;
        }

        public virtual void Image2DReady(Texture2D stepTex, String imageName)
        {
            ShowHidePanel(true);
            this.stepTex = stepTex;
            this.stepTex.name = imageName;
            // Uses the whole texture as the rect, a centered pivot and 100 pixels per unit.
            stepSprite = Sprite.Create(stepTex, new Rect(0, 0, stepTex.width, stepTex.height), new Vector2(0.5f, 0.5f), 100.0f);
            stepSprite.name = imageName;
            stepImage.sprite = stepSprite;
        }

        public virtual void Image2DFailure()
        {
            // The previous texture and sprite are destroyed first. errorImage is assigned only to
            // the Image and never to stepSprite, so a later FreeImage does not destroy it.
            FreeImage();
            ShowHidePanel(true);
            stepImage.sprite = errorImage;
        }

        public virtual void ShowHidePanel(bool show)
        {
            stepImage.gameObject.SetActive(show);
        }

        public virtual void FreeImage()
        {
            if (stepImage != null)
            {
                stepImage.sprite = null;
            }
            // Both references are cleared, so Show2DImageCheck reports no current image
            // afterwards.
            Destroy(stepSprite);
            stepSprite = null;

            Destroy(stepTex);
            stepTex = null;
        }
    }
    public class StepImageHandlerFullscreen : StepImageHandler
    {
        [Header("Fullscreen")]
        [SerializeField] Image stepImageFullscreen;
        bool isFullscreen;

        private void OnDisable()
        {
            SetFullscreen(false);
        }

        /// <summary>
        /// Copies the sprite into the fullscreen Image and hides that Image, which always leaves
        /// fullscreen mode.
        /// </summary>
        void Init(Sprite sprite)
        {
            if(stepImageFullscreen !=null){
                stepImageFullscreen.sprite = sprite;
                stepImageFullscreen.gameObject.SetActive(false);
            }
            isFullscreen = false;
        }

        public void OnClickFullscreen()
        {
            SetFullscreen(!isFullscreen);
        }

        void SetFullscreen(bool isFullscreen)
        {
            this.isFullscreen = isFullscreen;

            if (stepImageFullscreen != null)
            {
                stepImage.gameObject.SetActive(!isFullscreen);
                stepImageFullscreen.gameObject.SetActive(isFullscreen);
            }
        }

        public override void Image2DReady(Texture2D stepTex, String imageName)
        {
            base.Image2DReady(stepTex, imageName);
            Init(stepSprite);
            // Shows the panel again because the base call invoked the overridden ShowHidePanel
            // while isFullscreen could still be true; after Init this shows the normal Image.
            ShowHidePanel(true);
        }

        public override void Image2DFailure()
        {
            base.Image2DFailure();
            Init(errorImage);
        }

        public override void ShowHidePanel(bool show)
        {
            if (show)
            {
                stepImage.gameObject.SetActive(!isFullscreen);
                stepImageFullscreen.gameObject.SetActive(isFullscreen);
            }
            else
            {
                stepImage.gameObject.SetActive(false);
                stepImageFullscreen.gameObject.SetActive(false);
            }
        }

        public override void FreeImage()
        {
            base.FreeImage();
            Init(null);
        }
    }
}
