using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dorlenia
{
    /// <summary>
    /// base class for serial and paralleled coroutine
    /// this ensure children coroutine are ran inside a coroutine
    /// </summary>
    public abstract class MultiCoroutine : BaseCoroutine
    {
        protected MultiCoroutine()
        {
        }

        /// <summary>
        /// Children are held by interface, but the serial and parallel runs cast each one to
        /// BaseCoroutine.
        /// </summary>
        protected List<CoroutineInterface> list = new List<CoroutineInterface>();

        // if a children failed ignore the failure and continue ??
        public bool ignoreChildFailure = false;
        protected bool wantStop = false;

        /// <summary>
        /// Floor for every child's weight in progress, so weight 0 still counts as 1 unless this is
        /// lowered.
        /// </summary>
        public float MinWeight = 1f;

        // when a multicoroutine is running it cant have children added
        //     except if the addition is done from a delayed init function
        //            for cases where children weight depend on runtime parameter
        protected bool insideDelayedInit = false;

        // this is for weighted progress calculation
        // compute the total size of children
        // and the total declared size of executed children
        protected float totalSize;
        protected float curTotal;

        // add a child coroutine to serial one
        public void AddChildCoroutine(CoroutineInterface child)
        {
            // Children may only be added before the run starts or from DelayedInit, which
            // subclasses override to build them from runtime values.
            if (running && !insideDelayedInit)
            {
                throw new Exception("AddChildCoroutine cant be used while coroutine run");
            }

            InternalAddChildCoroutine(child);
        }

        // for others kind of verbose which needs to be recursive for children verbosity
        public override void RecursiveSetVerbose(bool wantVerbose = true)
        {
            base.RecursiveSetVerbose(wantVerbose);
            // Turning verbose off is not passed down to the children.
            if (wantVerbose)
            {
                foreach (CoroutineInterface c in list)
                {
                    c.RecursiveSetVerbose(wantVerbose);
                }
            }
        }

        public int GetChildNumber()
        {
            return list.Count;
        }

        public override void FreeMemory()
        {
            foreach (CoroutineInterface c in list)
            {
                c.FreeMemory();
            }
            base.FreeMemory();
        }

        protected void InternalAddChildCoroutine(CoroutineInterface child)
        {
            if (child == null)
            {
                // Only logged: the null is still added and breaks later when the list is walked.
                Debug.LogError("a child coroutine cant be null");
            }
            list.Add(child);
        }

        protected float AdjustWeight(float w)
        {
            return Mathf.Max(w, MinWeight);
        }

        protected virtual void DelayedInit()
        {
        }
    }
}
