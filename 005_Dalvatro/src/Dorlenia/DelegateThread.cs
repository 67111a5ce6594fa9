/*
 * Calls a parameterless delegate on a worker thread, optionally after a delay given in seconds.
 */
namespace Dorlenia
{
    using System;

    public class DelegateThread : BaseThread
    {
        private BaseCoroutine.VoidFunc toCall;
        private float callDelay;

        public DelegateThread(BaseCoroutine.VoidFunc functionToCall, float delay = 0)
        {
            this.toCall = functionToCall;
            this.callDelay = delay;
        }
        
        protected override void ThreadFunction()
        {
            // The wait spins on DateTime.Now without sleeping. With a delay of 1.5, the loop runs
            // until 1.5 s after entry; zero or a negative delay skips it.
            if(callDelay > 0)
            {
                DateTime time = DateTime.Now;
                time = time.AddSeconds(callDelay);
                do
                {
                } while(DateTime.Now < time);
            }
            if(toCall != null)
            {
                toCall();
            }
        }
    }
}
