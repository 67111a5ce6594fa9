/*
 * Base class for components bound to a ranged float parameter. Register detaches any earlier
 * binding, throws on null and stores the parameter. Subclasses add their own listeners, and
 * OnDestroy unregisters.
 */
using UnityEngine;

namespace Dorlenia.UI
{
    public abstract class LinkToParamInterface : MonoBehaviour
    {
        protected RangedNotifyParam<float> param = null;

        public virtual void Register( RangedNotifyParam<float> param )
        {
            Unregister();

            if (param == null)
            {
                throw new System.Exception( "not null param required" );
            }

            this.param = param;
        }

        public virtual void Unregister()
        {
            this.param = null;
        }

        protected virtual void OnDestroy()
        {
            Unregister();
        }

    }
}
