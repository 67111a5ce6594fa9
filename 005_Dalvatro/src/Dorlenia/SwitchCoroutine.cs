/*
 * Runs a condition provider as a child, reads its value, and then runs the child registered for
 * that value, or the default child when no case matches. The cases and the default must be set
 * before the run, since their setters throw while it runs. Progress gives the condition a share of
 * conditionWeight and the chosen child the rest. Blocking and step-by-step runs fail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dorlenia
{
    public class SwitchCoroutine<T> : BaseCoroutine
    {
        private const float DEFAULT_CONDITION_WEIGHT = 0.1f;
        public SwitchCoroutine()
        {

        }

        private CoroutineProvider<T> conditionProvider;
        private float conditionWeight = DEFAULT_CONDITION_WEIGHT;
        /// <summary>
        /// Keyed by T with default equality; AddCaseCoroutine throws on a duplicate label. A null
        /// coroutine is allowed, and its case then succeeds without running anything.
        /// </summary>
        private Dictionary<T, CoroutineInterface> caseCoroutines = new Dictionary<T, CoroutineInterface>();
        /// <summary>
        /// Kept apart from defaultCoroutine so that a null default still counts as set and leads to
        /// success.
        /// </summary>
        private bool defaultIsSet = false;
        private CoroutineInterface defaultCoroutine;


        /// <summary>
        /// A null or second condition only logs an error; the new one is stored anyway unless the
        /// coroutine is running.
        /// </summary>
        public void SetConditionCoroutine (CoroutineProvider<T> child, float relativeWeight = DEFAULT_CONDITION_WEIGHT) {
            if (conditionProvider != null)
            {
                Debug.LogError("SwitchCoroutine support only ONE condition coroutine");
            }
            if (child == null)
            {
                Debug.LogError("a condition coroutine can't be null");
            }
            if (running)
            {
                throw new Exception("AddConditionCoroutine can't be used while the coroutine runs");
            }
            conditionWeight = relativeWeight;
            conditionProvider = child;
        }

        public void AddCaseCoroutine (T caseLabel, CoroutineInterface coroutine) {
            if (running) {
                throw new Exception ("AddCaseCoroutine can't be used while the coroutine runs");
            }
            if (caseCoroutines.ContainsKey (caseLabel)) {
                throw new Exception ("a case with same label (" + caseLabel + ") aready exists");
            }
            caseCoroutines.Add (caseLabel, coroutine);
        }

        public void AddDefaultCoroutine (CoroutineInterface coroutine) {
            if (running) {
                throw new Exception ("AddDefaultCoroutine can't be used while the coroutine runs");
            }
            defaultIsSet = true;
            defaultCoroutine = coroutine;
        }

        #region Progress Management
        /// <summary>
        /// Example with conditionWeight 0.1: a condition half done gives 0.05; a chosen child at
        /// 0.5 gives Lerp(0.1, 1, 0.5) = 0.55.
        /// </summary>
        protected override float GetProgress()
        {
            if (conditionProvider.running)
            {
                return conditionWeight * conditionProvider.progress;
            }
            else if (curChild != null)
            {
                return Mathf.Lerp(conditionWeight, 1f, curChild.progress);
            }
            else
            {
                return base.GetProgress();
            }
        }
        #endregion

        public override void Stop()
        {
            if (running)
            {
                conditionProvider.Stop();
                foreach (CoroutineInterface c in caseCoroutines.Values)
                {
                    if (c != null)
                        c.Stop();
                }
                if (defaultCoroutine != null)
                    defaultCoroutine.Stop();
            }
            base.Stop();
        }

        private CoroutineInterface curChild;
        public override IEnumerator MainCoroutine()
        {
            if (blocking || stepByStep)
            {
                CallCompletedWithFailure(-1, "SwitchCoroutine doesn't support blocking or stepByStep mode");
                yield break;
            }

            // The condition runs on this coroutine's scheduler, which its scheduler property finds
            // through the parent link that RunAsChild sets.
            yield return conditionProvider.RunAsChild(this);

            if (!conditionProvider.success)
            {
                CallCompletedWithFailure(conditionProvider);
                yield break;
            }

            T c = conditionProvider.GetContent();
            if (verbose)
                Debug.Log(GetType().Name + " condition " + conditionProvider.GetType().Name + " ended, result= " + c);
            // A null result cannot be a dictionary key, so it goes to the default or to a failure.
            if (c != null && caseCoroutines.ContainsKey(c))
            {
                curChild = caseCoroutines[c];
            }
            else if (defaultIsSet)
            {
                curChild = defaultCoroutine;
            }
            else
            {
                CallCompletedWithFailure(-1, "missing case for " + c);
                yield break;
            }
            // A null case or default coroutine means there is nothing to run, so the switch
            // succeeds at once.
            if (curChild == null)
            {
                CallCompletedWithSuccess();
                yield break;
            }
            else
            {
                yield return curChild.RunAsChild(this);
                if (!curChild.success)
                {
                    CallCompletedWithFailure(curChild);
                }
                else
                {
                    // curChild is cleared before success so that GetProgress falls back to the
                    // base value of 1.
                    curChild = null;
                    CallCompletedWithSuccess();
                }
            }
        }
    }
}
