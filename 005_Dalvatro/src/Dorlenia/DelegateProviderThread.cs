/*
 * Calls a supplied function on a worker thread and keeps its return value for GetContent; with no
 * function, the content stays default(T).
 */
namespace Dorlenia
{
    public class DelegateProviderThread<T> : BaseThread, CoroutineProvider<T>
    {
        public delegate T CallbackFunc();
        
        private CallbackFunc toCall;
        private T content;

        public T GetContent()
        {
            return content;
        }

        public void FreeContent()
        {
            content = default(T);
        }

        public DelegateProviderThread(CallbackFunc functionToCall)
        {
            this.toCall = functionToCall;
        }
        
        protected override void ThreadFunction()
        {
            // Reset first so a throwing callback leaves the default value instead of a stale
            // result.
            content = default(T);
            if(toCall != null)
            {
                content = toCall();
            }
        }
    }
}
