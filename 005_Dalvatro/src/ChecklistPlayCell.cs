/*
 * Base checklist cell that keeps the id passed to Init and reports itself valid and filled unless
 * a subclass overrides these checks.
 */
using UnityEngine;
using UnityEngine.Events;

public class ChecklistPlayCell : MonoBehaviour
{
    [HideInInspector]
    public string id;

    public UnityEvent OnDataChange;

    public void Init(string id)
    {
        this.id = id;
    }

    public virtual bool IsValid()
    {
        return true;
    }

    public virtual bool IsFilled()
    {
        return true;
    }
}
