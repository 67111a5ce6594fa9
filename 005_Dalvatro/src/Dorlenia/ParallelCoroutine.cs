/*
 * Runs all children at the same time through their own Run calls, at most MaxParallelExecution at
 * once, and queues the rest in list order. Each child's success or failure event calls back here:
 * the child leaves runningChildrens, its weight joins curTotal and the next queued child starts.
 * MainCoroutine waits until none are running or one has failed, then reports. Blocking and
 * step-by-step runs are refused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dorlenia
{
    /// <summary>
    /// parallel coroutine are used to run several child coroutine as if they are atomic
    /// basically when all of it's children completes -> the parent is completed
    /// if one child aborts -> the parent aborts
    /// </summary>
    public class ParallelCoroutine : MultiCoroutine
    {
        /// <summary>
        /// Zero or a negative value lets every child start at once.
        /// </summary>
        public int MaxParallelExecution = 0; // zero mean infinity

        public ParallelCoroutine(int maxParallelExecution = 0)
        {
            MaxParallelExecution = maxParallelExecution;
        }

        /// <summary>
        /// Set only for a failure that is not ignored; its code and message become this coroutine's
        /// failure.
        /// </summary>
        private BaseCoroutine failedChild;


        /// <summary>
        /// Children held back by MaxParallelExecution, started first-in first-out as others finish.
        /// </summary>
        private List<BaseCoroutine> waitingChildrens = new List<BaseCoroutine>();
        private List<BaseCoroutine> runningChildrens = new List<BaseCoroutine>();

        #region Progress Management
        protected override float GetProgress()
        {
            // Progress is the finished weight plus each running child's weighted progress, divided
            // by the total weight; queued children add nothing. Example with weights 1, 1, 2
            // (totalSize 4): the first is done, giving curTotal 1, the second runs at 0 and the
            // third at 0.5, so (1 + 0 + 0.5 × 2) / 4 = 0.5.
            if (running && totalSize > 0)
            {
                float p = curTotal;
                foreach (BaseCoroutine child in runningChildrens)
                {
                    p += child.progress * AdjustWeight(child.weight);
                }
                return p / totalSize;
            }
            else
            {
                // Outside a run, or with zero total weight, progress is 1 after success and 0
                // otherwise.
                return base.GetProgress();
            }
        }
        #endregion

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
        #endregion

        #region Execution private methods
        private void RunChild(BaseCoroutine child)
        {
            if (verbose)
                Debug.Log("Starting child " + child.GetType().Name + " from ParallelCoroutine " + GetType().Name);
            runningChildrens.Add(child);
            // Run(false) gives the child its own temporary scheduler unless it has a shared one;
            // no parent is set, so the child is followed only through its events.
            child.Run(false);
        }

        private void ChildSuccess(BaseCoroutine child)
        {
            if (verbose)
                Debug.Log(GetType().Name + " child " + child.GetType().Name + " ended with success, progress = " + progressPercent + "%");
            runningChildrens.Remove(child);
            curTotal += AdjustWeight(child.weight);
            if (verbose)
                Debug.Log("curTotal= " + curTotal + " child adj weight= " + AdjustWeight(child.weight) + " totalSize= " + totalSize);


            if (waitingChildrens.Count > 0)
            {
                // Starting the child may end it at once and call back into this method, so it
                // leaves the list before it starts.
                BaseCoroutine next = waitingChildrens[0];
                waitingChildrens.RemoveAt(0);
                RunChild(next);
            }
        }

        private void ChildFailure(BaseCoroutine child)
        {
            // The failure counts like a success only when ignoreChildFailure and the child's
            // canIgnoreFailureAsChild are both true.
            if (ignoreChildFailure && child.canIgnoreFailureAsChild)
            {
                runningChildrens.Remove(child);
                curTotal += AdjustWeight(child.weight);
                if (verbose)
                    Debug.LogWarning("Child " + child.GetType().Name + " failure ignored in ParallelCoroutine");
                if (waitingChildrens.Count > 0)
                {
                    BaseCoroutine next = waitingChildrens[0];
                    waitingChildrens.RemoveAt(0);
                    RunChild(next);
                }
            }
            else
            {
                failedChild = child;
                runningChildrens.Remove(child);

                // Other running children are stopped, and queued ones are never started.
                foreach (BaseCoroutine c in runningChildrens)
                {
                    c.Stop();
                }
                if (verbose)
                    Debug.Log("Child failure ending the ParallelCoroutine");
            }
        }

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
            // Children always start through Run on Unity schedulers, so blocking and step-by-step
            // callers are failed here, after DelayedInit has run.
            if (blocking || stepByStep)
            {
                CallCompletedWithFailure(-1, "ParallelCoroutine doesn't support blocking or stepByStep mode");
                yield break;
            }

            // register to failure / success callbacks for children
            totalSize = 0;
            curTotal = 0;

            foreach (BaseCoroutine child in list)
            {
                totalSize += AdjustWeight(child.weight);
                child.successEvent += () => ChildSuccess(child);
                child.failureEvent += (int a, string b) => ChildFailure(child);
                if (MaxParallelExecution <= 0 || runningChildrens.Count < MaxParallelExecution)
                {
                    RunChild(child);
                }
                else
                {
                    waitingChildrens.Add(child);
                }
            }
            // A child that ends inside its own Run call has already left runningChildrens, so the
            // wait may end on its first check.
            yield return new WaitUntil(() => (failedChild != null || runningChildrens.Count == 0));
            if (failedChild != null)
            {
                if (verbose)
                    Debug.Log("ParallelCoroutine ended with failure");
                CallCompletedWithFailure(failedChild);
            }
            else if (runningChildrens.Count == 0)
            {
                if (verbose)
                    Debug.Log("ParallelCoroutine ended with success");
                CallCompletedWithSuccess();
            }
            else
            {
                Debug.LogError("Unexpected failure in ParallelCoroutine " + GetType().Name);
                CallCompletedWithFailure(-1, "Unexpected failure");
            }
        }
        #endregion
    }
}
