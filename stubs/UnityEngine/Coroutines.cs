// Stand-in for the Unity engine's coroutine handles and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waiting;
        internal int startFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            this.owner = owner;
            this.root = root;
            this.methodName = methodName;
            stack.Push(root);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        volatile bool doneValue;
        float progressValue;
        Action<AsyncOperation> completedHandlers;

        public bool isDone => doneValue;
        public float progress { get => doneValue ? 1f : progressValue; protected internal set => progressValue = value; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add { bool now; lock (this) { now = doneValue && completedHandlers == null; if (!now) completedHandlers += value; } if (now) value(this); }
            remove { lock (this) completedHandlers -= value; }
        }

        protected internal void Complete()
        {
            if (doneValue) return;
            doneValue = true;
            RaiseCompleted();
        }

        /// <summary>Marks the operation done at once (pollers see it from any thread); its completed event runs on the main thread.</summary>
        internal void CompleteFromAnyThread()
        {
            if (doneValue) return;
            doneValue = true;
            if (EngineLoop.IsMainThread) RaiseCompleted();
            else EngineLoop.Post(RaiseCompleted);
        }

        void RaiseCompleted()
        {
            Action<AsyncOperation> handlers;
            lock (this) { handlers = completedHandlers; completedHandlers = null; }
            handlers?.Invoke(this);
        }
    }
}
