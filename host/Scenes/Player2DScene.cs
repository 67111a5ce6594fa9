// The 2D procedure player (Dalvatro_AppSettings' 2D player scene): the procedure player with the 2D object system
// and the bridge that reads 2D procedures; Player builds the part both players share.
using System.Collections.Generic;
using Dalvatro;
using Dorlenia.UI;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Player2DScene
    {
        public const string Name = "Player2D";

        /// <summary>2D steps are pages: their commands apply as soon as a step is selected.</summary>
        public static void Build(Scene scene) =>
            Player<ObjectSystemDalvatro2D>(Ui.Panel("Procedure2dPlayerBridge").AddComponent<Procedure2dPlayerBridge>()).objectSystem.enableCommandsAtStepStart = true;

        /// <summary>The top bar (home) and the procedure manager with its engine, object system (its message, image,
        /// video, PDF and 2D button panels) and player bar (play, next, previous, start, end, step name, feedback), the
        /// end-of-procedure events and the popups they open (the end popup offers feedback on the whole procedure).</summary>
        public static ProcedureManager Player<T>(AbstractPlayerBridge bridge) where T : ObjectSystemDalvatroAbstract
        {
            Shared.EventSystem();
            Shared.Topbar();
            Shared.Popup<PopupInstanceTMPro>("MainPopup");
            Shared.Popup<PopupInstanceTMPro>("FeedbackInputPanel");
            Shared.Popup<PopupInstanceTMPro>("FeedbackSentPanel");
            var end = Shared.Popup<FeedbackPopup>("ProcedureEndPopup");

            var manager = Ui.Add<ProcedureManager>("ProcedureManager", null);
            manager.playerBridge = bridge;
            manager.engine = manager.gameObject.AddComponent<AnimationEngine>();
            manager.gameObject.AddComponent<EndProcedureEvents>();
            var objects = Ui.Add<T>("ObjectSystem", null);
            manager.objectSystem = objects;

            var messages = Ui.Add<MessageHandler>("Messages", null);
            foreach (string place in new[] { "top", "central", "bottom" })
            {
                GameObject panel = Ui.Panel(place + "Message", messages.transform, false);
                Ui.Set(messages, place + "Panel", panel);
                Ui.Set(messages, place + "Message", Ui.Text(place + "Text", panel.transform));
            }
            Ui.Set(objects, "messageHandler", messages);
            var image = Ui.Add<StepImageHandler>("StepImage", null);
            Ui.Set(image, "stepImage", Ui.Add<Image>("Image", image.transform, false));
            Ui.Set(objects, "stepImageHandler", image);
            var video = Ui.Add<VideoPanel>("VideoPanel", null, false);
            Ui.Set(video, "mediaPlayer", video.gameObject.AddComponent<MediaPlayer>());
            video.playVideoGraphic = Ui.Add<Image>("PlayVideo", video.transform);
            video.volumeGraphic = Ui.Add<Image>("Volume", video.transform);
            video.timeDurationText = Ui.Text("Time", video.transform);
            Ui.Set(objects, "videoPanel", video);
            Ui.Set(objects, "pdfViewer", Ui.Add<Paroxe.PdfRenderer.PDFViewer>("PdfViewer", Ui.Panel("Pdf", null).transform, false));
            var spawnables = Ui.Add<Spawnables2DManager>("Buttons2D", null);
            spawnables.parent = spawnables.GetComponent<RectTransform>();
            // The button prefab: active itself, under an inactive holder that keeps it out of the scene.
            var button = Ui.Button("Button2D", Ui.Panel("Prefabs", spawnables.transform, false).transform).gameObject.AddComponent<Spawnable2DButton_Desktop>();
            Ui.Set(button, "text", Ui.Text("Text", button.transform));
            UnityEditor.Events.UnityEventTools.AddPersistentListener(button.GetComponent<Button>().onClick, button.OnClick);
            spawnables.button2DPrefab = button;
            Ui.Set(objects, "spawnables2DManager", spawnables);

            var bar = Ui.Add<ProcedureUI>("ProcedureUI", null);
            bar.playStepButton = Shared.CanvasButton("Play", bar.transform, bar.PlayButtonClick);
            bar.fastForwardStepButton = Shared.CanvasButton("Next", bar.transform, bar.FastForwardStepButtonClick);
            bar.backwardStepButton = Shared.CanvasButton("Previous", bar.transform, bar.BackwardStepButtonClick);
            bar.gotoStartButton = Shared.CanvasButton("GotoStart", bar.transform, bar.GotoStartButtonClick);
            bar.gotoEndButton = Shared.CanvasButton("GotoEnd", bar.transform, bar.GotoEndButtonClick);
            bar.stepName = Ui.Add<TMPro.TextMeshProUGUI>("StepName", bar.transform);
            Button feedback = Ui.Button("Feedback", bar.transform);
            var feedbackButton = Ui.Set(feedback.gameObject.AddComponent<DorleniaButton>(), "button", feedback);
            feedbackButton.OnClick = new UnityEngine.Events.UnityEvent();
            var feedbackPopup = Ui.Set(feedback.gameObject.AddComponent<FeedbackButton>(), "feedbackButton", feedbackButton);
            bar.feedbackButton = feedback.gameObject;
            end.feedbackButton = Ui.Button("EndFeedback", end.transform, () => feedbackPopup.OpenFeedbackPopup(true)).gameObject;
            manager.procedureUIs = new List<ProcedureUIBase> { bar };
            Checklists.Add(manager);
            return manager;
        }
    }
}
