/*
 * Read-only checklist cell that only displays the text given to Init.
 */
using TMPro;
using UnityEngine;

public class ChecklistPlayCellText : ChecklistPlayCell
{
    [SerializeField] TextMeshProUGUI textTMP;

    public void Init(string text)
    {
        textTMP.text = text;
    }
}
