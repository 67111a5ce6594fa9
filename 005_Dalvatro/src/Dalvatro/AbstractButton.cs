/*
 * Declares the button contract the UI relies on: setting and querying interactability, and adding
 * or removing click listeners.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Dalvatro
{
    public abstract class AbstractButton : MonoBehaviour
    {
        public abstract void SetInteractable(bool interactable = true);
        public abstract bool IsInteractable();
        public abstract void AddOnClickListener(UnityAction action);
        public abstract void RemoveOnClickListener(UnityAction action);
    }
}
