/*
 * Base for message display components: each registers with MessageManager on Awake and unregisters
 * on destroy, and the last one registered receives messages.
 */
using UnityEngine;

namespace Dorlenia
{
    public abstract class MessageHandler : MonoBehaviour
    {
        public abstract void ShowMessage(string message);

        private void Awake()
        {
            LazyCreateSingleton<MessageManager>.instance.RegisterMessageHandler(this);
        }

        private void OnDestroy()
        {
            LazyCreateSingleton<MessageManager>.instance.UnregisterMessageHandler(this);
        }
    }
}
