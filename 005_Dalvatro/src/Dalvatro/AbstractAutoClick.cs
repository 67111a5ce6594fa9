/*
 * Abstract component that subclasses fill in with their own automatic click action.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dalvatro
{
    public abstract class AbstractAutoClick : MonoBehaviour
    {
        public abstract void AutoClick();
    }
}
