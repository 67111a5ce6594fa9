/*
 * Lists the .log files in the app's log folder as rows and lets the user upload one. Open turns
 * the panel on and builds one LogListElement per file, and Close destroys them. Close must run
 * before the next Open, or the rows pile up. A row's SendLog calls back into
 * OpenPopupAskingClientNameAndSendLog. That method checks for offline mode, login state and API
 * availability before SendLogToDeveloper starts a LogFileUploader, whose success and failure
 * events open result popups.
 */
using System.Collections.Generic;
using System.IO;
using FrameS;
using System.Linq;
using TMPro;
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

public class LogListPanel : AbstractPanel
{
    [SerializeField]
    private LogListElement prefabLogElement;
    private string logsPath;
    [SerializeField]
    private GameObject listLogsElementsContainer;
    [SerializeField]
    private TMP_Text listTitle;
    [SerializeField]
    private TMP_Text listDescription;

    List<LogListElement> logsList = new List<LogListElement>();

    void Inizialize()
    {
        listTitle.text = TextManager.Translate("LIST_LOG_TITLE");
        listDescription.text = TextManager.Translate("LIST_LOG_DESCRIPTION");

        logsPath = Path.Combine(Application.persistentDataPath, GenericSettings<LogSettings>.instance.LogFolder);
        // With no log folder the list stays empty and no rows are created.
        if (!Directory.Exists(logsPath))
        {
            return;
        }

        string [] files = Directory.GetFiles(logsPath, "*.log", SearchOption.TopDirectoryOnly)
            .OrderByDescending(x => x.Replace("CrashLog_", "")).ToArray();

        for(int i=0; i < files.Length; i++)
        {
            LogListElement logElement = Instantiate(prefabLogElement, listLogsElementsContainer.transform);
            string filename = Path.GetFileName(files[i]);
            string prettyFormatFilename = LoggerTool.PrettyFormatFilename(filename);
            // Any file name containing "Crash" gets the crash icon, not only ones with the
            // "CrashLog_" prefix.
            logElement.Inizialize(this, filename.Contains("Crash"), prettyFormatFilename,files[i]);
            logsList.Add(logElement);
        }
    }

    void CleanList()
    {
        foreach (LogListElement logElement in logsList)
        {
            Destroy(logElement.gameObject);
        }
        logsList.Clear();
    }

    public void OpenPopupAskingClientNameAndSendLog(string pathLogFile)
    {
        User user = LazyCreateSingleton<UserManager>.instance.loggedUser;
        if(LazyCreateSingleton<UserManager>.instance.offlineMode)
        {
            FailedSendingLog(-1, "ERROR_SEND_LOG_OFFLINE");
            return;
        }
        // A user who is not logged in is asked for a client name, which is passed to the upload
        // when the popup's OK is pressed; that path skips the API availability check.
        if (!user.IsLogged())
        {
            PopupManager.GetPopup("LoginPopup").inputFieldCanBeEmpty = false;
            PopupManager.GetPopup("LoginPopup").okAction += () => { SendLogToDeveloper(pathLogFile, PopupManager.GetPopup("LoginPopup").getInputFieldValue()); };
            PopupManager.GetPopup("LoginPopup").Open("INSERT_CLIENT_NAME_LOG", PopupManager.PopupType.input, false, true);
        }
        else
        {
            if (LogFileUploader.IsAPIavailable())
                SendLogToDeveloper(pathLogFile);
            else
                FailedSendingLog(0, "ERROR_API_VERSION");

        }

    }

    void SendLogToDeveloper(string pathLogFile, string client = "")
    {
        LogFileUploader sender = new LogFileUploader(pathLogFile, client);
        sender.successEvent += SuccessSendingLog;
        sender.failureEvent += FailedSendingLog;
        PopupManager.mainPopup.Open("SENDING_LOG_TO_SERVER", PopupManager.PopupType.progress, false);
        // The progress popup reads its percentage from the uploader, so the provider is set before
        // Run starts.
        PopupManager.mainPopup.setPercentageProvider(sender);
        sender.Run();

    }

    void SuccessSendingLog()
    {
        PopupManager.mainPopup.Open("LOG_SENDED_TO_SERVER");

    }

    /// <summary>
    /// An errorCode of -1 shows errorMsg unchanged; any other code prefixes the translated
    /// ERROR_SENDING_LOG text and translates errorMsg.
    /// </summary>
    void FailedSendingLog(int errorCode, string errorMsg)
    {
        string final_err;
        if (errorCode != -1)
            final_err = TextManager.Translate("ERROR_SENDING_LOG") + TextManager.Translate(errorMsg);
        else
            final_err = errorMsg;
        PopupManager.mainPopup.Open(final_err);
    }

    public override bool IsOpen()
    {
        return gameObject.activeInHierarchy;
    }

    public override void Open()
    {
        gameObject.SetActive(true);
        Inizialize();
    }

    public override void Close()
    {
        CleanList();
        gameObject.SetActive(false);
    }
}
