using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    /// <summary>
    /// Page is a tipical screen of the application.
    /// </summary>
    public abstract class Page : MonoBehaviour
    {
        public abstract void JustOpened();

        /// <summary>
        /// Perform actions before the close page method will be called in the main routine
        /// </summary>
        public virtual void BeforeClose()
        {
        }

        /// <summary>
        /// update Page interface content
        /// </summary>
        public virtual void Refresh()
        {
        }

        /// <summary>
        /// Removes itself from the page manager, but only while that manager still exists during
        /// teardown.
        /// </summary>
        private void OnDestroy()
        {
            if (SingleAccessPoint<PageManager>.instanceIsValid)
            {
                PageManager.instance.Unregister(this);
            }
        }
    }
}
