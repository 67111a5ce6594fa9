/*
 * One row in the log list, showing a file's description and a crash icon, and holding the file
 * path so the row can ask its panel to send that log.
 */
using TMPro;
using UnityEngine;

public class LogListElement : MonoBehaviour
{
    [SerializeField]
    private GameObject iconCrashLog;
    [SerializeField]
    private TMP_Text logDescription;

    private LogListPanel logPanel;
    private string fullPath;

    public void Inizialize(LogListPanel logPanel, bool isCrashLog, string description, string fullPath)
    {
        this.logPanel = logPanel;
        this.fullPath = fullPath;
        iconCrashLog.SetActive(isCrashLog);
        logDescription.text = description;
    }

    /// <summary>
    /// Needs Inizialize to have run first, since logPanel is only set there.
    /// </summary>
    public void SendLog()
    {
        logPanel.OpenPopupAskingClientNameAndSendLog(fullPath);
    }
}
