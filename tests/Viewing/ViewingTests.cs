using System;
using System.Linq;
using Dalvatro;
using Dorlenia;
using Dorlenia.Lib3D;
using Dorlenia.UI;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Viewing
{
    /// <summary>3D viewing in the 3D player: the orbit camera and dragging driven by the mouse, painting with undo, the
    /// model tree and the labels of a model's parts.</summary>
    public class ViewingTests : Content.ContentTest
    {

        /// <summary>The scene "Pump" (its procedure made of the commands given, if any) opened in the 3D player from the
        /// procedure page; its body, part 1 of model 0.</summary>
        GameObject OpenPump(params BaseCommand[] commands)
        {
            PublishScene();
            if (commands.Length > 0)
            {
                var check = new DorleniaAnimation { name = "Check" };
                check.steps.Add(new DorleniaStep { uid = 0, name = DorleniaAnimation.BASESTEP_LABEL, nextStepUid = 1 });
                check.steps.Add(new DorleniaStep { uid = 1, name = "Step 1" });
                check.steps[1].commands.AddRange(commands);
                Remote("scenes/Pump/proc_check.xml", check.Serialize());
            }
            SceneManager.LoadScene(Host.Scenes.HomeScene.Name);
            Click("Training");
            Until(() => StatusHolder.instance.IsPopulated() && !PopupManager.AnyPopupIsOpen());
            StatusHolder.instance.selectedModel = StatusHolder.instance.modelList.Single(m => m.displayName == "pump");
            ModelButtonScript.onModelSelected();
            Click("Open");
            Until(() => ProcedureManager.instanceIsValid && ProcedureManager.instance.engine?.isReady == true && !Camera.main.GetComponent<GestureOrbitCam>().isMoving);
            return TransformLabel.FindObjectFromTransformId(0, 1).gameObject;
        }

        [Fact]
        public void TheCameraOrbitsPansAndZoomsAsTheMouseSays()
        {
            OpenPump();
            var orbit = Camera.main.GetComponent<GestureOrbitCam>();
            (float yaw, float pitch, float distance, Vector3 pivot) = (orbit.yaw, orbit.pitch, orbit.distance, orbit.targetPos);

            // A left drag of a tenth of the screen to the right and a twentieth down turns the camera by 100 × 1.6
            // degrees per screen width, against the drag.
            UserInput.Drag(new Vector3(960, 540), new Vector3(960 + 192, 540 - 54));
            Assert.Equal(yaw + 16f, orbit.yaw + 360f, 2);
            Assert.Equal(pitch + 8f, orbit.pitch, 2);
            Assert.Equal(Quaternion.Euler(orbit.pitch, orbit.yaw, 0f), Camera.main.transform.rotation);

            Input.SetAxis("Mouse ScrollWheel", 2f); // the wheel zooms in by its amount
            EngineLoop.Frame();
            Input.SetAxis("Mouse ScrollWheel", 0f);
            Assert.Equal(distance - 2f, orbit.distance, 3);
            Assert.True((Camera.main.transform.position - (pivot - Camera.main.transform.rotation * new Vector3(0f, 0f, orbit.distance))).magnitude < 1e-3f);

            UserInput.Drag(new Vector3(960, 540), new Vector3(960 + 192, 540), KeyCode.Mouse1); // the right button pans
            Assert.True(Vector3.Dot(orbit.targetPos - pivot, Camera.main.transform.right) < -1f);
        }

        [Fact]
        public void APartIsDraggedAlongItsTrackWhenTheProcedureAsksForTheMove()
        {
            var move = new MoveCommand { uid = 10, moveEnabled = true, endPos = Vector3.right, startTime = 0f, endTime = 0.4f };
            move.SetObjectID("0", "1");
            GameObject body = OpenPump(move);
            Click("Interact");
            Click("Play");
            Until(() => body.GetComponent<DraggableObjectDesktop>() != null);
            var orbit = Camera.main.GetComponent<GestureOrbitCam>();
            UserInput.Drag(new Vector3(100, 100), new Vector3(292, 100)); // off the part: the camera turns, the part stays
            float yaw = orbit.yaw;
            Assert.Equal((Vector3.zero, 196f), (body.transform.localPosition, (float)Math.Round(yaw + 360f, 3)));

            Vector3 grab = body.transform.TransformPoint(new Vector3(0.2f, 0.2f, 0f));
            UserInput.Drag(Camera.main.WorldToScreenPoint(grab), Camera.main.WorldToScreenPoint(grab + Vector3.right * 0.5f));
            Assert.True((body.transform.localPosition - Vector3.right * 0.5f).magnitude < 0.01f);
            Assert.Equal(yaw, orbit.yaw); // the camera stays while a part is dragged

            grab = body.transform.TransformPoint(new Vector3(0.2f, 0.2f, 0f));
            UserInput.Drag(Camera.main.WorldToScreenPoint(grab), Camera.main.WorldToScreenPoint(grab + Vector3.right));
            Until(() => move.IsActionDone() && body.GetComponent<DraggableObjectDesktop>() == null);
            Assert.Equal(Vector3.right, body.transform.localPosition);
        }

        [Fact]
        public void APartIsPaintedInThePickedColourAndTheUndoPutsItsMaterialBack()
        {
            var renderer = OpenPump().GetComponent<MeshRenderer>();
            (string name, Color color) before = (renderer.sharedMaterial.name, renderer.sharedMaterial.color);
            MaterialManager materials = ManagersHUB.instance.matMan;
            materials.CreatePaintMat("Default");
            UserInput.Type(GameObject.Find("ColorInput"), "00FF00"); // the colour picker's hex field
            materials.PreviewMat(renderer.GetComponent<TransformLabel>(), 0);
            materials.AssignMat();
            Assert.Equal(("Default", Color.green), (renderer.sharedMaterial.name, renderer.sharedMaterial.color));

            Assert.True(Run(materials.ApplyBackupMaterialsForUndo(materials.GetBackupMaterialsForUndo())).success);
            Assert.Equal(before, (renderer.sharedMaterial.name, renderer.sharedMaterial.color));
        }

        [Fact]
        public void APartHiddenAndMovedInTheModelTreeIsSoAgainWhenTheSavedTreeIsReadBack()
        {
            GameObject body = OpenPump();
            ModelTreeViewer tree = ManagersHUB.instance.mngModelTreeView;
            tree.ApplyUpdateOnTree(0, 1, false);
            tree.ChangeDoubleFaceAndWalkableOnMesh(0, 1, true, false, true);
            body.transform.localPosition = Vector3.up;
            tree.ApplyUpdateOnTreeAll();
            string file = Configuration.instance.modelTreeFilePart + ManagersHUB.instance.mngSlides.actualSlide + ".txt";
            ConfigurationManager.instance.configuration.SaveLocalStatus(file, tree.GetCurrModelTreeSerialized());

            tree.ResetAllModelTree();
            ModelTreeViewer.SetDoubleFaceOnMesh(body, false);
            body.transform.localPosition = Vector3.zero;
            Assert.True(body.activeSelf);
            tree.DeserializeTreeComplete();
            Assert.Equal((false, true, Vector3.up), (body.activeSelf, body.GetComponent<DoubleFaceMesh>().isDoubleFace, body.transform.localPosition));
        }

        [Fact]
        public void TheLoadedModelsPartsAreLabelledInHierarchyOrder()
        {
            GameObject body = OpenPump();
            LabelsRoot root = ManagersHUB.instance.modelsMan.FindNaveById(0).labelsRoot;
            Assert.Equal(new[] { root.gameObject, body }, root.labels.Select(l => l.gameObject));
            Assert.Equal((1, 0L), (body.GetComponent<TransformLabel>().transformIndex, body.GetComponent<TransformLabel>().modelRoot.objId));
            Assert.Same(body.GetComponent<TransformLabel>(), TransformLabel.FindObjectFromMeshName(0, "body"));
        }

        [Fact]
        public void TwoFingersSpreadApartZoomInAndThePitchStopsAtItsLimit()
        {
            OpenPump();
            var orbit = Camera.main.GetComponent<GestureOrbitCam>();
            float distance = orbit.distance;
            Touch Finger(int id, float x, TouchPhase phase) => new Touch { fingerId = id, position = new Vector2(x * Screen.width, 540), phase = phase };
            foreach (var (a, b, phase) in new[] { (0.3f, 0.7f, TouchPhase.Began), (0.2f, 0.8f, TouchPhase.Moved), (0.2f, 0.8f, TouchPhase.Ended) })
            {
                Input.SetTouches(Finger(0, a, phase), Finger(1, b, phase));
                EngineLoop.Frame();
            }
            Input.SetTouches();
            // Fingers 1.5 times as far apart: the distance from the start of the pinch × (2 - 1.5) × (1 - 0.5 × 30 / 100).
            Assert.Equal(distance * 0.5f * 0.85f, orbit.distance, 3);

            UserInput.Drag(new Vector3(960, 1000), new Vector3(960, 100));
            Assert.Equal(orbit.maxPitch, orbit.pitch);
        }

        [Fact]
        public void APaintOfAnUnknownMaterialIsTheDefaultAndAPreviewNotAssignedIsTakenBack()
        {
            var renderer = OpenPump().GetComponent<MeshRenderer>();
            Material before = renderer.sharedMaterial;
            MaterialManager materials = ManagersHUB.instance.matMan;
            materials.AssignMat(); // nothing previewed: nothing assigned
            materials.CreatePaintMat("Unknown");
            Assert.Equal("Default", materials.paintMatName);

            UserInput.Type(GameObject.Find("ColorInput"), "0000FF");
            UserInput.Type(GameObject.Find("ColorInput"), ""); // an emptied field shows the colour again
            Assert.Equal(("#0000FF", Color.blue), (GameObject.Find("ColorInput").GetComponent<TMPro.TMP_InputField>().text, materials.paintMaterial.color));
            materials.PreviewMat(renderer.GetComponent<TransformLabel>(), 0);
            Assert.Same(materials.paintMaterial, renderer.sharedMaterial);
            materials.ResetPreview();
            Assert.Same(before, renderer.sharedMaterial);
        }

        [Fact]
        public void ASavedTreeIsReadByModelIdAndSkipsModelsNotLoaded()
        {
            GameObject body = OpenPump();
            string part = "{\"numId\":0,\"disabled\":false,\"doubleFace\":false,\"pos\":{\"x\":0,\"y\":0,\"z\":0}}";
            string hidden = part.Replace("\"disabled\":false", "\"disabled\":true");
            ConfigurationManager.instance.configuration.SetFileContent(Configuration.instance.modelTreeFilePart + "0.txt",
                $"{{\"version\":0,\"treeDict\":{{\"7\":[{hidden}],\"0|pump\":[{part},{hidden}]}}}}");
            ManagersHUB.instance.mngModelTreeView.DeserializeTreeComplete();
            Assert.Equal((true, false), (body.transform.parent.gameObject.activeSelf, body.activeSelf));
        }
    }

    /// <summary>The labels of a model's parts, as the model load assigns them.</summary>
    public class LabelsTests : EngineTest
    {
        [Fact]
        public void APartsLabelSpansItsDescendantsAndPartsAddedLaterAreLabelledAtTheEnd()
        {
            var model = new GameObject("model");
            GameObject Part(string name, GameObject parent) { var g = new GameObject(name); g.transform.SetParent(parent.transform); return g; }
            GameObject arm = Part("arm", model), hand = Part("hand", arm), leg = Part("leg", model);
            LabelsRoot root = AssignLabels.AssignGroupedLabels(model);
            TransformLabel armLabel = arm.GetComponent<TransformLabel>();
            Assert.Equal((1, 2, 3), (armLabel.transformIndex, armLabel.maxChildIndex, leg.GetComponent<TransformLabel>().transformIndex));
            Assert.Null(TransformLabel.FindObjectFromTransformId(root, 4));

            root.AddTransformLabelAtEnd(Part("foot", leg).transform);
            Assert.Equal("foot", TransformLabel.FindObjectFromTransformId(root, 4).fastName);
            UnityEngine.Object.DestroyImmediate(root.labels[4].gameObject);
            root.RemoveTransformLabelAtEnd();
            Assert.Equal(4, root.labels.Length);
        }
    }
}
