/*
 * Forwards a UI click to the editor manager's single instance to add a step.
 */
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class AddStepButton : MonoBehaviour
    {
        public void OnAddStepClick()
        {
            SingleAccessPoint<EditorManager>.instance.AddStep();
        }
    }
}
