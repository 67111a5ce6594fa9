/*
 * Drives the login scene. Start does one-time setup, clears caches and builds a startup sequence
 * from each panel's open-if-needed coroutine. If an encrypted user is stored, the fields are
 * filled and an automatic login is queued at the end; otherwise the login form is shown. Any
 * login, manual or automatic, queues a wait popup, the LoginRequest, an offline warning when
 * needed and the after-login panels. On request success the credentials are saved encrypted. On
 * failure, one of two handlers picks a popup from the error code.
 */
using Dalvatro;
using System.Collections.Generic;
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

namespace FrameS
{
    public class Login : ChangeScene, LoginInterface
    {
        [Space, Header("SCENE")]
        public AbstractLoginUI loginUI = default;

        [Space, Header("DEBUG")]
        public bool verboseDebug = false;
        /// <summary>
        /// When set, StartupSequence returns right after collecting the startup panels.
        /// </summary>
        [HideInInspector] public bool skipLogin = false;

        [Tooltip( "Sequence of async operation to do at application start, before the login" )] 
        public List<AbstractAsyncBehaviourPanel> startupSequence = new List<AbstractAsyncBehaviourPanel>();
        [Tooltip( "Sequence of async operation to do after a successfull login (automatic login included)" )]
        public List<AbstractAsyncBehaviourPanel> afterLoginSequence = new List<AbstractAsyncBehaviourPanel>();

        /// <summary>
        /// Static, so it keeps its value across scene reloads: coming back to this scene skips
        /// logger setup and the permission request, but the cache cleanup and startup sequence run
        /// again.
        /// </summary>
        private static bool initDone = false;

        #region EXECUTION

        void Start()
        {
            if( !initDone )
            {
                LoggerTool.Init();
                AskPermissions();
            }

            //Clean eventual old cache folder.
            Configuration.ClearOldCacheFolders();
            Configuration.ClearTemporaryDecryptCache();
            Debug.Log( "Using server: " + GenericSettings<Configuration>.instance.loginServerURL );
            verboseDebug = false;
            StartupSequence();
            initDone = true;
        }

        private void StartupSequence()
        {
            //Init login UI.
            loginUI.Init( this );
            // Hidden first. It is shown again when no stored user exists, when a login fails or
            // when the user cancels the wait popup.
            loginUI.HideUI();
            //Create startup coroutine sequence.
            SerialCoroutine startupSerial = new SerialCoroutine();
            startupSerial.SetName( "Login.StartupSequence" );
            foreach( AbstractAsyncBehaviourPanel element in startupSequence )
            {
                // Null entries in the list, and panels that have nothing to show, add nothing to
                // the sequence.
                CoroutineInterface childOpenInterface = element?.GetOpenIfNeededCoroutine();
                if( childOpenInterface != null )
                    startupSerial.AddChildCoroutine( childOpenInterface );
            }

            //If needed skip login.
            if( skipLogin ) return;

            //Check if an user is already saved on device.
            User tempUser = UserManager.instance.DecryptUser();
            //If yes, autofill login fields and add to startup a try to autologin.
            if( tempUser.IsPopulated() )
            {
                // Filling the fields before the autologin means a failed attempt leaves the
                // username visible. If the failure popup stays open, confirming it clears only the
                // password.
                loginUI.SetFields( tempUser.username, tempUser.password );
                Debug.Log( "autologin USER: " + tempUser.username + ", company: " + tempUser.customerName );
                // Queued last, so the autologin starts only after the queued startup panels.
                startupSerial.AddChildCoroutine( new DelegateCoroutine( () =>
                {
                    // Passing true routes request failures to negative_auto_login instead of
                    // negative_login.
                    InternalStartLoginSequence( tempUser.username, tempUser.password, true );
                }, 0 ));
            }
            else
                loginUI.ShowUI();

            // Fires when the whole startup sequence ends, letting the UI refresh state such as
            // whether the login button is enabled.
            startupSerial.endEvent += loginUI.OnStartupDone;
            if( verboseDebug )
                startupSerial.RecursiveSetVerbose( true );
            // false means the sequence runs once and does not repeat.
            startupSerial.Run( false );
        }

        private void AskPermissions()
        {
        }

        #endregion

        public void StartLoginSequence( string username, string password )
        {
            // Entry point for a manual login; the login UI calls it with the trimmed credentials
            // the user typed.
            InternalStartLoginSequence( username, password, false );
        }

        private void InternalStartLoginSequence( string username, string password, bool autoLogin )
        {
            //Coroutine with auth request and then the after-login sequence
            SerialCoroutine serial = new SerialCoroutine();
            serial.SetName( "Login.InternalStartLoginSequence" );
            //add popup deleteAction to stop the serial
            PopupManager.mainPopup.deleteAction += () =>
            {
                // Stopping the serial also drops the after-login panels still queued. The form is
                // shown so the user can try again.
                serial.Stop();
                Debug.LogWarning( "Login interrupted by the user" );
                loginUI.ShowUI();
            };
            //at start open popup "please wait"
            PopupManager.mainPopup.Open( "GENERIC_WAIT", PopupManager.PopupType.waiting, false, true );
            
            // The request is queued first, ahead of the offline warning and the after-login
            // panels.
            CoroutineInterface loginCoroutine = GetLoginCoroutine( username, password, autoLogin );
            if( loginCoroutine != null )
                serial.AddChildCoroutine( loginCoroutine );

            if( UserManager.instance.offlineMode )
            {
                Debug.Log("entering OFFLINE mode USER: "+ UserManager.instance.loggedUser.username
                        +", company: "+ UserManager.instance.loggedUser.customerName);
                serial.AddChildCoroutine( new DelegateCoroutine( () =>
                {
                    //add popup warning offline mode
                    PopupManager.mainPopup.Open( "ENTER_OFFLINE_MODE_WARNING", PopupManager.PopupType.alert );
                }, 0 ) );
                // Holds the sequence until the user dismisses the offline warning popup.
                serial.AddChildCoroutine( new WaitPopupClose() );
            }

            foreach( AbstractAsyncBehaviourPanel element in afterLoginSequence )
            {
                CoroutineInterface childOpenInterface = element?.GetOpenIfNeededCoroutine();
                if( childOpenInterface != null )
                    serial.AddChildCoroutine( childOpenInterface );
            }

            // On success the UI is refreshed. On failure the message is logged and the form is
            // brought back for another attempt.
            serial.successEvent += loginUI.UpdateUIAfterLoginSuccess;
            serial.failureEvent += ( errorCode, errorMsg ) =>
            {
                Debug.LogWarning( errorMsg );
                loginUI.ShowUI();
            };
            if( verboseDebug )
                serial.RecursiveSetVerbose( true );

            //start coroutine, bool = should the coroutine repeat when finished
            serial.Run( false );
        }

        /// <summary>
        /// Success handler of the LoginRequest. It stores the logged-in user encrypted on the
        /// device; that is the copy DecryptUser reads at the next start.
        /// </summary>
        private void SaveUserCredentials()
        {
            if( verboseDebug )
                Debug.Log( UserManager.instance.loggedUser.GetFormattedUser() );
            UserManager.instance.SaveEncryptedUser();
            Debug.Log( "Login successful USER: " + UserManager.instance.loggedUser.username + ", company: " + UserManager.instance.loggedUser.customerName );
        }

        private CoroutineInterface GetLoginCoroutine( string username, string password, bool autoLogin )
        {
            BaseCoroutine loginRequest = new LoginRequest( username, password );
            loginRequest.successEvent += SaveUserCredentials;
            if( autoLogin )
                loginRequest.failureEvent += negative_auto_login;
            else
                loginRequest.failureEvent += negative_login;
            return loginRequest;
        }

        #region FAILED
        /// <summary>
        /// Handles autologin failure. A 403 while launched from a URL reports wrong credentials; a
        /// 403 whose message contains "expired" reports expiry; any other 403, and any 406, just
        /// closes the wait popup. All other codes show a server error with the code and message,
        /// e.g. code 500 with message "Timeout" gives "(500) Timeout".
        /// </summary>
        protected void negative_auto_login( int errorCode, string errorMsg )
        {
            Debug.LogWarning( "AUTOLOGIN ERROR (" + errorCode + ") " + errorMsg );
            switch( errorCode )
            {
                case 403:
                    if( UserManager.instance.launchedFromUrl )
                        PopupManager.mainPopup.Open( "WRONG_CREDENTIALS", PopupManager.PopupType.alert );
                    else
                    {
                        if( errorMsg.Contains( "expired" ) )
                            PopupManager.mainPopup.Open( "CREDENTIALS_EXPIRED", PopupManager.PopupType.alert );
                        else
                            PopupManager.mainPopup.Close();
                    }
                    break;
                case 406:
                    PopupManager.mainPopup.Close();
                    break;
                default:
                    PopupManager.mainPopup.Open( "" ).SetMessage( "SERVER_ERROR", "(" + errorCode + ") " + errorMsg );
                    break;
            }
            //if popup wasen't closed
            if( PopupManager.mainPopup.IsOpen() )
                PopupManager.mainPopup.okAction += loginUI.ResetFields;

            //reset User and URL
            UserManager.instance.launchedFromUrl = false;
            // Resetting and then saving overwrites the encrypted copy that StartupSequence reads,
            // so the next start does not retry the same stored data.
            UserManager.instance.ResetUser();
            UserManager.instance.SaveEncryptedUser();
        }

        /// <summary>
        /// Handles manual login failure. A 403 reports expired or wrong credentials depending on
        /// the message text, a 406 reports that the key is already in use, and any other code shows
        /// a server error with the code and message.
        /// </summary>
        protected void negative_login( int errorCode, string errorMsg )
        {
            Debug.LogWarning( "LOGIN ERROR (" + errorCode + ") " + errorMsg );
            switch( errorCode )
            {
                case 403:
                    if( errorMsg.Contains( "expired" ) )
                        PopupManager.mainPopup.Open( "CREDENTIALS_EXPIRED", PopupManager.PopupType.alert );
                    else
                        PopupManager.mainPopup.Open( "WRONG_CREDENTIALS", PopupManager.PopupType.alert );
                    break;
                case 406:
                    PopupManager.mainPopup.Open( "KEY_ALREADY_IN_USE", PopupManager.PopupType.alert );
                    break;
                default:
                    PopupManager.mainPopup.Open( "" ).SetMessage( "SERVER_ERROR", "(" + errorCode + ") " + errorMsg );
                    break;
            }
            //if popup wasen't closed
            if( PopupManager.mainPopup.IsOpen() )
                PopupManager.mainPopup.okAction += loginUI.ResetFields;

            // This saved preference is removed after every manual login failure, whatever the
            // code.
            PlayerPrefs.DeleteKey( "frames_usermodel" );
        }
        #endregion
    }
}
