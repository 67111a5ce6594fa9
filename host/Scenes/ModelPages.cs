// The home scene's model list (ModelSelection), which the synchronization manager opens after a menu button: the
// search field, the count, the header, the "none found" notice, the 2D/3D/AR filter, the editor's create button with
// its name popup and the scroller whose rows are copies of a model button (name, thumbnail, assistant, the editor's
// image and assistant buttons and their popups).
using System.Collections.Generic;
using Dalvatro;
using Dorlenia.UI;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static partial class HomeScene
    {
        static ModelSelectionPage ModelPage(Transform parent, AbstractDownloaderConfiguration downloads)
        {
            var page = Ui.Add<ModelSelectionPage>("ModelSelection", parent, false);
            Ui.Set(page, "modelFilterInputField", Ui.Input("ModelSearch", page.transform, page.OnModelSearch));
            Ui.Set(page, "modelsCounterText", Ui.Text("ModelsFound", page.transform));
            Ui.Set(page, "headerText", Ui.Text("Header", page.transform));
            Ui.Set(page, "noModelsFoundError", Ui.Panel("NoModelsFound", page.transform, false));
            Ui.Set(page, "typeFilters", TypeFilters(page.transform));
            var create = Shared.CanvasButton("CreateModel", page.transform);
            create.button.onClick.AddListener(create.gameObject.AddComponent<CreateModelButton>().OnClick);
            Ui.Set(page, "createModelButton", create.gameObject);
            var scroll = Ui.Scroll("Models", page.transform);
            Ui.Set(page, "enhancedScroller", scroll.gameObject.AddComponent<EnhancedScroller>());
            Ui.Set(page, "modelButtonPrefab", ModelRow(page.transform));

            var name = Shared.Popup<PopupInstanceTMPro>("ModelsInputFieldPopup");
            var assistant = name.gameObject.AddComponent<SecondInputFieldPopup>();
            assistant.secondInputField = Ui.Input("AssistantId", name.transform);
            ImageSetter(name.gameObject, downloads);
            ImageSetter(Ui.Panel("ImageSetter", Shared.Popup<PopupInstanceTMPro>("EditImagePopup").transform), downloads);
            Shared.Popup<PopupInstanceTMPro>("EditAIPopup");
            return page;
        }

        /// <summary>The all/3D/2D/AR options, in the order of the page's filter enum.</summary>
        static DorleniaToggleButtonGroup TypeFilters(Transform parent)
        {
            var group = Ui.Add<DorleniaToggleButtonGroup>("TypeFilters", parent);
            var options = new List<string> { "AllProducts", "Products3D", "Products2D", "ProductsAR" };
            Ui.Set(group, "filterOptions", options);
            foreach (string option in options)
            {
                UnityCanvasButton box = Shared.CanvasButton(option, group.transform);
                var checkbox = Ui.Set(box.gameObject.AddComponent<DorleniaCheckbox>(), "button", box);
                group.toggleButtons.Add(Ui.Set(Ui.Set(checkbox, "checkIcon", Ui.Add<Image>("Check", box.transform)), "textTMP", Ui.Text("Text", box.transform, option)));
            }
            return group;
        }

        /// <summary>A model row: its select button, name, placeholder and thumbnail, the "unavailable offline" notice,
        /// the assistant's icon and, in the editor, the buttons that open the thumbnail and assistant popups.</summary>
        static ModelButtonDesktop ModelRow(Transform parent)
        {
            var row = Ui.Add<ModelButtonDesktop>("ModelButton", parent, false);
            Ui.Set(row, "mainButton", Shared.RowButton("Select", row.transform, row.OnClick));
            Ui.Set(row, "label", Ui.Text("Name", row.transform));
            Ui.Set(row, "placeholderContainer", Ui.Panel("Placeholder", row.transform));
            GameObject thumbnail = Ui.Panel("Thumbnail", row.transform);
            Ui.Set(row, "modelImageContainer", thumbnail);
            Ui.Set(row, "modelImages", new List<Image> { thumbnail.AddComponent<Image>() });
            Ui.Set(row, "unavailableOfflineMessage", Ui.Panel("UnavailableOffline", row.transform));
            Ui.Set(row, "buttonModelGO", Shared.RowButton("EditImage", row.transform, row.OnClickEditImage).gameObject);
            Ui.Set(row, "imageAvailableAI", Ui.Add<Image>("AssistantIcon", row.transform));
            foreach (var (field, name) in new[] { ("buttonAddAI", "AddAssistant"), ("buttonEditAI", "EditAssistant"), ("buttonShowAI", "ShowAssistant") })
            {
                Ui.Set(row, field, Shared.RowButton(name, row.transform, name == "ShowAssistant" ? row.OnClickShowAI : row.OnClickButtonAI));
            }
            return row;
        }

        /// <summary>The thumbnail picker: the placeholder or the image, and its pick and delete buttons.</summary>
        static void ImageSetter(GameObject holder, AbstractDownloaderConfiguration downloads)
        {
            var setter = holder.AddComponent<ImageSetter>();
            Ui.Set(setter, "downloaderConfiguration", downloads);
            Ui.Set(setter, "imagePlaceholder", Ui.Panel("NoImage", holder.transform));
            GameObject area = Ui.Panel("Image", holder.transform);
            Ui.Set(setter, "imageModelArea", area);
            Ui.Set(setter, "imageModel", area.AddComponent<Image>());
            Ui.Set(setter, "addButton", Shared.CanvasButton("AddImage", holder.transform, setter.OnOpenFileBrowser).gameObject);
            Ui.Set(setter, "editButton", Shared.CanvasButton("ChangeImage", holder.transform, setter.OnOpenFileBrowser).gameObject);
            Ui.Set(setter, "deleteButton", Shared.CanvasButton("DeleteImage", holder.transform, setter.OnDeleteImage).gameObject);
        }
    }
}
