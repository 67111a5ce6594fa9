using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

/// <summary>
/// Cell view that sets itself up according to the data passed to it.
/// </summary>
public class AnimalCellView : EnhancedScrollerCellView {

    /// <summary>
    /// Text field that displays the animal's name.
    /// </summary>
    public Text animalNameText;

    /// <summary>
    /// Sets up the cell view with the data passed in.
    /// </summary>
    /// <param name="data"></param>
    public void SetData(ScrollerData data)
    {        
        // Shows the name carried by the data object; a null name leaves the text empty.
        animalNameText.text = data.animalName;
    }
}
