/*
 * Home-menu entry for troubleshooting, with two paths chosen by whether the logged user's
 * customerName contains the configured substring. Matching users get a PDF file browser that opens
 * at the last picked file and hands the pick to pdfViewerSelectionPage. Other users go through
 * model selection, which loads the troubleshooting scene behind a progress popup. The button and
 * its message are enabled only for matching users.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Dorlenia;
using Dorlenia.Services;
using Dorlenia.UI;
using SimpleFileBrowser;

namespace Dalvatro
{
    public class TroubleShootingButton : AbstractMenuOptionButton
    {
        [SerializeField] private PdfViewerSelectionPage pdfViewerSelectionPage;

        [SerializeField, Scene] private string troubleShootingScene = default;
        private string userToApplyFix = "lanveto";
        private string[] fileFilters = new string[] { ".pdf" };
        string folderPath = string.Empty;
        string filePath = string.Empty;

        /// <summary>
        /// Matching users get an enabled button and the message; everyone else sees the contact
        /// button.
        /// </summary>
        public override void UpdateButtonStatus()
        {
            mainButton.SetInteractable(IsLanveto());
            if(message != null)
            {
                message.gameObject.SetActive(IsLanveto());
            }
            if (contactButton != null)
            {
                contactButton.SetActive(!IsLanveto());
            }
        }

        /// <summary>
        /// Only the first picked path is remembered. The folder is stored with a trailing separator
        /// and the file name separately; for example, "/docs/manuals/a.pdf" stores "/docs/manuals/"
        /// and "a.pdf".
        /// </summary>
        private void ShowPdfFile(string[] fPath)
        {
            string fullyQualifiedPathToFile = fPath[0];
            string folderName = "";
            string fileName = "";
            folderName = FileBrowserHelpers.GetDirectoryName(fullyQualifiedPathToFile);
            fileName = FileBrowserHelpers.GetFilename(fullyQualifiedPathToFile);
            folderName += Path.DirectorySeparatorChar;
            PlayerPrefs.SetString("PdfTroubleshootinghPathFolder", folderName);
            PlayerPrefs.SetString("PdfTroubleshootinghPathFile", fileName);
            pdfViewerSelectionPage.LoadFile(fPath);
        }

        /// <summary>
        /// Passed as the cancel callback; cancelling keeps the stored paths as they are.
        /// </summary>
        private void CancelLoad()
        {
            //do nothing
        }


        /// <summary>
        /// This is a plain substring test, so any customerName containing the configured text
        /// counts as a match.
        /// </summary>
        private bool IsLanveto()
        {
            return LazyCreateSingleton<FrameS.UserManager>.instance.loggedUser.customerName.Contains(userToApplyFix);
        }

        public override void OnClick()
        {
            LazyCreateSingleton<StatusHolder>.instance.menuMode = MenuMode.Troubleshooting;
            LazyCreateSingleton<StatusHolder>.instance.procedureStatusFilter = ProcedureStatusFilter.Procedure;
            if (IsLanveto())
            {
                // Does nothing while a browser is already open, so a repeated click doesn't open a
                // second dialog.
                if (!FileBrowser.IsOpen)
                {
                    // Restores the last location. Path.GetDirectoryName("/docs/manuals/") gives
                    // "/docs/manuals", which drops the stored trailing separator, and the file
                    // name is preselected.
                    if (PlayerPrefs.HasKey("PdfTroubleshootinghPathFile"))
                    {
                        filePath = Path.GetFileName(PlayerPrefs.GetString("PdfTroubleshootinghPathFile", ""));
                        folderPath = Path.GetDirectoryName(PlayerPrefs.GetString("PdfTroubleshootinghPathFolder", ""));
                    }
                    // Only .pdf files are listed in the dialog.
                    FileBrowser.SetFilters(false, new FileBrowser.Filter("pdf", fileFilters));
                    FileBrowser.ShowLoadDialog(ShowPdfFile, CancelLoad, FileBrowser.PickMode.Files, false, folderPath, filePath, "Load", "Select");
                }
            }
            else
            {

                // Non-matching users see 3D, AR and 2D procedures, and new-format procedures are
                // hidden in this mode.
                LazyCreateSingleton<StatusHolder>.instance.procedureTypeFilter = ProcedureType.PROC_3D | ProcedureType.PROC_AR | ProcedureType.PROC_2D;
                LazyCreateSingleton<StatusHolder>.instance.showNewFormatProcedures = false;
                ModelButtonScript.onModelSelected = OnModelSelected;

                SingleAccessPoint<SynchronizationManager>.instance.ResolveStatusHolder();
            }
        }

        /// <summary>
        /// Loads the troubleshooting scene while the popup reports the load coroutine's progress.
        /// </summary>
        private void OnModelSelected()
        {
            var coroutine = new LoadSceneCoroutine(troubleShootingScene);
            var popup = PopupManager.mainPopup.Open("LOADING", PopupManager.PopupType.progress, true);
            popup.setPercentageProvider(coroutine);
            coroutine.Run();
        }

    }
}
