/*
 * Fills the home header with the company logo, a translated greeting that includes the logged
 * user's nickname, and a message. These appear in a standard and a compact layout, and SetMode
 * switches between them. Both layouts get the same logo and message. At the end of a frame,
 * AdaptImage sets each logo's LayoutElement width with ImageUtils.CalculateHorizontalDim, using
 * the rect height and the sprite. It runs on enable and again after a mode switch if either width
 * is still zero.
 */
using System.Collections;
using FrameS;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Dorlenia;

namespace Dalvatro
{
    public class HomeTopArea : SingleAccessPoint<HomeTopArea>
    {
        [Header("Standard")]
        [SerializeField]
        private GameObject standardContainer;
        [SerializeField]
        private Image logoIcon;
        [SerializeField]
        private LayoutElement logoLayoutElement;
        [SerializeField]
        private TMP_Text homeTitle;
        [SerializeField]
        private TMP_Text homeMessage;

        [Header("Compact")]
        [SerializeField]
        private GameObject compactContainer;
        [SerializeField]
        private Image logoIconCompact;
        [SerializeField]
        private LayoutElement logoLayoutElementCompact;
        [SerializeField]
        private TMP_Text homeMessageCompact;

        void Start()
        {
            // Without a company logo the sprites set in the inspector remain.
            if (LazyCreateSingleton<UserManager>.instance.companyLogo != null)
            {
                SetLogo(LazyCreateSingleton<UserManager>.instance.companyLogo);
            }
            // SetTitle receives the whole translated HOME_TITLE text, not just a user name as its
            // parameter name suggests.
            SetTitle(TextManager.Translate("HOME_TITLE", LazyCreateSingleton<UserManager>.instance.loggedUser.nickName));
        }

        private void OnEnable()
        {
            StartCoroutine(AdaptImage());
        }
        
        public void SetLogo(Sprite logo)
        {
            if (logoIcon != null)
            {
                logoIcon.sprite = logo;
            }

            if (logoIconCompact != null)
            {
                logoIconCompact.sprite = logo;
            }
        }

        public void SetTitle(string userName)
        {
            // Only the standard layout has a title; the compact layout shows no title text.
            homeTitle.text = userName;
        }

        public void SetMessage(string message)
        {
            homeMessage.text = message;
            homeMessageCompact.text = message;
        }

        public void SetMode(bool isCompact)
        {
            standardContainer.SetActive(!isCompact);
            compactContainer.SetActive(isCompact);

            // A zero preferredWidth means that layout's logo has not been given a width yet. The
            // coroutine runs again to measure it after this frame's layout.
            if (logoLayoutElement.preferredWidth == 0 || logoLayoutElementCompact.preferredWidth == 0)
            {
                StartCoroutine(AdaptImage());
            }
        }

        private IEnumerator AdaptImage()
        {
            // Waiting for the end of the frame lets layout finish, so the rect heights read below
            // are current.
            yield return new WaitForEndOfFrame();
            var logo = logoIcon.sprite;
            // A null sprite leaves that layout's width unchanged.
            if (logo != null)
            {
                logoLayoutElement.preferredWidth = ImageUtils.CalculateHorizontalDim(((RectTransform)logoLayoutElement.transform).rect.height, logo);
            }
            logo = logoIconCompact.sprite;
            if (logo != null)
            {
                logoLayoutElementCompact.preferredWidth = ImageUtils.CalculateHorizontalDim(((RectTransform)logoLayoutElementCompact.transform).rect.height, logo);
            }
        }
    }
}
