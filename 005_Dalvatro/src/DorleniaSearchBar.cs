/*
 * An input field with a clear button: a click clears the text and raises OnClear. Code can call
 * ClearInput(bool) to clear the text, and OnClear is raised only when notify is true.
 */
using Dalvatro;
using FrameS.UI;
using UnityEngine;
using UnityEngine.Events;

public class DorleniaSearchBar : DorleniaInputField
{
    [SerializeField] private AbstractButton clearButton;

    public UnityEvent OnClear;

    private void Start()
    {
        clearButton.AddOnClickListener(ClearInput);
    }
    private void OnDestroy()
    {   
        clearButton.RemoveOnClickListener(ClearInput);
    }

    private void ClearInput()
    {
        ClearInput(true);
    }
    
    public void ClearInput(bool notify = false)
    {   
        Text = "";
        if (notify)
        {
            OnClear?.Invoke();
        }
    }
}
