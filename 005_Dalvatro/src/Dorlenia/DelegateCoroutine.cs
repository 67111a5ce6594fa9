/*
 * Wraps one callback as a coroutine. Unless it runs in blocking mode, it first waits the given
 * real-time delay, or one frame when the delay is zero or less. It then calls the callback and
 * reports success, or reports failure with the exception if the callback throws.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Dorlenia
{
    /**
         * A coroutine run a single function delegation with optional delay 
         */
    public class DelegateCoroutine : BaseCoroutine
    {
        private VoidFunc toCall;
        private float callDelay;

        public DelegateCoroutine(VoidFunc functionToCall, float delay = 0f)
        {
            toCall = functionToCall;
            callDelay = delay;
        }

        public override IEnumerator MainCoroutine()
        {
            // RunBlocking drains the enumerator with MoveNext and ignores what is yielded, so a
            // delay could not wait there; blocking runs call the callback at once.
            if (!blocking)
            {
                if (callDelay > 0)
                {
                    yield return new WaitForSecondsRealtime(callDelay);
                }
                else
                {
                    yield return null;
                }
            }
            try
            {
                if (toCall != null)
                {
                    toCall();
                }
                CallCompletedWithSuccess();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                CallCompletedWithFailure(e);
            }
        }
    }
}
