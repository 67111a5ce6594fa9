/*
 * Shows the EULA panel at startup until the user accepts it once. GetOpenIfNeededCoroutine returns
 * a two-step sequence: it opens the panel, then blocks on a wait that only the accept button
 * releases. Declining quits the app instead. Acceptance is stored in PlayerPrefs, so later starts
 * get null and skip the panel.
 */
using Dalvatro;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;

namespace FrameS
{
    public class EULAManager : AbstractAsyncBehaviourPanel
    {
        [SerializeField] private ScrollRect scrollViewEULA;
        [SerializeField] private AbstractButton declineBtn;
        [SerializeField] private AbstractButton acceptBtn;

        private WaitForEventCoroutine waitEulaAccept;

        private const string EULA_ACCEPTED_PREFS_KEY = "ACCEPTED_EULA";

        public override CoroutineInterface GetOpenIfNeededCoroutine()
        {
            // Stops and forgets any wait left from an earlier call before deciding again.
            waitEulaAccept?.Stop();
            waitEulaAccept = null;

            // 0 is the default when the key was never written, which means the EULA was never
            // accepted on this device.
            if( PlayerPrefs.GetInt( EULA_ACCEPTED_PREFS_KEY, 0 ) == 0 ) 
            {
                SerialCoroutine eula = new SerialCoroutine();
                eula.AddChildCoroutine( new DelegateCoroutine( Open, 0f ) );
                waitEulaAccept = new WaitForEventCoroutine();
                eula.AddChildCoroutine( waitEulaAccept );
                return eula;
            }
            return null;
        }

        private void Open()
        {
            if( SingleAccessPoint<Topbar>.instanceIsValid )
                SingleAccessPoint<Topbar>.instance.SetTitle( TextManager.Translate( "EULA_AGREEMENT" ) );
            gameObject.SetActive( true );
        }


        public void CheckEndScrollEULA()
        {
            // A ScrollRect's vertical normalized position goes from 1 at the top to 0 at the
            // bottom. Accepting is therefore enabled only once the text is within the last 5% of
            // the scroll.
            if (scrollViewEULA.verticalNormalizedPosition <= 0.05f)
            {
                acceptBtn.SetInteractable(true);
            }
        }

        public void OnClickDeclineBtn()
        {
            ApplicationExtension.QuitApp();
        }

        // Save [EULA accepted] in the player prefs to avoid showing the panel more than once.
        public void OnClickAcceptBtn()
        {
            PlayerPrefs.SetInt( EULA_ACCEPTED_PREFS_KEY, 1 );
            gameObject.SetActive( false );
            waitEulaAccept?.UnlockEvent();
            waitEulaAccept = null;
        }
    }
}
