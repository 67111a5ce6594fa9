/*
 * Runs a value-returning callback as a coroutine, after one frame unless blocking. It keeps the
 * result for GetContent until FreeContent resets it, and reports success, or failure if the
 * callback throws.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Dorlenia
{
    public class DelegateProviderCoroutine<T> : BaseCoroutine, CoroutineProvider<T>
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
            content = default;
        }

        public DelegateProviderCoroutine(CallbackFunc functionToCall)
        {
            toCall = functionToCall;
        }

        public override IEnumerator MainCoroutine()
        {
            if (!blocking)
            {
                yield return null;
            }
            try
            {

                // Content is reset first, so a throwing callback or a null delegate leaves the
                // default value instead of an earlier result.
                content = default;
                if (toCall != null)
                {
                    content = toCall();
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
