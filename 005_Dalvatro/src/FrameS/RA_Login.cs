/*
 * Builds the coroutine that logs the current user into the remote assistance service before this
 * panel continues. It returns null in offline mode or when permissions are not allowed. Otherwise
 * a serial coroutine shows a waiting popup, sets the service company name and URL, and sends the
 * login. It then waits on an event that OnCompleteLoginRA unlocks when the request completes,
 * whether or not it succeeded.
 */
using UnityEngine;

using Dorlenia;
using Dorlenia.UI;

namespace FrameS {
    public class RA_Login : AbstractAsyncBehaviourPanel
    {
        [Header("DEBUG")]
        [SerializeField] private bool debugRemoteAssistance;
        private WaitForEventCoroutine waitRALogin;
        
        override public CoroutineInterface GetOpenIfNeededCoroutine(){
            // Any wait left by an earlier call is stopped and dropped before a new sequence is
            // built.
            waitRALogin?.Stop();
            waitRALogin = null;

            if (LazyCreateSingleton<UserManager>.instance.offlineMode || LazyCreateSingleton<UserManager>.instance.permissionsAllowed == false){
                return null;
            }

            var sc = new SerialCoroutine();

            sc.AddChildCoroutine(new DelegateCoroutine(()=>{
                PopupManager.mainPopup.Open("GENERIC_WAIT", PopupManager.PopupType.waiting,false,false);

				Dorlenia.Services.ServicesManager.Instance.dorleniaSettings.companyName = LazyCreateSingleton<UserManager>.instance.loggedUser.customerName;
                Dorlenia.Services.ServicesManager.Instance.dorleniaSettings.microservicesStrategyURL = GenericSettings<Configuration>.instance.config.raUrl;

				var usr = LazyCreateSingleton<UserManager>.instance.loggedUser.username;
				var psw = LazyCreateSingleton<UserManager>.instance.loggedUser.password;

				// With the debug flag set, fixed demo credentials and a fixed company name replace
				// the logged user's values.
				if (debugRemoteAssistance)
                {
                    usr = "demo_user";
                    psw = "<password>";
                    Dorlenia.Services.ServicesManager.Instance.dorleniaSettings.companyName = "examplecompany";
                }

				var loginRequest = new Dorlenia.Services.Login(usr, psw);
                loginRequest.OnComplete += delegate { OnCompleteLoginRA(loginRequest.isSuccess, loginRequest); };
                loginRequest.Send();
            }));

            waitRALogin = new WaitForEventCoroutine();
            sc.AddChildCoroutine(waitRALogin);

			return sc;
        }

        private void OnCompleteLoginRA(bool isSuccess, Dorlenia.Services.Login request){
            if (isSuccess){                
                PopupManager.mainPopup.Close();
                waitRALogin?.UnlockEvent();
                waitRALogin = null;
            }
            else{
                // On failure the error is logged and the wait is still unlocked, so the sequence
                // continues.
                Debug.LogWarning(request.error);
                waitRALogin?.UnlockEvent();
                waitRALogin = null;
            }
        }
    }
}
