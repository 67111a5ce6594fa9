/*
 * Shows an image file from the shared path on a 3D multimedia panel. Init applies transparency and
 * starts loading, and the loaded texture becomes a sprite on the Image. ShowContent sizes the
 * panel to the texture's aspect ratio and reveals the image, so it needs a loaded texture.
 * TranslateMedia frees the current resources and reloads from the translated file name.
 * FreeResource stops any loader and destroys the sprite and texture.
 */
using UnityEngine;
using System.IO;
using Dorlenia;
using UnityEngine.UI;

namespace FrameS{
    public class Image3D : Multimedia3D
    {
        [Header("Image")]
        [SerializeField] private Image image;

        private Texture2D texture;
        private Sprite    sprite;
        private CoroutineProvider<Texture2D> loader;

        public override void Init(MultimediaManager.MultimediaData data)
        {
            base.Init(data);
            SetTransparency(data.trasparency);
            LoadImage();
        }

        public override void ShowContent()
        {
            base.ShowContent();
            InitSize();
            image.gameObject.SetActive(true);
        }

        private void LoadImage()
        {
			// An earlier loader is stopped before a new one replaces it.
			if(loader != null){
				loader.Stop();
			}

            string imagePathName = Path.Combine(GenericSettings<Configuration>.instance.sharedPath, fileName);
            loader = new ReadTextureCoroutine(imagePathName, ConfigurationManager.useEncryption);
            loader.successEvent += OnContentReady;
            loader.failureEvent += LoaderFailureEvent;
            // The field is cleared when the load ends.
            loader.endEvent += ()=>loader=null;
            loader.Run();
        }
        protected override void OnContentReady()
        {
            texture = loader.GetContent();
            // The sprite spans the whole texture, with a centred pivot and 100 pixels per unit.
            sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100.0f);
            image.sprite = sprite;
            base.OnContentReady();
        }

        private void LoaderFailureEvent(int errorCode, string errorMsg)
        {
            Debug.Log("error loading " + fileName);
            Debug.LogError(errorMsg);

            ShowError();
        }


        private void InitSize()
        {
            Vector3 scale = mainPanel.localScale;
            scale.x = 1f;
            // Width is fixed at 1 and height follows the aspect ratio: a 1920x1080 texture gives y
            // = 1080 / 1920 = 0.5625.
            scale.y = (float)texture.height / texture.width;
            mainPanel.localScale = scale;
        }

        protected override void FreeResource()
        {
            base.FreeResource();
			if(loader != null){
				loader.Stop();
			}
			loader = null;
			
			// The sprite is detached from the Image before the sprite and texture are destroyed.
			if (image!=null){
				image.sprite = null;
			}
			
            Destroy(sprite);
            sprite = null;
			
            Destroy(texture);
            texture = null;
        }

        public void SetTransparency(bool transparence)
        {
            // Transparency disables the panel's own renderer, if it has one, while the image
            // itself stays.
            Renderer editElement = mainPanel.GetComponent<Renderer>();
            if (editElement != null)
                editElement.enabled = !transparence;
        }

        public override void TranslateMedia(string translatedFileName)
        {
            base.TranslateMedia(translatedFileName);
            FreeResource();
            // The image stays hidden while the translated file loads.
            image.gameObject.SetActive(false);
            LoadImage();
        }
    }
}
