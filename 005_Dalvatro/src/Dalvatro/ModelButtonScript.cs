/*
 * A scroller cell that shows one model: its displayName, whether it can be opened in offline mode,
 * and a thumbnail read asynchronously from the persistent bundle folder. Init stores the model,
 * shows the placeholder and calls RefreshCellView, which updates the label and availability and
 * then calls LoadTexture. curPreviewImage records which thumbnail file is loaded or being loaded,
 * so repeated refreshes do not reload it. StopPreview destroys the texture and sprite this cell
 * created, both when the image changes and when the cell is destroyed. OnClick selects the model
 * in StatusHolder and raises the static onModelSelected shared by all cells.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EnhancedUI.EnhancedScroller;
using Dorlenia;
using FrameS;

namespace Dalvatro
{
    /// <summary>Botão com uma pré-visualização de uma área de treino</summary>
    public class ModelButtonScript : EnhancedScrollerCellView
    {
        [Header("Main Button")]
        [SerializeField] private GameObject placeholderContainer;
        [SerializeField] private GameObject modelImageContainer;
        [SerializeField] private List<Image> modelImages;
        [SerializeField] private TMP_Text label;
        [SerializeField] private AbstractButton mainButton;
        [SerializeField] private GameObject unavailableOfflineMessage;

        /// <summary>
        /// Static, so one listener serves every cell and CreateModelButton. While it is null, a
        /// click only logs an error.
        /// </summary>
        public static VoidEvent onModelSelected;
        protected ModelData modelData;

        // Texture loading
        private ReadTextureCoroutine iconLoader;
        /// <summary>
        /// Owned by this cell: StopPreview destroys it, so a texture passed to
        /// SetTextureIconCallback must not be needed elsewhere afterwards.
        /// </summary>
        private Texture2D modelTexture;
        /// <summary>
        /// File name of the thumbnail that is loaded or requested. It is null after StopPreview or
        /// when the file was missing, which makes the next LoadTexture try again.
        /// </summary>
        private string curPreviewImage;

        public void Init(ModelData modelData)
        {
            this.modelData = modelData;
            ShowDefaultPreview();
            RefreshCellView();
        }

        void OnDestroy()
        {
            StopPreview();
        }

        public override void RefreshCellView()
        {
            base.RefreshCellView();
            if (label != null)
            {
                label.text = modelData.displayName;
            }
            // A model is clickable when it is available offline under the current status filter or
            // the app is not in offline mode. For example, in offline mode an unavailable model
            // gets a disabled button and the unavailable message.
            var available = modelData.IsAvailableOffline(LazyCreateSingleton<StatusHolder>.instance.procedureStatusFilter)
                || !LazyCreateSingleton<UserManager>.instance.offlineMode;

            mainButton.SetInteractable(available);
            unavailableOfflineMessage.SetActive(!available);

            LoadTexture();
        }

        protected virtual void CheckAvatarID() { }

        public void OnClick()
        {
            LazyCreateSingleton<StatusHolder>.instance.selectedModel = modelData;
            if (onModelSelected != null)
            {
                onModelSelected.Invoke();
            }
            else
            {
                Debug.LogError($"ModelButtonScript clicked without an onModelSelected delegate set");
            }
        }

        private void ShowDefaultPreview()
        {
            if (placeholderContainer != null)
            {
                placeholderContainer.SetActive(true);
            }

            if (modelImageContainer != null)
            {
                modelImageContainer.SetActive(false);
            }
        }

        private void ShowPreviewImage()
        {
            if (placeholderContainer != null)
            {
                placeholderContainer.SetActive(false);
            }

            if (modelImageContainer != null)
            {
                modelImageContainer.SetActive(true);
            }
        }

        private void StopPreview()
        {
            iconLoader?.Stop();
            iconLoader = null;
            curPreviewImage = null;
            // Every image shares the one sprite set by SetTextureIcon, so all references are
            // cleared and that sprite is destroyed once, taken from the first image.
            if (modelImages != null && modelImages.Count > 0)
            {
                var imageSprite = modelImages[0].sprite;
                modelImages.ForEach(m => { m.sprite = null; });
                Destroy(imageSprite);
            }
            if (modelTexture)
            {
                Destroy(modelTexture);
                modelTexture = null;
            }
        }

        private void LoadTexture()
        {
            var thumbTexture = modelData?.thumbFileName;
            // If this quick, we already have asked for it
            if (curPreviewImage == thumbTexture)
            {
                // Same file as last time: an empty name means there is no thumbnail, and a null
                // iconLoader means loading has finished, so the image is shown. A loader that is
                // still running is left alone.
                if (string.IsNullOrEmpty(thumbTexture))
                {
                    ShowDefaultPreview();
                }
                else if (iconLoader == null)
                {
                    ShowPreviewImage();
                }

                return;
            }

            ShowDefaultPreview();
            StopPreview();

            // no icon for this model
            if (modelData == null || string.IsNullOrEmpty(modelData.thumbFileName))
            {
                return;
            }

            // Thumbnails are read from the persistent bundle path. If the file is missing, the
            // placeholder stays and curPreviewImage stays null, so the next refresh checks again.
            var texturePath = System.IO.Path.Combine(GenericSettings<Configuration>.instance.persistentBundlePath, modelData.thumbFileName);
            if (System.IO.File.Exists(texturePath))
            {
                curPreviewImage = modelData.thumbFileName;
                iconLoader = new ReadTextureCoroutine(texturePath);
                iconLoader.successEvent += SetTextureIconInternal;
                iconLoader.failureEvent += ImageFailureEvent;
                iconLoader.Run();
            }
        }

        private void ImageFailureEvent(int errorCode, string message)
        {
            ShowDefaultPreview();
            Debug.LogError(message);
        }

        /// <summary>
        /// Clearing iconLoader marks the load as finished, which LoadTexture relies on to show the
        /// image on later refreshes.
        /// </summary>
        private void SetTextureIconInternal()
        {
            modelTexture = iconLoader.GetContent();
            iconLoader = null;
            SetTextureIcon();
        }

        public void SetTextureIconCallback(Texture2D texture)
        {
            StopPreview();
            modelTexture = texture;
            // Uses the bare file name, which is what LoadTexture compares against, so the next
            // LoadTexture keeps this texture.
            curPreviewImage = modelData.thumbFileName;
            SetTextureIcon();
        }

        public void SetTextureIcon()
        {
            // The sprite covers the whole texture, pivoted at its centre at 100 pixels per unit,
            // and is shared by every image in modelImages.
            Sprite itemImage = null;

            if (modelTexture == null)
            {
                ShowDefaultPreview();
                return;
            }

            // Create sprite from texture
            itemImage = Sprite.Create(modelTexture, new Rect(0f, 0f, modelTexture.width, modelTexture.height), new Vector2(0.5f, 0.5f), 100);
            if (modelImages != null && modelImages.Count > 0)
            {
                modelImages.ForEach(m => { m.sprite = itemImage; });
            }

            ShowPreviewImage();
        }

        /// <summary>
        /// Returns the first image's sprite, or null when there are no images, the first entry is
        /// null, or nothing is loaded.
        /// </summary>
        public Sprite GetModelSprite()
        {
            if(modelImages == null || modelImages.Count < 1)
            {
                return null;
            }

            if (modelImages[0] == null)
            {
                return null;
            }

            return modelImages[0].sprite;
        }
    }
}
