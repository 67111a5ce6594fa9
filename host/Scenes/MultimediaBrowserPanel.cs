// The media library of the 2D editor, which the step inspector opens: the browser with its list handler and its
// panel (logo, type filters, search, upload, close and the scroller whose rows are copies of a media row).
using Dalvatro;
using Dorlenia.UI;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class MultimediaBrowserPanel
    {
        /// <summary>The browser wakes once its panel and handler are set, so its Awake hooks the panel's list.</summary>
        public static MultimediaBrowser Build(Transform parent)
        {
            var browser = Ui.Add<MultimediaBrowser>("MultimediaBrowser", parent, false);
            Ui.Set(browser, "handler", browser.gameObject.AddComponent<MultimediaHandler>());
            var ui = Ui.Add<MultimediaBrowserUI>("MultimediaBrowserUI", browser.transform, false);
            Ui.Set(browser, "multimediaUI", ui);
            var logo = Ui.Add<Image>("Logo", ui.transform);
            Ui.Set(ui, "logoImage", logo);
            Ui.Set(ui, "logoLayoutElement", logo.gameObject.AddComponent<LayoutElement>());
            Ui.Set(ui, "filtersContent", Ui.Panel("Filters", ui.transform).transform);
            Transform prefabs = Ui.Panel("Prefabs", ui.transform, false).transform;
            Ui.Set(ui, "multimediaFilterPrefab", Filter(prefabs));
            Ui.Set(ui, "searchField", Ui.Input("MultimediaSearch", ui.transform, _ => ui.OnSearchInputChange()));
            Ui.Button("ClearSearch", ui.transform, ui.ClearInput);
            Ui.Button("UploadMedia", ui.transform, ui.OnUploadMedia);
            Ui.Button("CloseBrowser", ui.transform, ui.Close);

            // The list's data source wakes with the browser, so the panel may fill the list as soon as it opens.
            var scroller = Ui.Add<MultimediaScroller>("MultimediaScroller", browser.transform);
            scroller.browserUI = ui;
            scroller.enhancedScroller = Ui.Scroll("MultimediaList", ui.transform).gameObject.AddComponent<EnhancedScroller>();
            scroller.multimediaElemPrefab = Row(prefabs);
            Ui.Set(ui, "multimediaScroller", scroller);
            browser.gameObject.SetActive(true);
            return browser;
        }

        /// <summary>A type filter: a toggle whose click the filter turns back before the browser sets the filters.</summary>
        static MultimediaFilter Filter(Transform parent)
        {
            Toggle toggle = Ui.Toggle("Filter", parent);
            var filter = toggle.gameObject.AddComponent<MultimediaFilter>();
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(toggle.onValueChanged, filter.OnClick);
            Ui.Set(filter, "filterToggle", toggle);
            Ui.Set(filter, "filterText", Ui.Text("Label", toggle.transform));
            return filter;
        }

        /// <summary>A media row: its name and the download mark of a file not yet on this device; a click selects it.</summary>
        static MultimediaElem Row(Transform parent)
        {
            Button button = Ui.Button("MultimediaElem", parent);
            var row = button.gameObject.AddComponent<MultimediaElem>();
            UnityEditor.Events.UnityEventTools.AddPersistentListener(button.onClick, row.OnMultimediaSelect);
            Ui.Set(row, "multimediaText", Ui.Text("Name", row.transform));
            Ui.Set(row, "downloadImage", Ui.Panel("Download", row.transform));
            Ui.Set(row, "skinTag", row.gameObject.AddComponent<SkinTag>());
            Ui.Set(Ui.Set(row, "evenSkin", "Default"), "oddSkin", "Default");
            return row;
        }
    }
}
