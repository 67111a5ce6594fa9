using System;
using System.Collections;
using UnityEngine;

namespace Dorlenia
{
    /// <summary>
    /// execute several child coroutines sequentially
    /// If one child fails the execution is stopped (unless 'ignoreChildFailure' is true
    /// </summary>
    public class SerialCoroutine : MultiCoroutine
    {
        public SerialCoroutine()
        {
        }

        /// <summary>
        /// Example: total 4, finished children weigh 1, current child weighs 2 and is half done, so
        /// (1 + 0.5 * 2) / 4 = 0.5.
        /// </summary>
        private float CalculateCurProgress(float childProgress)
        {
            return (curTotal + childProgress * curSize) / totalSize;
        }

        // progress management
        private float curSize;
        private BaseCoroutine curChild;

        protected override float GetProgress()
        {
            if (curChild != null)
            {
                return CalculateCurProgress(curChild.progress);
            }
            else
            {
                return base.GetProgress();
            }
        }
        #region Execution public methods

        public override void Stop()
        {
            if (running)
            {
                foreach (BaseCoroutine c in list)
                {
                    c.Stop();
                }
            }
            base.Stop();
        }

        /**
         * sometimes in complex scenarii the user want to stop a serial coroutine BUT from the children
         * because of complex interlocking stop schema, stopping the foreground coroutine will create some safety problem
         */
        public void AsyncStop()
        {
            // The current child is left running; the loop stops at the next child boundary through
            // wantStop.
            if (running)
            {
                foreach (BaseCoroutine c in list)
                {
                    // cant stop a coroutine which is in blocking mode
                    if (c != curChild)
                    {
                        // This marks pending children ended and sets completed, so each can no
                        // longer be started.
                        c.MainCoroutineEnded(true);
                    }
                }
                // we call the stop event only to inform user we want to stop
                CallStopEvent();
                // all coroutine stop except the current one
                wantStop = true;
            }
        }
        #endregion
        #region Execution private methods

        public override IEnumerator MainCoroutine()
        {
            try
            {
                insideDelayedInit = true;
                DelayedInit();
                RecursiveSetVerbose(verbose);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                CallCompletedWithFailure(e);
                yield break;
            }
            finally
            {
                insideDelayedInit = false;
            }

            // compute info used for progress management
            totalSize = 0;
            // The total is computed after DelayedInit so children added there are counted.
            foreach (BaseCoroutine child in list)
            {
                totalSize += AdjustWeight(child.weight);
            }
            curTotal = 0;

            foreach (BaseCoroutine child in list)
            {
                // wantStop is only checked between children, so a stop takes effect once the
                // current child ends.
                if (wantStop)
                {
                    wantStop = false;
                    curChild = null;
                    MainCoroutineEnded(true);
                    yield break;
                }
                curChild = child;
                curSize = AdjustWeight(child.weight);

                if (blocking)
                {
                    child.RunAsChildBlocking(this);
                }
                else if (stepByStep) {
                    var en = child.RunAsChildStepByStep(this);
                    // Each child step becomes one plain frame; the yielded value itself is not
                    // passed up.
                    while (en.MoveNext()) {
                        yield return null;
                    }
                }
                else
                {
                    // If RunAsChild fails at once it returns null, which waits a frame, then the
                    // success check below reports the failure.
                    yield return child.RunAsChild(this);
                }
                if (!child.success)
                {
                    if (ignoreChildFailure && child.canIgnoreFailureAsChild)
                    {
                        if (verbose)
                        {
                            Debug.LogWarning("Child failure ignored in SerialCoroutine");
                        }
                    }
                    else
                    {
                        // the child failure will be propaged (after netoyng the scheduler in the base class)
                        CallCompletedWithFailure(child);
                        yield break;
                    }
                }
                if (verbose)
                    Debug.Log(GetType().Name + " child " + child.GetType().Name + " ended " + progressPercent + "%");
                // Ignored failures still count the child's weight as done.
                curTotal += curSize;
            }
            curChild = null;
            CallCompletedWithSuccess();
        }
        #endregion
    }
}
