/*
 * One step marker in the question path: it shows its step number and colors its rounded rectangle
 * by whether it is the current step.
 */
using TMPro;
using UnityEngine;
using Dorlenia.UI;

public class QuestionNumber : MonoBehaviour
{
    [SerializeField] private TMP_Text text;
    public Color defaultColor;
    public Color selectedColor;
    public UIRoundRectangle image;

    public void SetStep(int step)
    {
        text.text = $"{step}";
        name = $"Number_{step}";
    }

    public virtual void SetSelected(bool selected)
    {
        image.color = selected ? selectedColor : defaultColor;
    }
}
