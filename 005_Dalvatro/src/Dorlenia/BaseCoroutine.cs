using System;
using System.Collections;
using UnityEngine;

namespace Dorlenia
{
    /// <summary>
    /// This class provide a framework for easy asynchronous execution
    /// Designed for long running task such as opening a configuration, opening resources, complex tutorial execution flow
    /// It is a flexible way to ensure asynchronous calculations can be done step by step.
    /// </summary>
    public abstract class BaseCoroutine : CoroutineInterface
    {
        protected BaseCoroutine ()
        {
        }

        public string name;
        private bool _canIgnoreFailureAsChild = false;
        public bool verbose = false;

        // State
        private bool _running;
        private bool _completed;
        private bool _blocking;
        private bool _stepByStep;
        private bool _success;
        private int _errorCode;

        private Scheduler _scheduler;
        // someone can explicitly ask to use a scheduler so lets show it on inspector
        public Scheduler sharedScheduler;



        // if the coroutine is managed by a serial or parallel then this is his parent 
        private BaseCoroutine parent;

        public abstract IEnumerator MainCoroutine();
#region State Management
        // Get the unity scheduler to run our coroutine and provide access to UnityEngine.Coroutine
        public Scheduler scheduler {
            // A shared scheduler wins over the parent's, and the parent's over our own, so a child
            // started with RunAsChild runs on the root's scheduler.
            get {
                if (sharedScheduler != null) {
                    return sharedScheduler;
                } 
                if (parent != null) {
                    return parent.scheduler;
                }
                return _scheduler;
            }
        }
        // optional weight for progress calculation
        public float weight = 1f;

        // see progress
        public bool running => _running;
        public bool completed => _completed;
        public float progressPercent => GetProgress() * 100f;
        public float progress => GetProgress();

        // set this to true if we want this child to be ok even if it does fails and ParallelCoroutine is set to ignoreChildFailure
        public bool canIgnoreFailureAsChild { get => _canIgnoreFailureAsChild; set => _canIgnoreFailureAsChild = value; }
        
        // resultInformation 
        public bool success => _success;

        //  resultInformation 
        public int errorCode => _errorCode;

        //  resultInformation
        private string _errorMsg = "";
        public string errorMsg => _errorMsg;

        // for others kind of verbose which needs to be recursive for children verbosity
        public virtual void RecursiveSetVerbose(bool wantVerbose = true)
        {
            verbose = wantVerbose;
        }

        /// <summary>
        /// Returns this so weight and name can be chained at construction, as in new
        /// X().SetWeight(2f).SetName("load").
        /// </summary>
        public BaseCoroutine SetWeight(float newWeight)
        {
            weight = newWeight;
            return this;
        }
        public BaseCoroutine SetName(string name)
        {
            this.name = name;
            return this;
        }
        /// <summary>
        /// Gives the type name, plus the quoted name when one is set and not blank, for log lines.
        /// </summary>
        public string GetQualifiedName()
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                return $"{GetType().Name} \"{name}\"";
            }
            else
            {
                return $"{GetType().Name}";
            }
        }
        /// <summary>
        /// Builds a path from the root down to this coroutine, one qualified name per level.
        /// </summary>
        public string GetHierarchy()
        {
            if (parent == null)
            {
                return GetQualifiedName();
            }
            else
            {
                return IOUtility.UrlCombine(parent.GetHierarchy(), GetQualifiedName());
            }
        }
        #endregion

        public delegate void ErrorFunc(int errorCode, string errorMsg);
        public delegate void VoidFunc();

        public event ErrorFunc failureEvent;
        public event VoidFunc successEvent;
        public event VoidFunc beginEvent;
        public event VoidFunc endEvent;

        #region ProtectedEvent
        protected bool blocking => _blocking;

        protected bool stepByStep => _stepByStep;

        protected virtual void CompletedWithSuccess()
        {
            return;
        }

        protected virtual void CompletedWithFailure(int errorCode, string errorMsg)
        {
            return;
        }

        protected virtual void BeginExecution()
        {
            return;
        }

        protected virtual void EndExecution()
        {
            return;
        }

        /// <summary>
        /// This function is call when the coroutine should STOP because it was canceled by user
        /// </summary>
        protected virtual void StopExecution()
        {
            return;
        }
        #endregion

        public virtual void FreeMemory()
        {
            return;
        }

        #region Completion Function
        /// <summary>
        /// Runs the overridable hook, then subscribers, then ends the run; if any of them throws,
        /// the same coroutine is reported as failed instead.
        /// </summary>
        protected void CallCompletedWithSuccess()
        {
            if (verbose)
                Debug.Log(GetHierarchy() + " Completed with Success");
            _success = true;
            try
            {
                CompletedWithSuccess();
                // A subscriber that throws here turns success into failure, and failure listeners
                // then fire after success listeners already did.
                if (successEvent != null)
                {
                    successEvent();
                }
                MainCoroutineEnded();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                CallCompletedWithFailure(e);
            }
        }

        protected void CallCompletedWithFailure(int errorCode, string errorMsg)
        {
            if (verbose)
                Debug.Log(GetHierarchy() + " Completed with Failure " + errorCode + " : " + errorMsg);
            _success = false;
            _errorCode = errorCode;
            _errorMsg = errorMsg;
            CompletedWithFailure(errorCode, errorMsg);
            if (failureEvent != null)
            {
                failureEvent(errorCode, errorMsg);
            }
            // Ending here releases the scheduler and fires endEvent once; a later end call finds
            // running false and does nothing.
            MainCoroutineEnded();
        }

        /// <summary>
        /// Failures built from an exception always use error code -1, with the stack trace after
        /// the message.
        /// </summary>
        protected void CallCompletedWithFailure(Exception e, string addictionalInfo = null)
        {
            if (string.IsNullOrEmpty(addictionalInfo))
            {
                CallCompletedWithFailure(-1, e.Message + "\n" + e.StackTrace);
            }
            else
            {
                CallCompletedWithFailure(-1, e.Message + "\n" + addictionalInfo + "\n" + e.StackTrace);

            }
        }

        /// <summary>
        /// Copies the child's code and message so the failure reaches the parent unchanged.
        /// </summary>
        protected void CallCompletedWithFailure(CoroutineInterface child, string addictionalInfo = null)
        {
            if (string.IsNullOrEmpty(addictionalInfo))
            {
                CallCompletedWithFailure(child.errorCode, child.errorMsg);
            }
            else
            {
                CallCompletedWithFailure(child.errorCode, child.errorMsg + "\n" + addictionalInfo);
            }
        }
        /**
  * Several event can be call many times, which could lead to error because of unity weird support of deleted object
  *    "MissingReferenceException: The object of type Button has been destroyed but you are still trying to access it."
  */
        private void CallBeginEvent()
        {
            BeginExecution();
            if (beginEvent != null)
            {
                beginEvent();
            }
        }

        /// <summary>
        /// Guarded by _completed so EndExecution and endEvent run at most once, even if ending is
        /// called from several paths.
        /// </summary>
        private void CallEndEvent()
        {
            if (_completed)
                return;

            EndExecution();

            if (endEvent != null)
            {
                endEvent();
            }

            // Set only after the handlers run, so a second end call made from inside them still
            // gets through the guard.
            _completed = true;
        }

        /**
         * call when the coroutine should stop because explocite user stop
         */
        protected void CallStopEvent()
        {
            StopExecution();
        }
        #endregion
        /// <summary>
        /// beginEvent is kept, so only the outcome and end subscribers are dropped.
        /// </summary>
        public void ResetEvents()
        {
            if (verbose)
                UnityEngine.Debug.Log(GetQualifiedName() +" ResetEvents");
            successEvent = null;
            failureEvent = null;
            endEvent = null;
        }

        #region progress
        /**
         * computeProgress if no weight is specified then each child is counted as a 1
         * child::weight is the weight of the child if weight is specified then cutPoint will be a value between
         * 0 % and 100 % depending on child's position (linearly interpolated)
         * 
         * Note that it is possible to set weight explicitly to 0 completely removing child position from progress
         */

        //  ===================================
        //  Progress Management
        //  ===================================
        protected virtual float GetProgress()
        {
            // Default for leaf coroutines: all or nothing, 0 until success and then 1.
            if (!_success)
                return 0f;
            return 1f;
        }
        #endregion
        #region RunCoroutine
        /**
         * Execute this coroutine to completion then call back either success or failure
         * this method cannot be use when this coroutine is a child of a parentCoroutine because parent is managing its lifecycle
         */

        /**
         * create a scheduler if needed (useless if the coroutine need a shared scheduler)
         * and run MainCoroutine
         * @param persistent indicate if we want the scheduler to survive scene reload (true)
         * @return the main unity coroutine of this dorlenia coroutine
         */
        public Coroutine Run(bool persistent = false)
        {
            if (verbose)
                Debug.Log(GetQualifiedName() + " Start");
            try
            {
                InitCoroutineExecution();
                CreateScheduler(persistent);
                // MainCoroutine is started on the scheduler, so code in it before its first yield
                // runs inside this call.
                return StartChildCoroutine(MainCoroutine());
            }
            catch (Exception e)
            {
                CallCompletedWithFailure(e);
                // Null is returned on failure; yielding null in Unity waits one frame rather than
                // waiting for the task.
                return null;
            }
        }

        /**
         * run this coroutine without unity coroutine and block until done
         * to be used when "yield" is not available: for example deep into coroutines code or inside a recursive function
         */
        public void RunBlocking()
        {
            if (verbose)
                Debug.Log(GetQualifiedName() + " Start blocking");
            try
            {
                InitCoroutineExecution();
                CreateScheduler();
            }
            catch (Exception e)
            {
                CallCompletedWithFailure(e);
                return;
            }
            _blocking = true;
            // Drives the enumerator on the calling thread; anything yielded is ignored, so
            // MainCoroutine must check blocking instead of waiting on frames.
            IEnumerator e2 = MainCoroutine();
            while (e2.MoveNext()) ;
            _blocking = false;
        }

        public IEnumerator GetStepByStepRunEnumerator()
        {
            try
            {
                InitCoroutineExecution();
                // Set after InitCoroutineExecution, so BeginExecution and beginEvent see
                // stepByStep still false.
                _stepByStep = true;
                return MainCoroutine();
            }
            catch (Exception e)
            {
                CallCompletedWithFailure(e);
                return null;
            }
        }

        /**
         * Execute this coroutine to completion (or failure) when this coroutine is a child of a MultiCoroutine
         * in this case, the MultiCoroutine is handling wait for completion it's our parent job to call on callback
         * when we are done
         */
        public Coroutine RunAsChild(BaseCoroutine parent)
        {
            if (verbose)
                Debug.Log(GetHierarchy() + " Start as child");
            try
            {
                if (parent == null)
                {
                    throw new Exception("parent cant be null");
                }

                // Having our own scheduler means we already ran as a root, so we may not be
                // adopted by a parent.
                if (_scheduler != null)
                {
                    throw new Exception("RunAsChild called for a main coroutine");
                }

                // The parent must be set before InitCoroutineExecution so that scheduler and
                // GetHierarchy already go through the parent.
                this.parent = parent;
                InitCoroutineExecution();
                return StartChildCoroutine(MainCoroutine());
            }
            catch (Exception e)
            {
                CallCompletedWithFailure(e);
                return null;
            }
        }

        public void RunAsChildBlocking(BaseCoroutine parent)
        {
            if (verbose)
                Debug.Log(GetQualifiedName() + " Start as child");

            try
            {
                if (parent == null)
                {
                    throw new Exception("parent cant be null");
                }

                if (_scheduler != null)
                {
                    throw new Exception("RunAsChild called for a main coroutine");
                }

                this.parent = parent;
                InitCoroutineExecution();
            }
            catch (Exception e)
            {
                CallCompletedWithFailure(e);
                return;
            }
            _blocking = true;
            IEnumerator e2 = MainCoroutine();
            while (e2.MoveNext()) ;
            _blocking = false;
        }

        public IEnumerator RunAsChildStepByStep(BaseCoroutine parent) {
            if (verbose)
                Debug.Log(GetQualifiedName() + " Start as child");
            try
            {
                if (parent == null)
                {
                    throw new Exception("parent cant be null");
                }
                this.parent = parent;
                InitCoroutineExecution();
            }
            catch (Exception e)
            {
                CallCompletedWithFailure(e);
                yield break;
            }
            _stepByStep = true;
            IEnumerator e2 = MainCoroutine();
            while (e2.MoveNext())
            {
                // Passes each yielded value through unchanged, so the caller decides how to wait
                // on it.
                yield return e2.Current;
            }
        }

        public virtual void Stop()
        {
            if (verbose)
                Debug.Log(GetHierarchy() + " explicit Stop");
            // StopAllCoroutines halts every coroutine on this scheduler, and the scheduler may be
            // shared or a parent's, so siblings stop too.
            if (scheduler != null)
            {
                scheduler.StopAllCoroutines();
            }
            MainCoroutineEnded(true);
        }

        private void InitCoroutineExecution()
        {
            // A coroutine is single use: once running or completed it can't be started again,
            // because _completed is never reset.
            if (_running || _completed)
            {
                throw new Exception(GetHierarchy() + " RunMainCoroutine called twice (you cant run the same coroutine twice)");
            }

            _errorCode = 0;
            _errorMsg = "";

            _running = true;
            CallBeginEvent();
        }

        protected Coroutine StartChildCoroutine(IEnumerator coroutine)
        {
            if (!_running)
            {
                throw new Exception("StartChildCoroutine cant be called if MainCoroutine is not running");
            }

            // Throws if no scheduler exists, as with RunAsChild on a parent that never created
            // one.
            return scheduler.StartCoroutine(coroutine);
        }

        /**
         * Should be called at the end of MainCoroutine (NOT IN StartMainCoroutine due to coroutine mecanism)
         */
        public void MainCoroutineEnded(bool stop=false)
        {
            // The scheduler is released before the running check, so repeated calls are harmless:
            // it is already null after the first.
            ReleaseScheduler();
            if (running)
            {
                // ignore this call if coroutine already done
                _running = false;
                // The end event fires before the stop hook, so StopExecution sees completed
                // already true.
                CallEndEvent();
                if (stop)
                {
                    CallStopEvent();
                }
            }
        }

        private void CreateScheduler(bool persistent = false) {
            if (sharedScheduler != null) {
                return;
            }
            if (parent != null)
            {
                throw new Exception("Cant create a scheduler if we are a child");
            }
            
            // A second Run call can't reach here, because InitCoroutineExecution has already
            // thrown.
            if (_scheduler == null)
            {
                GameObject g = new GameObject("TempScheduler");
                _scheduler = g.AddComponent<Scheduler>();

                if (_scheduler == null)
                {
                    throw new Exception("RunCoroutine require a not null scheduler");
                }
                _scheduler.name = "Scheduler - " + GetType().Name;
                if (persistent) {
                    // This is called on the component; Unity then keeps its whole GameObject
                    // across scene loads.
                    GameObject.DontDestroyOnLoad(_scheduler);
                }
            }
        }

        private void ReleaseScheduler()
        {
            if (sharedScheduler != null) {
                return;
            }

            if (_scheduler != null)
            {
                // Destroy is deferred and only valid in play mode; in the editor the object has to
                // be destroyed at once.
                if (Application.isPlaying)
                {
                    GameObject.Destroy(_scheduler.gameObject);
                }
                else
                {
                    GameObject.DestroyImmediate(_scheduler.gameObject);

                }
                _scheduler = null;
            }

        }

        /// <summary>
        /// Callers own the returned scheduler and must free it with ReleaseSharedScheduler, since
        /// ReleaseScheduler leaves shared ones alone.
        /// </summary>
        public static Scheduler CreateSharedScheduler (string name) {
            GameObject g = new GameObject ("TempScheduler");
            Scheduler s = g.AddComponent<Scheduler> ();
            if (s != null) {
                s.name = "Shared Scheduler - " + name;
            }
            return s;
        }

        public static void ReleaseSharedScheduler (Scheduler s) {
            if (s != null) {
                GameObject.Destroy (s.gameObject);
            }
        }
        #endregion
    }
}
