/*
 * Shows a sprite with a placeholder icon while there is none. The component destroys its sprite
 * and texture on destroy, so it owns whatever is assigned to them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FrameS.UI
{
    public class DorleniaImage : MonoBehaviour
    {
        [SerializeField] Image image;
        [SerializeField] Image placeholderIcon;

        Sprite sprite;
        public Sprite Sprite { 
            get => sprite;
            // Assigning also updates the image, keeps its aspect ratio, and toggles the
            // placeholder.
            set {
                sprite = value;
                image.sprite = value;
                image.preserveAspect = true;
                SetPlaceholderIconVisibility();
                        }
        }

        Texture2D texture;
        public Texture2D Texture { get => texture; set => texture = value; }

        void Start()
        {
            //setto i valori perche serve prima della prima chiamata a Sprite
            sprite = image.sprite;
            // This makes the placeholder match an Image that had a sprite assigned before Start.
            SetPlaceholderIconVisibility();
        }

        void SetPlaceholderIconVisibility()
        {
            placeholderIcon.gameObject.SetActive(sprite == null);
            // Greys the image while empty.
            image.color = sprite == null ? Color.grey : Color.white;
        }

        void OnDestroy()
        {
            // This also destroys a sprite copied from the Image in Start.
            Destroy(sprite);
            sprite = null;
            Destroy(texture);
            texture = null;
        }
    }
}
