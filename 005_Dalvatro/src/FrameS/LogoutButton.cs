/*
 * Abstract logout button. Subclasses decide what happens after a successful logout and may supply
 * a coroutine to run before the logout request. Logout is refused in offline mode; otherwise the
 * user is asked to confirm. Once confirmed, the optional pre-logout step and a LogoutRequest run
 * in one sequence behind a progress popup, and then success or the error message is shown.
 */
using Dorlenia;
using UnityEngine;
using UnityEngine.Events;

namespace FrameS
{
    using Dorlenia.UI;

    public abstract class LogoutButton : MonoBehaviour
    {
        abstract protected void AfterLogoutSuccess();

        private void Start()
        {
            // If this is the single call mode, disable the logout button.
            if (UserManager.instance.launchedFromUrl)
                gameObject.SetActive(false);
        }

        public virtual void Logout()
        {
            if( UserManager.instance.offlineMode )
            {
                PopupManager.mainPopup.Open("LOGOUT_NEED_CONNECTION", PopupManager.PopupType.alert);
                return;
            }

            // Attached before opening, so the choice popup's yes button runs the logout.
            PopupManager.mainPopup.yesAction += LogoutConfirmed;
            PopupManager.mainPopup.Open( "CONFIRM_LOGOUT", PopupManager.PopupType.choice );
        }

        private void LogoutConfirmed()
        {
            //Coroutine with the logout & more
            SerialCoroutine serial = new SerialCoroutine();

            // Optional subclass step, queued ahead of the logout request.
            BaseCoroutine preLogoutCoroutine = GetPreLogoutCoroutine();
            if( preLogoutCoroutine != null )
                serial.AddChildCoroutine( preLogoutCoroutine.SetWeight( 10 ) );

            serial.AddChildCoroutine( new LogoutRequest() );

            serial.successEvent += LogoutSuccess;
            serial.failureEvent += LogoutFailed;

            // The popup shows progress read from the serial sequence.
            PopupManager.mainPopup.Open( "GENERIC_WAIT", PopupManager.PopupType.progress ).setPercentageProvider( serial );

            //start coroutine, bool = should the coroutine repeat when finished
            serial.Run( false );
        }

        protected virtual BaseCoroutine GetPreLogoutCoroutine()
        {
            return null;
        }

        private void LogoutSuccess()
        {
            // AfterLogoutSuccess runs when the user confirms the success popup.
            PopupManager.mainPopup.okAction += AfterLogoutSuccess;
            PopupManager.mainPopup.Open( "LOGOUT_SUCCESS", PopupManager.PopupType.alert );
        }

        private void LogoutFailed( int errorCode, string errorMsg )
        {     
            // Passes the server's error message where other calls pass a text key.
            PopupManager.mainPopup.Open( errorMsg, PopupManager.PopupType.alert );
        }
    }
}
