/*
 * Document attachment cell. Either of its buttons opens a file browser limited to .pdf, .doc and
 * .docx files. The chosen file is copied into the save folder, its validated name is stored as the
 * checklist result, and OnDataChange fires. SetPDF shows a previously saved document without
 * copying or recording anything. The cell is always valid and counts as filled once it knows a
 * document name. A separate coroutine checks the native file picker's storage permission and asks
 * for it when needed.
 */
using System.Collections;
using System.IO;
using Dalvatro;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using static Dalvatro.ProcedureChecklistResult;

public class ChecklistPlayInputPDF : ChecklistPlayCell
{
    [SerializeField] AbstractDorleniaButton addPDFButton;
    [SerializeField] AbstractDorleniaButton alreadyAddedPDFButton;
    [SerializeField] TextMeshProUGUI pdfFileName;
    [SerializeField] GameObject requiredIcon;

    string[] validFileExtensions = new[] { ".pdf", ".doc", ".docx" };
    ChecklistPlayer checklistPlayer;
    string savePath;
    string pdfName;

    public bool isRequired = false;

    public void Init(string id, string savePath, bool active, ChecklistPlayer checklistPlayer)
    {
        this.checklistPlayer = checklistPlayer;

        Init(id);

        this.savePath = savePath;
        // Each listener is removed before it is added, so a repeated Init leaves a single
        // OpenFileExplorer call per button.
        addPDFButton.OnClick.RemoveListener(OpenFileExplorer);
        addPDFButton.OnClick.AddListener(OpenFileExplorer);
        alreadyAddedPDFButton.OnClick.RemoveListener(OpenFileExplorer);
        alreadyAddedPDFButton.OnClick.AddListener(OpenFileExplorer);

        // A fresh cell shows only the add button; the already-added button appears once a document
        // is chosen or set.
        addPDFButton.gameObject.SetActive(true);
        alreadyAddedPDFButton.gameObject.SetActive(false);

        // active only decides whether the add button can be focused; SetPDF controls whether the
        // already-added button can be focused.
        addPDFButton.SetFocusable(active);
    }

    /// <summary>
    /// Checks the picker permission and, if it is not granted, requests it and waits until the
    /// status reads Granted or Denied, then logs the outcome. Denial ends the coroutine early.
    /// </summary>
    IEnumerator CheckAndRequestStoragePermission()
    {
        NativeFilePicker.Permission permissionStatus = NativeFilePicker.CheckPermission();

        if (permissionStatus != NativeFilePicker.Permission.Granted)
        {
            Debug.Log("Requesting storage permission...");

            // Request permission
            permissionStatus = NativeFilePicker.RequestPermission();

            // Wait until the user responds
            yield return new WaitUntil(() => permissionStatus == NativeFilePicker.Permission.Granted ||
                                             permissionStatus == NativeFilePicker.Permission.Denied);

            if (permissionStatus == NativeFilePicker.Permission.Granted)
            {
                Debug.Log("Storage permission granted.");
            }
            else
            {
                Debug.LogWarning("Storage permission NOT granted.");
                yield break;
            }
        }
        else
        {
            Debug.Log("Storage permission already granted.");
        }
    }

    private void OpenFileExplorer()
    {
        // The false argument hides the all-files filter, so only the three listed extensions are
        // offered.
        FileBrowser.SetFilters(false, new FileBrowser.Filter("Select a Document", validFileExtensions));

        // No cancel callback is given, so cancelling leaves the cell unchanged. Single-file pick
        // mode means the success callback receives a single path in fPath[0].
        FileBrowser.ShowLoadDialog(
            OnPDFSelected,
            null,
            FileBrowser.PickMode.Files,
            false,
            string.Empty,
            null,
            "Load",
            "Select"
        );
    }

    private void OnPDFSelected(string[] fPath)
    {
        // An empty first path returns before any UI or file change.
        if (string.IsNullOrEmpty(fPath[0])) return;

        string selectedPath = fPath[0];
        // pdfName keeps whatever ValidateFileName returns for the full path; only its file-name
        // part is shown and used for the copy, while the whole value is recorded as the result.
        pdfName = Dorlenia.IOUtility.ValidateFileName(selectedPath);

        addPDFButton.gameObject.SetActive(false);
        alreadyAddedPDFButton.gameObject.SetActive(true);
        pdfFileName.text = Path.GetFileName(pdfName);

        if (!Directory.Exists(savePath))
        {
            Directory.CreateDirectory(savePath);
        }

        // The copy keeps only the file name, and any existing file with that name is replaced,
        // unless it is the chosen file itself.
        string finalPath = Path.Combine(savePath, Path.GetFileName(pdfName));
        // Full paths are compared because picking the copy that already sits in the save folder
        // would otherwise delete the source before copying it. Example: if savePath is /data/x,
        // the chosen file is /data/x/report.pdf, and the validated name still ends in report.pdf,
        // then both paths match and nothing is deleted or copied.
        bool sameFile = Path.GetFullPath(selectedPath) == Path.GetFullPath(finalPath);
        if (!sameFile && File.Exists(finalPath))
        {
            File.Delete(finalPath);
        }

        if (!sameFile) File.Copy(selectedPath, finalPath);

        // The result value is pdfName, not the path of the copy in the save folder.
        checklistPlayer.AddToChecklistResults(new()
        {
            key = id,
            value = pdfName
        });

        OnDataChange?.Invoke();
    }

    /// <summary>
    /// Restores a saved document's name so IsFilled passes; canReloadPDF decides whether the
    /// already-added button can be focused to pick a new file.
    /// </summary>
    public void SetPDF(string fileName, bool canReloadPDF)
    {
        pdfFileName.text = fileName;
        pdfName = fileName;

        addPDFButton.gameObject.SetActive(false);
        alreadyAddedPDFButton.gameObject.SetActive(true);
        alreadyAddedPDFButton.SetFocusable(canReloadPDF);
    }

    public void SetConstraints(bool required)
    {
        isRequired = required;
        requiredIcon.SetActive(isRequired);
    }

    public override bool IsValid()
    {
        return true;
    }

    public override bool IsFilled()
    {
        // pdfName is set either by a selection or by SetPDF, so both count toward filling a
        // required cell.
        return !isRequired || !string.IsNullOrEmpty(pdfName);
    }
}
