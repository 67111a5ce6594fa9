using UnityEngine;
using System;

namespace Dorlenia.UI
{
    [ExecuteInEditMode()]
    public abstract class OpenCloseAnimator<T> : OpenCloseInterface where T : struct
    {
        /// <summary>
        /// If TRUE it will use the animation to jump to the current status
        /// </summary>
        public bool animateAtStart = false;

        /// <summary>
        /// UI Status when the window is open
        /// </summary>
        public T openStatus;
        /// <summary>
        /// UI Status when the window is closed
        /// </summary>
        public T closedStatus;

        /// <summary>
        /// Initial status
        /// </summary>
        public bool beginOpened = true;
        /// <summary>
        /// Animation Duration (in seconds)
        /// </summary>
        [Tooltip("Duration (in seconds)")]
        public float duration = 0.3f;

        bool _isOpen = false;
        bool halfWayFired = false;

        protected abstract T GetCurrentStatus();
        protected abstract void SetCurrentStatus(T status);
        protected abstract T Lerp(T a, T b, float t);

        public override bool isOpen
        {
            get
            {
                return _isOpen;
            }
        }

        public override bool targetStatusIsOpen
        {
            get
            {
                // True while a move toward the open state runs, even though isOpen still reports
                // the old state.
                return endStatus.Equals(openStatus);
            }
        }

        float time;
        T beginStatus;
        T endStatus;

        protected virtual void Start()
        {
            // The opposite state is set at once, then the animation runs to the starting state, so
            // its events fire at start.
            if(animateAtStart)
            {
                if (beginOpened)
                {
                    Close(true);
                    Open();
                }
                else
                {
                    Open(true);
                    Close();
                }
            }
            else
            {
                _isOpen = beginOpened;
                // Without animation no events fire and the status is not applied; the current
                // visuals are taken as already correct.
                endStatus = beginOpened ? openStatus : closedStatus;
            }
        }
        /// <summary>
        /// Opens the UI element
        /// </summary>
        /// <param name="immediate">if TRUE it will end the transition before returning (beware: events are still regularly called)</param>
        public override void Open(bool immediate = false)
        {
            halfWayFired = false;
            endStatus = openStatus;

            if (immediate)
            {
                EndMove();
            }
            else
            {
                // Starts from wherever the visuals are now, so reversing mid-move carries on
                // smoothly from there.
                beginStatus = GetCurrentStatus();
                BeginMove();
            }
        }
        /// <summary>
        /// Opens the UI element
        /// </summary>
        /// <param name="duration">speed duration</param>
        public override void Open(float duration) { if(duration <= 0.0f) { Open(true); return; } this.duration = duration; Open(false); }

        /// <summary>
        /// Closes the UI element
        /// </summary>
        /// <param name="immediate">if TRUE it will end the transition before returning (beware: events are still regularly called)</param>
        public override void Close(bool immediate = false)
        {
            halfWayFired = false;
            endStatus = closedStatus;

            if (immediate)
            {
                EndMove();
            }
            else
            {
                beginStatus = GetCurrentStatus();
                BeginMove();
            }
        }
        /// <summary>
        /// Closes the UI element
        /// </summary>
        /// <param name="duration">speed duration</param>
        public override void Close(float duration) { if (duration <= 0.0f) { Close(true); return; } this.duration = duration; Close(false); }

        
        private void BeginMove()
        {
            moving = true;
            time = 0;
            SetCurrentStatus(beginStatus);
        }

        private void FireHalfWay()
        {
            if (!halfWayFired)
            {
                halfWayFired = true;
                if (halfWayEvent != null)
                {
                    halfWayEvent();
                }
            }
        }

        private void EndMove()
        {
            // Half-way fires before the final state even for immediate moves, so listeners always
            // see both events.
            FireHalfWay();

            moving = false;
            SetCurrentStatus(endStatus);
            // Open or closed is decided by comparing with openStatus; if openStatus equals
            // closedStatus the element always counts as open.
            if (endStatus.Equals(openStatus))
            {
                _isOpen = true;
                if (justOpened != null)
                    justOpened();
            }
            else
            {
                _isOpen = false;
                if (justClosed != null)
                    justClosed();
            }
        }

        void Update()
        {
            if (moving)
            {
                // Progress is normalised by duration: at 0.3 s and 60 fps each frame adds about
                // 0.056.
                time += Time.deltaTime / duration;
                float t = Mathf.SmoothStep(0, 1, time);
                var status = Lerp(beginStatus, endStatus, t);
                // SmoothStep is symmetric, so t reaches 0.5 exactly when half the duration has
                // passed.
                if(t >=0.5f && !halfWayFired)
                    FireHalfWay();
                // The end state is set by EndMove rather than the interpolated value, so the final
                // state is exact.
                if (t >= 1)
                {
                    EndMove();
                    return;
                }
                SetCurrentStatus(status);
            }
        }
    }

}
