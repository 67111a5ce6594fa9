// The home scene (Dalvatro_AppSettings' home scene): the page manager with the home page, which the
// synchronization manager opens, the model, procedure, datasheet and PDF viewer pages; the menu buttons (Training,
// Maintenance, Editor2D, remote assistance, troubleshooting), the logout, the top bar with the catalogue's sync button
// and the popups the code opens by name.
using System.Collections.Generic;
using Dalvatro;
using Dorlenia.UI;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host.Scenes
{
    public static partial class HomeScene
    {
        public const string Name = "Home";

        public static void Build(Scene scene)
        {
            Shared.EventSystem();
            AiManager2D assistant = Assistants.Build2D();
            UnityCanvasButton syncButton = Shared.CanvasButton("Sync", Shared.Topbar(assistant).transform);
            var syncer = syncButton.gameObject.AddComponent<SyncButton>();
            syncer.contentSynchroniseButton = syncButton;
            syncButton.button.onClick.AddListener(syncer.ProceduresContentSynchronise);
            var pages = Ui.Add<PageManager>("PageManager", null);
            var home = Ui.Add<HomePage>("Home", pages.transform);
            var sync = Ui.Add<SynchronizationManager>("SynchronizationManager", null);
            sync.downloaderConfiguration = sync.gameObject.AddComponent<DefaultDownloaderConfiguration>();
            var pdf = Ui.Add<PdfViewerSelectionPage>("PdfViewerSelection", pages.transform, false);
            pdf.pdfViewer = Ui.Add<Paroxe.PdfRenderer.PDFViewer>("PdfViewer", pdf.transform);
            Shared.CanvasButton("ClosePdf", pdf.transform, () => pages.SetPageByName(home.name));
            // The other pages are built by the other files of this partial class.
            Ui.Set(pages, "pages", new List<Page> { home, Ui.Set(ProcedurePage(pages.transform), "aiManager", assistant),
                Ui.Set(DatasheetPage(pages.transform), "aiManager", assistant), ModelPage(pages.transform, sync.downloaderConfiguration), pdf });
            var training = Shared.CanvasButton("Training", home.transform).gameObject.AddComponent<TrainingButton>();
            training.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(training.OnClick);
            var logout = Shared.CanvasButton("Logout", home.transform).gameObject.AddComponent<LogoutButtonDalvatro>();
            logout.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(logout.Logout);
            MenuButton<MaintenanceButton>("Maintenance", home.transform);
            MenuButton<RemoteAssistanceButton>("RemoteAssistance", home.transform);
            MenuButton<Editor2DButton>("Editor2D", home.transform);
            Ui.Set(Ui.Set(MenuButton<TroubleShootingButton>("Troubleshooting", home.transform), "troubleShootingScene", TroubleshootingScene.Name), "pdfViewerSelectionPage", pdf);
            Shared.Popup<PopupInstanceTMPro>("MainPopup");
            Shared.Popup<PopupInstanceTMPro>("ErrorPopup");
            LanguageChoice("ProcedureLanguage", Shared.Popup<PopupInstanceTMPro>(ProcedureButton.LANGUAGES_POPUP).transform);
            Shared.Popup<PopupInstanceTMPro>("EnableChecklist");
            Shared.Popup<PopupInstanceTMPro>("SendOfflineDataPopup");
        }

        /// <summary>A menu option on its button, which the option enables and whose click it takes.</summary>
        static T MenuButton<T>(string name, UnityEngine.Transform parent) where T : AbstractMenuOptionButton
        {
            UnityCanvasButton button = Shared.CanvasButton(name, parent);
            var option = Ui.Set(button.gameObject.AddComponent<T>(), "mainButton", button);
            button.button.onClick.AddListener(option.OnClick);
            return option;
        }

        /// <summary>The procedure list: the search field, the count, the "none found" notice, the model's name and the
        /// scroller whose rows are copies of a procedure button (title, description, draft chip, progress).</summary>
        static ProcedureSelectionPage ProcedurePage(Transform parent)
        {
            var page = Ui.Add<ProcedureSelectionPage>("ProcedureSelection", parent, false);
            page.proceduresFilterInputText = Ui.Input("ProcedureSearch", page.transform, page.OnProcedureSearch);
            Ui.Set(page, "proceduresCounterText", Ui.Text("ProceduresFound", page.transform));
            page.noProceduresFoundError = Ui.Panel("NoProceduresFound", page.transform, false);
            Ui.Set(page, "productText", Ui.Text("Product", page.transform));
            var scroll = Ui.Scroll("Procedures", page.transform);
            Ui.Set(page, "enhancedScroller", scroll.gameObject.AddComponent<EnhancedScroller>());
            Ui.Set(page, "procedureButtonPrefab", ProcedureRow(page.transform));
            Ui.Set(page, "sizeCalculationCell", ProcedureRow(page.transform));
            Ui.Set(page, "createProcedureButton", NewProcedureButton(page.transform));
            return page;
        }

        static ProcedureButton ProcedureRow(Transform parent)
        {
            var row = Ui.Add<ProcedureButton>("ProcedureButton", parent, false);
            Ui.Set(row, "mainButton", Shared.RowButton("Open", row.transform, row.OnClickProcedureButton));
            Ui.Set(row, "titleText", Ui.Text("Title", row.transform));
            Ui.Set(row, "descriptionText", Ui.Text("Description", row.transform));
            Ui.Set(row, "chipDraft", Ui.Panel("Draft", row.transform));
            Ui.Set(row, "progressArea", Ui.Panel("Progress", row.transform));
            Ui.Set(row, "deleteButton", DeleteProcedureButton(row));
            Ui.Set(row, "downloadButton", Shared.RowButton("Download", row.transform, row.OnClickDownloadButton));
            return row;
        }
    }
}
