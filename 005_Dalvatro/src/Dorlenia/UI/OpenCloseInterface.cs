using UnityEngine;

namespace Dorlenia.UI
{
    /// <summary>
    /// Base for panels that open and close; subclasses report state and run transitions.
    /// </summary>
    public abstract class OpenCloseInterface : MonoBehaviour
    {
        /// <summary>
        /// Indicates if the transition is open or close
        /// </summary>
        public abstract bool isOpen { get; }
        /// <summary>
        /// Indicates if the transition target is open or close
        /// </summary>
        public abstract bool targetStatusIsOpen { get; }

        /// <summary>
        /// Opens the window, animation is playing at the defined speed
        /// </summary>
        /// <param name="immediate">if TRUE transition end immediately</param>
        public abstract void Open(bool immediate = false);

        /// <summary>
        /// Opens the window, animation is playing at the specified speed
        /// </summary>
        /// <param name="duration">speed duration (seconds)</param>
        public abstract void Open(float duration);

        /// <summary>
        /// Closes the window, animation is playing at the defined speed
        /// </summary>
        /// <param name="immediate">if TRUE transition end immediately</param>
        public abstract void Close(bool immediate = false);

        /// <summary>
        /// Closes the window, animation is playing at the specified speed
        /// </summary>
        /// <param name="duration">speed duration (seconds)</param>
        public abstract void Close(float duration);

        /// <summary>
        /// Toggles between open and close
        /// </summary>
        /// <param name="immediate">if TRUE transition end immediately</param>
        public virtual void Toggle(bool immediate = false)
        {
            // Ignored while a transition runs, so a second toggle cannot reverse a move in
            // progress.
            if (moving) return;
            if (isOpen)
                Close(immediate);
            else
                Open(immediate);
        }

        /// <summary>
        /// Fired when opened
        /// </summary>
        public VoidEvent justOpened;
        /// <summary>
        /// Fired when closed
        /// </summary>
        public VoidEvent justClosed;
        /// <summary>
        /// Fired when half way
        /// </summary>
        public VoidEvent halfWayEvent;
        /// <summary>
        /// Set by subclasses while a transition runs; Toggle relies on it.
        /// </summary>
        protected bool moving;
    }
}
