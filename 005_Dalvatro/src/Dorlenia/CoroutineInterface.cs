/*
 * Contract for a runnable coroutine task that reports begin, end, success and failure through
 * events, and exposes its running state, progress, and error code and message. It can run on its
 * own, blocking, as a child of a BaseCoroutine, or step by step through an enumerator. It can also
 * be stopped and have its memory freed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dorlenia
{
    public interface CoroutineInterface
    {
        event BaseCoroutine.VoidFunc successEvent;

        event BaseCoroutine.ErrorFunc failureEvent;

        event BaseCoroutine.VoidFunc beginEvent;

        event BaseCoroutine.VoidFunc endEvent;

        bool running { get; }

        bool completed { get; }

        float progressPercent { get; }

        float progress { get; }

        bool canIgnoreFailureAsChild { get; set; }

        bool success { get; }

        int errorCode { get; }

        string errorMsg { get; }

        void RecursiveSetVerbose(bool wantVerbose = true);

        string GetHierarchy();

        Coroutine Run(bool persistent = false);

        void RunBlocking();

        Coroutine RunAsChild(BaseCoroutine parent);

        void RunAsChildBlocking(BaseCoroutine parent);

        IEnumerator GetStepByStepRunEnumerator();

        IEnumerator RunAsChildStepByStep(BaseCoroutine parent);

        void Stop();

        void FreeMemory();
    }
}
