/*
 * Toggles between a default image container and a custom one. ShowDefault and ShowImage record the
 * sprite, then Show picks which container is active and puts the same sprite into every listed
 * custom Image.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvatro
{
    public class DefaultCustomImage : MonoBehaviour
    {
        [SerializeField]
        private GameObject defaultImageContainer;
        [SerializeField]
        private GameObject customImageContainer;
        [SerializeField]
        private List<Image> customImages;

        private Sprite showingSprite;

        public void ShowDefault()
        {
            showingSprite = null;
            Show(isDefault: true);
        }

        public void ShowImage(Sprite spriteToShow)
        {
            showingSprite = spriteToShow;
            Show(isDefault: false);
        }

        private void Show(bool isDefault)
        {
            // A null sprite passed to ShowImage also falls back to the default view, and the
            // custom images are cleared so they keep no stale sprite.
            if (isDefault || showingSprite == null)
            {
                defaultImageContainer.SetActive(true);
                customImageContainer.SetActive(false);
                customImages.ForEach(img => img.sprite = null);
            } else
            {
                defaultImageContainer.SetActive(false);
                customImageContainer.SetActive(true);
                customImages.ForEach(img => img.sprite = showingSprite);
            }
        }
    }
}
