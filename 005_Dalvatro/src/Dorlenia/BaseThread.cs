/*
 * Runs a subclass's ThreadFunction on a separate System.Threading thread and exposes it as a
 * coroutine. MainCoroutine starts the thread, polls IsDone, and then reports success or failure.
 * Errors thrown inside the thread are stored in threadErrorCode and threadErrorMsg, and
 * MainCoroutine reads them once the thread has marked itself done.
 */
namespace Dorlenia
{
    using System;
    using System.Collections;
    using System.Threading;
    using UnityEngine;

    public abstract class BaseThread : BaseCoroutine
    {
        private Thread thread;
        /// <summary>
        /// Lock object guarding isDone, which the worker thread writes and the coroutine side
        /// reads.
        /// </summary>
        private object handle = new object();

        private bool isDone;
        
        /// <summary>
        /// Zero means success. RunThread sets -2 on any exception, and subclasses can set other
        /// nonzero codes directly.
        /// </summary>
        protected int threadErrorCode;
        protected string threadErrorMsg = "";
        protected abstract void ThreadFunction();

        public bool IsDone
        {
            get
            {
                var temp = false;
                lock(handle)
                {
                    temp = isDone;
                }
                return temp;
            }
            set
            {
                lock(handle)
                {
                    isDone = value;
                }
            }
        }
        public override void Stop()
        {
            if(thread != null)
            {
                // This runtime cannot abort a thread: it is waited for, so its work never overlaps the next run.
                thread.Join();
                thread = null;
            }
            base.Stop();
        }
        protected override void EndExecution()
        {
            base.EndExecution();
            thread = null;
        }
        private void RunThread()
        {
            try
            {
                ThreadFunction();
            }
            catch(Exception e)
            {
                this.threadErrorCode = -2;
                threadErrorMsg = e.Message + "\n" + e.StackTrace;
                Debug.LogException(e);
            }
            finally
            {
                // Set in finally so the polling loop in MainCoroutine ends even when
                // ThreadFunction throws.
                IsDone = true;
            }
        }
        public override IEnumerator MainCoroutine()
        {
            thread = new Thread(RunThread);
            thread.Start();
            while(!IsDone)
            {
                // When blocking is set, the loop spins without yielding, so the caller is held
                // here until the thread finishes.
                if(!blocking)
                    yield return null;
            }
            if(this.threadErrorCode != 0)
            {
                CallCompletedWithFailure(this.threadErrorCode, threadErrorMsg);
            }
            else
            {
                CallCompletedWithSuccess();
            }
        }
    }
}
