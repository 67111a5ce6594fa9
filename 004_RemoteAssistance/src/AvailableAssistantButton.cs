/*
 * Shows one available assistant on a button: Init writes the user's name to the label and keeps
 * the user, and StartCall passes that user to the shared RemoteAssistanceManager.
 */
using Dorlenia;
using TMPro;
using UnityEngine;

namespace RemoteAssistance
{
    public class AvailableAssistantButton : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text label;

        protected RemoteUser user;

        public void Init(RemoteUser user)
        {
            this.label.text = user.value.user;
            this.user = user;
        }

        public void StartCall()
        {
            LazyCreateSingleton<RemoteAssistanceManager>.instance.StartCall(user);
        }
    }
}
