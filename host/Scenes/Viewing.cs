// 3D viewing in the 3D player: the input hub, the main camera that orbits, pans and zooms from its gestures (and moves
// with the keys while no text field has focus), the drag manager that the procedure's move interactions hand parts to,
// the player bar's interaction toggle (in interact mode a step's moves wait for the user to drag the parts) and the
// colour picker whose colour the material manager paints with.
using Dalvatro;
using Dorlenia.Lib3D;
using Dorlenia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Viewing
    {
        public static void Build(ManagersHUB hub)
        {
            new GameObject("InputManager").AddComponent<InputManager>();
            var camera = new GameObject("MainCamera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            var orbit = camera.AddComponent<GestureOrbitCam>();
            camera.AddComponent<OCamReader>().gestureOrbitCam = orbit;
            Ui.Set(camera.AddComponent<OCamEnabler>(), "orbitCam", orbit);
            Ui.Set(Object.FindObjectOfType<ObjectSystemDalvatro>(true), "orbitCam", orbit);
            new GameObject("DragManager").AddComponent<DragManager>();
            var bar = Object.FindObjectOfType<ProcedureUI>(true);
            var interact = Ui.Add<DorleniaCheckbox>("InteractToggle", bar.transform, false);
            Ui.Set(interact, "button", Shared.CanvasButton("Interact", interact.transform));
            Ui.Set(interact, "checkIcon", Ui.Add<Image>("Check", interact.transform));
            interact.OnCheckboxValueChanged = new UnityEngine.Events.UnityEvent<bool>();
            interact.OnCheckboxValueChanged.AddListener(bar.InteractButtonClick);
            bar.interactionButton = interact;
            interact.gameObject.SetActive(true);

            var picker = Ui.Add<ColorPicker>("ColorPicker", null);
            picker.saturationBrightnessSelector = Ui.Add<Image>("SaturationBrightness", picker.transform).gameObject.AddComponent<SelectSaturationBrightness>();
            picker.saturationBrightnessSelector.defaultSaturationBrightnessMaterial = new Material(Shader.Find("UI/Default"));
            picker.TMPRO_input = Ui.Input("ColorInput", picker.transform);
            picker.endDragEvent += color => hub.matMan.SetPaintColor(color);
        }
    }
}
