/*
 * Base class for operations that finish asynchronously. The constructor subscribes a handler that
 * sets isCompleted, so any subclass that invokes OnComplete also marks the endpoint as done.
 * Cancel cancels _tokenSource, and GetProgress reports 1 unless a subclass overrides it.
 */
using System;
using System.Threading;
using UnityEngine;

namespace Dorlenia.Services
{
    public abstract class EndPoint
    {
        //  -- Fields --

        public Action OnComplete;

        public string error;
        public bool isCompleted;
        public bool isSuccess;

        public CancellationTokenSource _tokenSource = new CancellationTokenSource();

        public EndPoint()
        {
            OnComplete += () => isCompleted = true;
        }

        //  -- Methods --

        public abstract void Send();

        public virtual float GetProgress()
        {
            return 1;
        }

        public virtual void Cancel()
        {
            _tokenSource.Cancel();
        }
    }
}
