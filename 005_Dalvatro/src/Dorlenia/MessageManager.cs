/*
 * Translates a message with its arguments through TextManager and passes it to the registered
 * handler, or logs it when none is registered.
 */
using UnityEngine;

namespace Dorlenia
{
    public class MessageManager : LazyCreateSingleton<MessageManager>
    {
        MessageHandler messageHandler;

        public void ShowMessage(string message, params object[] args)
        {
            string t = TextManager.Translate(message, args);

            if (messageHandler != null)
            {
                messageHandler.ShowMessage(t);
            }
            else
            {
                Debug.Log(t);
            }
        }

        public void RegisterMessageHandler(MessageHandler newHandler)
        {
            // Only one handler is held, so a new registration replaces the previous one.
            messageHandler = newHandler;
        }

        public void UnregisterMessageHandler(MessageHandler newHandler)
        {
            // An older handler being destroyed cannot detach a newer one.
            if (messageHandler == newHandler)
            {
                messageHandler = null;
            }
        }
    }
}
