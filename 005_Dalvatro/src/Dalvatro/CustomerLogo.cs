/*
 * Each time the object is enabled, puts the user singleton's company logo into the image, if both
 * exist. One frame later it sets the layout element's preferred width from the rect height and the
 * sprite's proportions.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;
using FrameS;

namespace Dalvatro
{
    [RequireComponent(typeof(LayoutElement))]   
    public class CustomerLogo : MonoBehaviour
    {
        [SerializeField] private Image logoImage;

        private LayoutElement logoLayoutElement;

        private void OnEnable()
        {
            if (logoLayoutElement == null)
            {
                logoLayoutElement = GetComponent<LayoutElement>();
            }
            if (LazyCreateSingleton<UserManager>.instance.companyLogo != null && logoImage != null)
            {
                SetLogo(LazyCreateSingleton<UserManager>.instance.companyLogo);
                // Waits for end of frame so layout has set the rect height first. For example,
                // height 100 and a 300×200 texture give width 150, while a 400×100 texture is
                // capped at 233.
                StartCoroutine(AdaptImage());
            }
        }

        private void SetLogo(Sprite logo)
        {
            logoImage.sprite = logo;
        }

        private IEnumerator AdaptImage()
        {
            yield return new WaitForEndOfFrame();
            Sprite logoSprite = logoImage.sprite;
            
            if (logoSprite != null)
            {
                logoLayoutElement.preferredWidth = ImageUtils.CalculateHorizontalDim(((RectTransform)logoLayoutElement.transform).rect.height,logoSprite);
            }
        }
    }
}
