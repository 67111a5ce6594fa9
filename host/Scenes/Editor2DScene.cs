// The 2D procedure editor (Dalvatro_AppSettings' editor 2D scene): the 2D player's procedure manager with the uploader
// that saves and publishes, the editor manager, the step list, the step and 2D button inspectors, the step browser, the
// procedure's name, rename, save, publish and back.
using System.Collections.Generic;
using Dalvatro;
using Dorlenia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using static UnityEditor.Events.UnityEventTools;

namespace Host.Scenes
{
    public static class Editor2DScene
    {
        public const string Name = "Editor2D";

        public static void Build(Scene scene)
        {
            // The 2D player's manager setup is reused, bridged by a Procedure2dPlayerBridge on its
            // own panel.
            ProcedureManager manager = Player2DScene.Player<ObjectSystemDalvatro2D>(Ui.Panel("Procedure2dPlayerBridge").AddComponent<Procedure2dPlayerBridge>());
            manager.objectSystem.enableCommandsAtStepStart = true;
            // The uploader sits on the manager's object and replaces any procedureUploader already
            // set.
            manager.procedureUploader = manager.gameObject.AddComponent<Procedure2DUploaders>();

            // Wired while asleep: the editor's parts wake together once their references are set.
            Transform root = Ui.Panel("Editor", null, false).transform;
            Transform prefabs = Ui.Panel("Prefabs", root, false).transform;
            var editor = Ui.Add<EditorManager>("EditorManager", root);
            var ui = editor.editorManagerUi = Ui.Add<EditorManagerUI>("EditorManagerUI", root);
            // The true includes inactive objects. A VideoPanel must already exist when Build runs,
            // or .transform throws.
            Ui.Set(ui, "videoPanel", Object.FindObjectOfType<VideoPanel>(true).transform);
            Ui.Set(ui, "multimediaFullScreenContainer", Ui.Panel("MultimediaFullScreen", root).transform);
            Ui.Set(ui, "multimediaWithTitleContainer", Ui.Panel("MultimediaWithTitle", root).transform);
            Ui.Set(ui, "editorLeftContainer", StepList(root, prefabs));
            // Order matters: the step inspector must exist before the button inspector, which is
            // given it, and before the step browser is set on it.
            ui.stepInspector = Inspector(root, prefabs);
            ui.stepInspector.editButtonInspector = ButtonInspector(root, ui.stepInspector);
            ui.stepInspector.stepBrowser = StepBrowser(root, prefabs);
            Topbar(root);
            // The reset button is a child of the name popup.
            Button reset = Ui.Button("ResetName", NamePopup(root).transform);
            // ResetNameProcedureButton sits on the reset button's own object, which is also its
            // buttonRoot.
            reset.onClick.AddListener(Ui.Set(reset.gameObject.AddComponent<ResetNameProcedureButton>(), "buttonRoot", reset.gameObject).OnResetNameClick);
            MultimediaBrowserPanel.Build(root);
            // Must stay last: components added to an already active object wake at once, before
            // their references are set.
            root.gameObject.SetActive(true);
        }

        /// <summary>The popup that asks for a procedure's name and description.</summary>
        internal static PopupInstanceTMPro NamePopup(Transform parent)
        {
            var popup = Shared.Popup<PopupInstanceTMPro>(CreateProcedureButton.GUID_PROCEDURES_POPUP, parent);
            // The description field is the popup's second input, held by a SecondInputFieldPopup
            // on the popup object.
            popup.gameObject.AddComponent<SecondInputFieldPopup>().secondInputField = Ui.Input("DescriptionInput", popup.transform);
            return popup;
        }

        static DorleniaButton LabelButton(string name, Transform parent, UnityAction onClick)
        {
            var button = Ui.Button(name, parent);
            var wrapper = Ui.Set(button.gameObject.AddComponent<DorleniaButton>(), "button", button);
            Ui.Set(wrapper, "labelTextMeshPro", Ui.Text("Label", button.transform));
            wrapper.OnClick = new UnityEvent();
            // Unlike AddListener, a persistent listener is stored in the event's serialized data,
            // so it is saved with the scene. This API comes from UnityEditor, so the file only
            // builds in the Editor.
            AddPersistentListener(wrapper.OnClick, onClick);
            return wrapper;
        }

        /// <summary>
        /// Returns the field so it can be wired inline. onEndEdit fires when editing ends, not on
        /// each keystroke.
        /// </summary>
        static TMP_InputField EndEdit(TMP_InputField field, UnityAction<string> onEndEdit)
        {
            field.onEndEdit.AddListener(onEndEdit);
            return field;
        }

        /// <summary>The step list: the selected index field, the last index, the unreachable-steps notice, the scroller
        /// whose rows are copies of a step cell, and the add-step button.</summary>
        static EditorLeftContainer StepList(Transform root, Transform prefabs)
        {
            var list = Ui.Add<EditorLeftContainer>("Steps", root);
            Ui.Set(list, "errorInfo", Ui.Panel("UnreachableSteps", list.transform));
            Ui.Set(list, "selectedStepIndexField", EndEdit(Ui.Input("SelectedStepIndex", list.transform), list.OnEndEditStepIndex));
            Ui.Set(list, "lastStepIndexText", Ui.Text("LastStepIndex", list.transform));
            Ui.Set(list, "stepsEnhancedScroller", Ui.Scroll("StepScroll", list.transform).gameObject.AddComponent<EnhancedScroller>());
            var row = Ui.Add<StepBehaviour>("Step", prefabs);
            // The row's main button is not stored; only its click reaches OnClick.
            Shared.RowButton("SelectStep", row.transform, row.OnClick);
            GameObject area = Ui.Panel("StepControls", row.transform);
            Ui.Set(row, "stepButtonArea", area);
            Ui.Set(row, "stepName", Ui.Text("StepName", row.transform));
            Ui.Set(row, "errorImage", Ui.Panel("Unreachable", row.transform));
            Ui.Set(row, "indexField", Ui.Input("StepIndex", area.transform));
            Ui.Set(row, "stepBackground", row.gameObject.AddComponent<Dorlenia.UI.SkinTag>());
            // Both states are given the Default skin name.
            Ui.Set(Ui.Set(row, "normalColor", "Default"), "selectedColor", "Default");
            Ui.Set(row, "moveStepUp", Shared.RowButton("MoveStepUp", area.transform, row.MoveStepUp));
            Ui.Set(row, "moveStepDown", Shared.RowButton("MoveStepDown", area.transform, row.MoveStepDown));
            Shared.RowButton("DeleteStep", area.transform, row.OnClickDelete);
            Shared.RowButton("AddStepHere", area.transform, row.AddStepAfterThis);
            Ui.Set(row, "addStepText", Ui.Text("AddStepText", area.transform));
            Ui.Set(row, "nextStepsLabel", Ui.Text("NextStepsLabel", area.transform));
            Ui.Set(row, "nextStepButton", LabelButton("NextStep", area.transform, row.OnSelectNextStep));
            Ui.Set(row, "nextStepsText", Ui.Text("NextSteps", area.transform));
            // Each string names both the child panel and the key it is handed over with.
            foreach (string part in new[] { "emptyImage", "loadingImage", "previewImageBackground", "textImage", "videoImage" })
                Ui.Set(row, part, Ui.Panel(part, row.transform));
            Ui.Set(row, "previewImage", Ui.Add<Image>("PreviewImage", row.transform));
            // The row itself is kept under prefabs, apart from the list.
            Ui.Set(list, "stepPrefab", row);
            var add = Ui.Add<AddStepButton>("AddStep", list.transform);
            Ui.Button("AddStepButton", add.transform, add.OnAddStepClick);
            return list;
        }

        /// <summary>A row of the inspector's media, button and branch lists: edit, delete and default.</summary>
        static OptionsButton OptionsRow(string name, Transform parent)
        {
            var row = Ui.Add<OptionsButton>(name, parent);
            Ui.Set(row, "mainImageGO", Ui.Panel("Icon", row.transform));
            Ui.Set(row, "mainImage", Ui.Add<Image>("IconImage", row.transform));
            GameObject isDefault = Ui.Panel("Default", row.transform);
            Ui.Set(row, "defaultButtonGO", isDefault);
            Ui.Set(row, "buttonImageOnGO", Ui.Panel("DefaultOn", isDefault.transform));
            Ui.Set(row, "buttonOffGO", Shared.RowButton("SetDefault", isDefault.transform, row.OnDefaultOn).gameObject);
            Ui.Set(row, "mainText", Ui.Text("OptionText", row.transform));
            Ui.Set(row, "editButtonGO", Shared.RowButton("EditOption", row.transform, row.OnEdit).gameObject);
            Ui.Set(row, "deleteButtonGO", Shared.RowButton("DeleteOption", row.transform, row.OnDelete).gameObject);
            return row;
        }

        /// <summary>The step inspector: name, note and its alignment, media, 2D buttons, branches and the next step.</summary>
        static StepInspector Inspector(Transform root, Transform prefabs)
        {
            var inspector = Ui.Add<StepInspector>("StepInspector", root);
            GameObject shown = Ui.Panel("Inspector", inspector.transform);
            Transform t = shown.transform;
            Ui.Set(inspector, "inspectorToShow", shown);
            Ui.Set(inspector, "stepNameField", EndEdit(Ui.Input("StepNameInput", t), inspector.OnEndEditName));
            Ui.Set(inspector, "stepIndexText", Ui.Text("StepIndexText", t));
            Ui.Set(inspector, "maxNameCharText", Ui.Text("MaxNameChar", t));
            // The note has two handlers: OnNoteChange is passed when the input is made, and
            // OnEditNote runs when editing ends.
            Ui.Set(inspector, "noteInputfield", EndEdit(Ui.Input("NoteInput", t, inspector.OnNoteChange), inspector.OnEditNote));
            Ui.Set(inspector, "deleteMessageButton", Ui.Button("ClearNote", t, inspector.OnClearNote).gameObject);
            Ui.Set(inspector, "maxMessageCharText", Ui.Text("MaxMessageChar", t));
            GameObject align = Ui.Panel("Alignment", t);
            Ui.Set(inspector, "alignmentContainer", align);
            Ui.Set(inspector, "keyAlign", Align("MessageAlign", align.transform));
            // The options row template sits under prefabs; the media row below is built inside the
            // media content instead.
            Ui.Set(inspector, "optionsButtonPrefab", OptionsRow("Option", prefabs));
            var media = Ui.Panel("Media", t).transform;
            Ui.Set(inspector, "multimediasContent", media);
            Ui.Set(inspector, "multimediaSet", OptionsRow("MediaOption", media));
            Ui.Set(inspector, "addMultimediaBtnGO", Ui.Button("AddMedia", t, inspector.OnSetMultimedia).gameObject);
            Ui.Set(inspector, "stickersContent", Ui.Panel("Stickers", t).transform);
            // Stickers, buttons and branches each start with a fresh empty list.
            Ui.Set(inspector, "stickersList", new List<OptionsButton>());
            Ui.Set(inspector, "buttonsContent", Ui.Panel("Buttons", t).transform);
            Ui.Set(inspector, "buttonsList", new List<OptionsButton>());
            Ui.Button("AddButton", t, inspector.OnAddButton);
            GameObject branches = Ui.Panel("BranchesContainer", t);
            Ui.Set(inspector, "branchesContainer", branches);
            Ui.Set(inspector, "branchesContent", Ui.Panel("Branches", branches.transform).transform);
            Ui.Set(inspector, "branchesList", new List<OptionsButton>());
            GameObject goTo = Ui.Panel("GoToStepContainer", t);
            Ui.Set(inspector, "goToStepContainer", goTo);
            Ui.Set(inspector, "goToStepButton", LabelButton("GoToStep", goTo.transform, inspector.OnSelectStep));
            return inspector;
        }

        static KeyAlign Align(string name, Transform parent)
        {
            var align = Ui.Add<KeyAlign>(name, parent);
            Ui.Set(align, "keyText", Ui.Text("Key", align.transform));
            Ui.Set(align, "alignImage", Ui.Add<Image>("AlignImage", align.transform));
            Ui.Set(align, "alignPopup", Ui.Panel("AlignPopup", align.transform, false));
            return align;
        }

        /// <summary>
        /// The input is named after the field, e.g. ButtonWidth gets ButtonWidthInput.
        /// </summary>
        static KeyValueField Field(string name, Transform parent, UnityAction<string> onEndEdit)
        {
            var field = Ui.Add<KeyValueField>(name, parent);
            Ui.Set(field, "keyText", Ui.Text("Key", field.transform));
            return Ui.Set(field, "valueField", EndEdit(Ui.Input(name + "Input", field.transform), onEndEdit));
        }

        static KeyColor ColorField(string name, Transform parent)
        {
            var color = Ui.Add<KeyColor>(name, parent);
            Ui.Set(color, "keyText", Ui.Text("Key", color.transform));
            Ui.Set(color, "colorImage", Ui.Add<Image>("Color", color.transform));
            Ui.Set(color, "iconLight", Ui.Panel("IconLight", color.transform));
            // Both light and dark icons are made for each colour field.
            return Ui.Set(color, "iconDark", Ui.Panel("IconDark", color.transform));
        }

        /// <summary>The 2D button inspector: name, size, text, colours, border, position and the branch's destination.</summary>
        static EditButtonInspector ButtonInspector(Transform root, StepInspector stepInspector)
        {
            var inspector = Ui.Add<EditButtonInspector>("ButtonInspector", root);
            Transform t = inspector.transform;
            Ui.Set(inspector, "stepInspector", stepInspector);
            Ui.Set(inspector, "nameField", Field("ButtonName", t, inspector.OnButtonNameEdit));
            Ui.Set(inspector, "widthField", Field("ButtonWidth", t, inspector.OnWidthEdit));
            Ui.Set(inspector, "heightField", Field("ButtonHeight", t, inspector.OnHeightEdit));
            Ui.Set(inspector, "buttonColor", ColorField("ButtonColor", t));
            Ui.Set(inspector, "textField", Field("ButtonText", t, inspector.OnTextEdit));
            Ui.Set(inspector, "textSizeField", Field("ButtonTextSize", t, inspector.OnTextSize));
            Ui.Set(inspector, "textColor", ColorField("TextColor", t));
            UnityCanvasButton border = Shared.CanvasButton("ButtonBorder", t, inspector.OnToggleBorder);
            // The border toggle is a DorleniaCheckbox on the border button, with its check mark as
            // a child.
            var box = Ui.Set(Ui.Set(border.gameObject.AddComponent<DorleniaCheckbox>(), "button", border), "checkIcon", Ui.Add<Image>("Check", border.transform));
            Ui.Set(inspector, "borderToggle", box);
            Ui.Set(inspector, "borderColor", ColorField("BorderColor", t));
            Ui.Set(inspector, "xPosField", Field("ButtonX", t, inspector.OnXPosEdit));
            Ui.Set(inspector, "yPosField", Field("ButtonY", t, inspector.OnYPosEdit));
            // A LabelButton, so this go-to listener is persistent like the step list's.
            Ui.Set(inspector, "goToButtonText", LabelButton("ButtonGoTo", t, inspector.OnSelectStep));
            Ui.Button("DeleteButton2D", t, inspector.OnDeleteButton);
            Ui.Button("ButtonInspectorBack", t, inspector.OnBack);
            return inspector;
        }

        /// <summary>The destination step picker: the chosen step, the list of steps (END first) and confirm or cancel.</summary>
        static StepBrowser StepBrowser(Transform root, Transform prefabs)
        {
            var browser = Ui.Add<StepBrowser>("StepBrowser", root, false);
            Ui.Set(browser, "selectedStepIndex", Ui.Text("SelectedIndex", browser.transform));
            Ui.Set(browser, "selectedStepText", Ui.Text("SelectedName", browser.transform));
            var scroll = Ui.Scroll("StepChoices", browser.transform);
            // StepBrowserScroller and its EnhancedScroller share the scroll view's object and
            // point back at the browser.
            var scroller = Ui.Set(scroll.gameObject.AddComponent<StepBrowserScroller>(), "stepBrowser", browser);
            Ui.Set(scroller, "enhancedScroller", scroll.gameObject.AddComponent<EnhancedScroller>());
            var elem = Ui.Add<StepElem>("StepChoice", prefabs);
            Ui.Set(elem, "mainButton", Shared.RowButton("ChooseStep", elem.transform, elem.OnClick));
            Ui.Set(elem, "stepIndex", Ui.Text("ChoiceIndex", elem.transform));
            Ui.Set(elem, "stepName", Ui.Text("ChoiceName", elem.transform));
            Ui.Set(elem, "skinTag", elem.gameObject.AddComponent<Dorlenia.UI.SkinTag>());
            // Idle and selected both use the Default skin name.
            Ui.Set(Ui.Set(elem, "skinIdle", "Default"), "skinSelected", "Default");
            Ui.Set(scroller, "stepElemPrefab", elem);
            Ui.Set(browser, "stepScroller", scroller);
            // Confirm and cancel differ only in the true passed to Close.
            Ui.Button("ConfirmStep", browser.transform, () => browser.Close());
            Ui.Button("CancelStep", browser.transform, () => browser.Close(true));
            return browser;
        }

        /// <summary>The editor's bar: the procedure's name, draft label and description, rename, save as draft,
        /// publish and back (which asks to save unsaved changes).</summary>
        static void Topbar(Transform root)
        {
            var bar = Ui.Add<EditorTopbar>("EditorTopbar", root);
            Ui.Set(bar, "title", Ui.Text("ProcedureTitle", bar.transform));
            Ui.Set(bar, "draftText", Ui.Panel("DraftLabel", bar.transform));
            var back = Ui.Button("BackEditor", bar.transform, bar.OnBack).gameObject.AddComponent<BackButtonEditor>();
            // A new UnityEvent replaces any onBackEvent, leaving back.OnClick as its only
            // listener. The button's own click goes to bar.OnBack.
            bar.onBackEvent = new UnityEvent();
            bar.onBackEvent.AddListener(back.OnClick);
            var caption = Ui.Add<ProcedureCaptionUI>("ProcedureCaption", bar.transform);
            caption.procedureDescriptionPanel = Ui.Panel("ProcedureDescription", caption.transform);
            caption.procedureDescriptionText = Ui.Text("ProcedureDescriptionText", caption.procedureDescriptionPanel.transform);
            // The name text is a child of the bar, not of the ProcedureNamePanel holding it.
            Ui.Set(Ui.Add<ProcedureNamePanel>("ProcedureNamePanel", bar.transform), "title", Ui.Text("ProcedureName", bar.transform));
            Button renameButton = Ui.Button("RenameProcedure", bar.transform);
            // RenameProcedureButton sits on the rename button's object and is given the caption
            // built above.
            renameButton.onClick.AddListener(Ui.Set(renameButton.gameObject.AddComponent<RenameProcedureButton>(), "procedureCaptionUI", caption).OnRenameClick);
            // Two save buttons that differ only in saveAsDraft: true for SaveDraft, false for
            // Publish.
            foreach (var (name, draft) in new[] { ("SaveDraft", true), ("Publish", false) })
            {
                Button saveButton = Ui.Button(name, bar.transform);
                saveButton.onClick.AddListener(Ui.Set(saveButton.gameObject.AddComponent<SaveProcedureButton>(), "saveAsDraft", draft).OnSaveProcedureClick);
            }
        }
    }
}
