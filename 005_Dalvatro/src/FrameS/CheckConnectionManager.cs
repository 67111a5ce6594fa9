/*
 * Each class here builds a coroutine that one step of a startup sequence can run.
 * CheckCredentialsExpiration warns when the user's licence is close to expiring.
 * CustomerLogoDownloader fetches the company logo and falls back to a default one.
 * CheckConnectionManager decides whether to run in offline mode and adds an installer step. The
 * first two finish with a WaitForEventCoroutine, which is unlocked either when a popup's OK is
 * pressed or directly when there is nothing to show.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.HTTP;
using Dorlenia.UI;

namespace FrameS
{
    public abstract class AbstractAsyncBehaviourPanel : MonoBehaviour
    {
        public abstract CoroutineInterface GetOpenIfNeededCoroutine();
    }
    
    /// <summary>
    /// Warns when the licence expires within DAYS_LIMIT_EXPIRY_WARNING days.
    /// </summary>
    public class CheckCredentialsExpiration : AbstractAsyncBehaviourPanel
    {
        [SerializeField]
        private int DAYS_LIMIT_EXPIRY_WARNING = 14;

        private WaitForEventCoroutine waitExpiryPopup;
        
        public override CoroutineInterface GetOpenIfNeededCoroutine()
        {
            // Stops and drops the wait from any earlier call, so a popup from that run cannot
            // unlock the new sequence.
            waitExpiryPopup?.Stop();
            waitExpiryPopup = null;

            var panelCoroutine = new SerialCoroutine();
            panelCoroutine.AddChildCoroutine(new DelegateCoroutine(() =>
            {
                // The lambda reads the waitExpiryPopup field when it runs, not when it is built.
                // The field is assigned further down, before the sequence starts, so the lambda
                // sees the new wait.
                var time = TimeUtility.UnixTimeStampToDateTime(UserManager.instance.loggedUser.expireTime);
                var timeSpan = time.Subtract(System.DateTime.Now);
                // TimeSpan.Days truncates toward zero. For example, 14 days 23 hours left gives
                // 14, so the popup shows, while 15 days left gives 15 and nothing shows. An
                // expired licence gives a negative count, which also shows the popup.
                if (timeSpan.Days <= DAYS_LIMIT_EXPIRY_WARNING)
                {
                    Debug.Log("license expiry: " + time + " current time: " + System.DateTime.Now +
                              " days left: " + timeSpan.Days + " hours left: " + timeSpan.Hours);
                    PopupManager.mainPopup.okAction += waitExpiryPopup.UnlockEvent;
                    PopupManager.mainPopup
                        .Open("", PopupManager.PopupType.alert, false, false)
                        .SetMessage("LICENSE_NEAR_TO_EXPIRATION", timeSpan.Days, timeSpan.Hours);
                }
                else
                {
                    // No popup in this case. The wait is unlocked immediately and the field is
                    // cleared.
                    waitExpiryPopup?.UnlockEvent();
                    waitExpiryPopup = null;
                }
            }, 0));

            waitExpiryPopup = new WaitForEventCoroutine();
            panelCoroutine.AddChildCoroutine(waitExpiryPopup);

            return panelCoroutine;
        }
    }

    public class CustomerLogoDownloader : AbstractAsyncBehaviourPanel
    {
        public Sprite defaultCompanyLogo;

        private WaitForEventCoroutine waitLogo;

        /// <summary>
        /// The sequence is built so that a failed download can be ignored. Both the sequence and
        /// the downloader are flagged for this, and the failure handler then shows an alert and
        /// sets the default logo.
        /// </summary>
        public override CoroutineInterface GetOpenIfNeededCoroutine()
        {
            waitLogo?.Stop();
            waitLogo = null;

            var panelCoroutine = new SerialCoroutine();
            var logoDownloaderCoroutine = new LogoDownloader();
            panelCoroutine.ignoreChildFailure = true;
            logoDownloaderCoroutine.canIgnoreFailureAsChild = true;
            // When the download begins, a progress popup opens and reads its percentage from the
            // downloader.
            logoDownloaderCoroutine.beginEvent += () =>
            {
                PopupManager.mainPopup
                    .Open("LOADING", PopupManager.PopupType.progress, false, false)
                    .setPercentageProvider(logoDownloaderCoroutine);
            };
            logoDownloaderCoroutine.successEvent += () => { onGetLogoSuccess(logoDownloaderCoroutine.GetContent()); };
            logoDownloaderCoroutine.failureEvent += onGetLogoFailure;
            panelCoroutine.AddChildCoroutine(logoDownloaderCoroutine);

            waitLogo = new WaitForEventCoroutine();
            panelCoroutine.AddChildCoroutine(waitLogo);

            return panelCoroutine;
        }

        private void onGetLogoSuccess(Texture2D tex)
        {
            UserManager.instance.companyLogo = tex.CreateSpriteFromTexture();
            waitLogo?.UnlockEvent();
            waitLogo = null;
        }

        private void onGetLogoFailure(int errorCode, string errorMsg)
        {
            Debug.LogWarning("Logo download error code " + errorCode + ": " + errorMsg);
            // The wait is unlocked only when the user confirms the error popup.
            PopupManager.mainPopup.okAction += waitLogo.UnlockEvent;
            PopupManager.mainPopup.Open("LOGO_ERROR", PopupManager.PopupType.alert, false, false);
            UserManager.instance.companyLogo = defaultCompanyLogo;
        }
    }


    public class CheckConnectionManager : AbstractAsyncBehaviourPanel
    {
        /// <summary>
        /// With simulateOffline set it forces offline mode and returns null, so callers must accept
        /// a null coroutine.
        /// </summary>
        public override CoroutineInterface GetOpenIfNeededCoroutine()
        {
            if (GenericSettings<Configuration>.instance.simulateOffline)
            {
                UserManager.instance.offlineMode = true;
                return null;
            }

            var panelCoroutine = new SerialCoroutine();
            panelCoroutine.SetName("CheckConnectionManager");
            panelCoroutine.AddChildCoroutine(new DelegateCoroutine(() =>
            {
                PopupManager.mainPopup.Open("GENERIC_WAIT", PopupManager.PopupType.waiting, false, false);
            }, 0));

            var checkConnection = new CheckConnectionCoroutine(GenericSettings<Configuration>.instance.webPageUrl);
            checkConnection.successEvent += () =>
            {
                // On success, offline mode is the inverse of the check's result. A true result
                // means online.
                UserManager.instance.offlineMode = !checkConnection.GetContent();
            };
            panelCoroutine.AddChildCoroutine(checkConnection);

            // The installer step is optional. Failure flags are set only when that step exists, so
            // a failing installer does not stop the sequence.
            var panel = Installer.GetOpenIfNeededCoroutine(GenericSettings<Dalvatro_AppSettings>.instance.checkNewVersion);
            if (panel != null)
            {
                panelCoroutine.ignoreChildFailure = true;
                panel.canIgnoreFailureAsChild = true;
                panelCoroutine.AddChildCoroutine(panel);
            }

            return panelCoroutine;
        }
    }
}
