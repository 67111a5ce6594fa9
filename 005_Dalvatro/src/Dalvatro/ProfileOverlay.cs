using FrameS;
using UnityEngine;
using TMPro;
using Dorlenia;

namespace Dalvatro
{
    /// <summary>
    /// A panel that, on each open, refreshes the logged user's profile fields and a credits line
    /// before it activates itself; closing only deactivates it. The expiry and last-update values
    /// are Unix timestamps from UserManager and StatusHolder, shown as day/month/year dates.
    /// </summary>
    public class ProfileOverlay : AbstractPanel
    {
        [SerializeField]
        private TMP_Text nickName;
        [SerializeField]
        private TMP_Text username;
        [SerializeField]
        private TMP_Text company;
        [SerializeField]
        private TMP_Text licenseExpiration;
        [SerializeField]
        private TMP_Text lastSynchronisation;
        [SerializeField]
        private TMP_Text role;

        [Space]
        [SerializeField]
        private GameObject lastUpdateContainer;

        [Header("Credits")]
        [SerializeField]
        private TMP_Text creditsText;
        [SerializeField]
        private string creditsKey;

        public override void Open()
        {
            FillProfileData();
            FillCredits();
            gameObject.SetActive(true);
        }

        public override void Close()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// activeInHierarchy is used, so an active panel under an inactive parent counts as closed.
        /// </summary>
        public override bool IsOpen()
        {
            return gameObject.activeInHierarchy;
        }

        private void FillProfileData()
        {
            nickName.text = LazyCreateSingleton<UserManager>.instance.loggedUser.nickName;
            username.text = LazyCreateSingleton<UserManager>.instance.loggedUser.username;
            company.text = LazyCreateSingleton<UserManager>.instance.loggedUser.customerName;
            // The role is shown as fixed English text rather than a translated key.
            role.text = LazyCreateSingleton<UserManager>.instance.loggedUser.supervisorRole? "Supervisor" : "User"; 
            
            // The expiry is shown as a date only, while the last synchronisation below also
            // includes hours and minutes.
            licenseExpiration.text = TimeUtility
                .UnixTimeStampToDateTime(LazyCreateSingleton<UserManager>.instance.loggedUser.expireTime)
                .ToString("dd/MM/yyyy");
            
            // last synchronisation
            lastUpdateContainer.SetActive(true);
            // The text is formatted even when the timestamp is zero; the check just after hides
            // its container in that case.
            lastSynchronisation.text = TimeUtility
                .UnixTimeStampToDateTime(LazyCreateSingleton<StatusHolder>.instance.lastUpdate)
                .ToString("dd/MM/yyyy HH:mm");
            // hide if no synchronisation
            if (LazyCreateSingleton<StatusHolder>.instance.lastUpdate == 0)
            {
                lastUpdateContainer.SetActive(false);
            }
        }

        private void FillCredits()
        {
            if (creditsText != null)
            {
                // creditsKey is translated with the version description as its argument. If no
                // credits text is assigned, this step is skipped.
                creditsText.text = TextManager.Translate(creditsKey, GenericSettings<Dorlenia.VersionSettings>.instance.GetVersionDescription());
            }
        }
    }
}
