// The checklist of the procedure player scenes: the ChecklistPlayer the procedure manager starts, its panel
// (ChecklistPanel_Dalvatro: page title, PrevPage/NextPage, the cells' scroll view, page index, Confirm and Close) with
// the cell prefabs it instantiates, and the player bar's OpenChecklist button.
using Dalvatro;
using FrameS.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Checklists
    {
        public static void Add(ProcedureManager manager)
        {
            var player = Ui.Add<ChecklistPlayer>("ChecklistPlayer", null);
            manager.checklistPlayer = player;
            var panel = Ui.Add<ChecklistPanel_Dalvatro>("ChecklistPanel", null, false);
            player.checklistPanel = panel;
            Transform p = panel.transform;
            Ui.Set(panel, "popupTitle", Ui.Text("ChecklistTitle", p));
            Ui.Set(panel, "stepTitle", Ui.Text("ChecklistStep", p));
            Ui.Set(panel, "previousButton", Button("PrevPage", p, panel.OnPrevious));
            Ui.Set(panel, "nextButton", Button("NextPage", p, panel.OnNext));
            ScrollRect scroll = Ui.Scroll("ChecklistScroll", p);
            Ui.Set(panel, "scrollRect", scroll);
            Ui.Set(panel, "scrollContent", scroll.content.transform);
            Ui.Set(panel, "errorText", Ui.Text("ChecklistError", p));
            Ui.Set(panel, "pageIndex", Ui.Text("PageIndex", p));
            Ui.Set(panel, "pageMax", Ui.Text("PageMax", p));
            Ui.Set(panel, "confirmButton", Button("Confirm", p, panel.OnConfirm));
            // The close button is kept nowhere; its click handler is its only tie to the panel.
            Ui.Button("CloseChecklist", p, panel.OnClose);

            // The prefabs: active themselves, under an inactive holder that keeps them out of the scene.
            Transform prefabs = Ui.Panel("CellPrefabs", p, false).transform;
            var table = Ui.Add<ChecklistPlayTable>("Table", prefabs);
            // The vertical layout group stacks the table's contents. The LayoutElement on the same
            // object is handed over as layoutElement.
            table.gameObject.AddComponent<VerticalLayoutGroup>();
            Ui.Set(table, "scrollRect", Ui.Scroll("TableScroll", table.transform));
            Ui.Set(table, "layoutElement", table.gameObject.AddComponent<LayoutElement>());
            Ui.Set(panel, "tablePrefab", table);
            Ui.Set(panel, "rowPrefab", Ui.Panel("Row", prefabs));
            Ui.Set(panel, "cellTitlePrefab", Text("TitleCell", prefabs));
            Ui.Set(panel, "cellLabelPrefab", Text("LabelCell", prefabs));
            var image = Ui.Add<ChecklistPlayCellImage>("ImageCell", prefabs);
            // The image cell is passed on with its child Image already in place.
            Ui.Set(panel, "cellImagePrefab", Ui.Set(image, "image", Ui.Add<Image>("Image", image.transform)));

            // Required adds a panel named Required under the cell and passes it as requiredIcon.
            // The title, label and image cells get none.
            var textBox = Required(Ui.Add<ChecklistPlayCellTextBox>("TextBoxCell", prefabs));
            Ui.Set(panel, "cellTextBoxPrefab", Ui.Set(textBox, "inputField", Field("TextBox", textBox.transform)));
            var input = Required(Ui.Add<ChecklistPlayCellInputField>("InputCell", prefabs));
            Ui.Set(input, "inputField", Field("Input", input.transform));
            // The background is an Image on the cell object itself, not on a child.
            Ui.Set(input, "background", input.gameObject.AddComponent<Image>());
            Ui.Set(input, "idleColor", Color.white);
            Ui.Set(input, "validColor", Color.green);
            Ui.Set(input, "invalidColor", Color.red);
            Ui.Set(panel, "cellInputFieldPrefab", input);
            var dropdown = Required(Ui.Add<ChecklistPlayCellDropdown>("DropdownCell", prefabs));
            var choice = Ui.Dropdown("Choice", dropdown.transform);
            // DorleniaDropdown sits on the same object as the TMP dropdown it is given, along with
            // that dropdown's caption text.
            var dorleniaDropdown = Ui.Set(choice.gameObject.AddComponent<DorleniaDropdown>(), "dropdown", choice);
            Ui.Set(dorleniaDropdown, "captionText", choice.captionText);
            Ui.Set(panel, "cellDropdownPrefab", Ui.Set(dropdown, "dropdown", dorleniaDropdown));

            var photo = Required(Ui.Add<ChecklistPlayCellInputPhoto>("PhotoCell", prefabs));
            // The photo manager lives on the cell object. Its four buttons, preview and photo
            // frame are children, while aspectRatioPanel is the cell's own fitter.
            var camera = photo.gameObject.AddComponent<InputPhotoManager>();
            Ui.Set(camera, "takePhotoButton", Button("TakePhoto", photo.transform));
            Ui.Set(camera, "capturePhotoButton", Button("CapturePhoto", photo.transform));
            Ui.Set(camera, "redoButton", Button("RedoPhoto", photo.transform));
            Ui.Set(camera, "confirmButton", Button("ConfirmPhoto", photo.transform));
            Ui.Set(camera, "photoPreview", Ui.Add<RawImage>("Preview", photo.transform));
            Ui.Set(camera, "aspectRatioPanel", photo.gameObject.AddComponent<AspectRatioFitter>());
            Ui.Set(camera, "aspectRatioPhoto", Ui.Add<AspectRatioFitter>("PhotoFrame", photo.transform));
            Ui.Set(panel, "cellInputPhotoPrefab", Ui.Set(photo, "photoManager", camera));
            var document = Required(Ui.Add<ChecklistPlayInputPDF>("DocumentCell", prefabs));
            Ui.Set(document, "addPDFButton", Button("AddDocument", document.transform));
            Ui.Set(document, "alreadyAddedPDFButton", Button("ChangeDocument", document.transform));
            // The explicit cast throws InvalidCastException if the text made is not a
            // TextMeshProUGUI.
            Ui.Set(document, "pdfFileName", (TextMeshProUGUI)Ui.Text("DocumentName", document.transform));
            Ui.Set(panel, "cellInputPDFPrefab", document);

            // Needs a first entry in procedureUIs that is a ProcedureUI. An empty list throws
            // here, and any other type fails the cast.
            var bar = (ProcedureUI)manager.procedureUIs[0];
            bar.openChecklistButton = Shared.CanvasButton("OpenChecklist", bar.transform, bar.OpenChecklist).gameObject;
        }

        static DorleniaButton Button(string name, Transform parent, UnityAction onClick = null)
        {
            Button button = Ui.Button(name, parent);
            var wrapper = Ui.Set(button.gameObject.AddComponent<DorleniaButton>(), "button", button);
            // A new UnityEvent replaces whatever OnClick held, so the listener below is its only
            // one. With no onClick it stays empty.
            wrapper.OnClick = new UnityEvent();
            if (onClick != null) wrapper.OnClick.AddListener(onClick);
            return wrapper;
        }

        static DorleniaInputField Field(string name, Transform parent)
        {
            TMP_InputField input = Ui.Input(name, parent);
            // The same DorleniaInputField gets both the TMP field and that field's text component.
            return Ui.Set(Ui.Set(input.gameObject.AddComponent<DorleniaInputField>(), "inputField", input), "text", input.textComponent);
        }

        static ChecklistPlayCellText Text(string name, Transform parent)
        {
            var cell = Ui.Add<ChecklistPlayCellText>(name, parent);
            return Ui.Set(cell, "textTMP", (TextMeshProUGUI)Ui.Text("Text", cell.transform));
        }

        /// <summary>
        /// Limited to ChecklistPlayCell types.
        /// </summary>
        static T Required<T>(T cell) where T : ChecklistPlayCell => Ui.Set(cell, "requiredIcon", Ui.Panel("Required", cell.transform));
    }
}
