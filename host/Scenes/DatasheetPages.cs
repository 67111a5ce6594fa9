// The home scene's datasheet page (Maintenance): the selected procedure's datasheets in a scroller of datasheet rows,
// the search field, the refresh button and, for supervisors, the button that opens the new-datasheet form popup.
using Dalvatro;
using EnhancedUI.EnhancedScroller;
using FrameS;
using FrameS.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static partial class HomeScene
    {
        static DatasheetSelectionPage DatasheetPage(Transform parent)
        {
            var page = Ui.Add<DatasheetSelectionPage>("DatasheetSelection", parent, false);
            page.datasheetsFilterInputText = Ui.Input("DatasheetSearch", page.transform, page.OnDatasheetSearch);
            Shared.CanvasButton("RefreshDatasheets", page.transform, page.OnDatasheetRefresh);
            var create = Shared.CanvasButton("CreateDatasheet", page.transform);
            // DatasheetFormButton sits on the create button's own object and is reached only
            // through this click listener.
            create.button.onClick.AddListener(create.gameObject.AddComponent<DatasheetFormButton>().OnOpenDatasheetForm);
            Ui.Set(page, "createDatasheetButton", create);
            Ui.Set(page, "datasheetsCounterText", Ui.Text("DatasheetsFound", page.transform));
            page.noDatasheetFoundMessage = Ui.Panel("NoDatasheetsFound", page.transform, false);
            Ui.Set(page, "productText", Ui.Text("Product", page.transform));
            Ui.Set(page, "procedureText", Ui.Text("Procedure", page.transform));
            var scroll = Ui.Scroll("Datasheets", page.transform);
            Ui.Set(page, "enhancedScroller", scroll.gameObject.AddComponent<EnhancedScroller>());
            // The prefab and the size-calculation cell come from the same builder, so they share
            // one layout while being separate objects.
            Ui.Set(page, "datasheetButtonPrefab", DatasheetRow(page.transform));
            Ui.Set(page, "sizeCalculationCell", DatasheetRow(page.transform));
            // The form popup is built along with the page; its return value is not kept here.
            DatasheetForm();
            return page;
        }

        static DatasheetButton DatasheetRow(Transform parent)
        {
            var row = Ui.Add<DatasheetButton>("DatasheetButton", parent, false);
            Ui.Set(row, "mainButton", Shared.RowButton("Open", row.transform, row.OnClickPlayButton));
            Ui.Set(row, "titleText", Ui.Text("Title", row.transform));
            Ui.Set(row, "dateText", Ui.Text("Date", row.transform));
            var language = Ui.Add<LanguageFlagLabel>("Language", row.transform);
            // The flag image and the language name are both children of the language label.
            Ui.Set(Ui.Set(language, "flagImage", Ui.Add<Image>("Flag", language.transform)), "languageText", Ui.Text("LanguageName", language.transform));
            Ui.Set(row, "languageLabel", language);
            var chip = Ui.Panel("Chip", row.transform);
            Ui.Set(row, "chipGO", chip);
            Ui.Set(row, "chipText", Ui.Text("ChipText", chip.transform));
            Ui.Set(row, "progressArea", Ui.Panel("Progress", row.transform));
            return row;
        }

        /// <summary>The form popup: one labelled field per entry of the procedure's form (copies of an item kept aside),
        /// the datasheet's language and the Confirm button that the popup enables once every field is filled.</summary>
        static DatasheetFormPopup DatasheetForm()
        {
            var popup = Ui.Set(Ui.Add<DatasheetFormPopup>("DatasheetFormPopup", null), "GUID", "DatasheetFormPopup");
            Ui.Set(popup, "itemsContent", Ui.Panel("Items", popup.transform).transform);
            var item = Ui.Add<DatasheetFormItem>("DatasheetFormItem", Ui.Panel("Templates", popup.transform, false).transform);
            Ui.Set(item, "label", Ui.Text("Label", item.transform));
            item.inputField = Ui.Input("Value", item.transform);
            Ui.Set(popup, "datasheetFormItemPrefab", item);
            Ui.Set(popup, "languageDropdown", LanguageChoice("DatasheetLanguage", popup.transform));
            // One button serves twice: its GameObject as buttonOk, and the button itself as
            // confirmButton.
            var confirm = Shared.CanvasButton("Confirm", popup.transform, popup.Ok);
            popup.buttonOk = confirm.gameObject;
            Ui.Set(popup, "confirmButton", confirm);
            Shared.CanvasButton("Cancel", popup.transform, () => popup.Close());
            return popup;
        }

        /// <summary>A dropdown of the languages given to its initializer (a procedure's, a datasheet's).</summary>
        static InitializerDropdownAllLanguages LanguageChoice(string name, Transform parent)
        {
            // TMPro is written out because this file has no using for it.
            TMPro.TMP_Dropdown languages = Ui.Dropdown(name, parent);
            var dropdown = Ui.Set(languages.gameObject.AddComponent<DorleniaDropdown>(), "dropdown", languages);
            // Both components sit on the dropdown's object; the language initializer is what
            // callers get back.
            return Ui.Set(languages.gameObject.AddComponent<InitializerDropdownAllLanguages>(), "languageDropdown", dropdown);
        }
    }
}
