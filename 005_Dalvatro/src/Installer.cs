/*
 * Checks the server for a newer app version and, if the user agrees, downloads and opens the
 * installer, then quits. GetOpenIfNeededCoroutine chains three steps: a version check, a delegate
 * that compares versions or simply closes the popup, and a wait step. The shared waitCoroutine
 * field holds that wait step until WaitDone releases it or StopWait stops it.
 */
using System;
using System.IO;
using FrameS;
using UnityEngine;
using Dorlenia;
using Dorlenia.AmazonS3;
using Dorlenia.HTTP;
using Dorlenia.UI;

public static class Installer {

	/// <summary>
	/// This runs when the app loads and resets the static state, so no wait step from an earlier
	/// run is left behind.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	static void EnsureInitialized() {
		if (availableVersionData == null)
		{
			availableVersionData = new AvailableVersionData();
		}
		waitCoroutine = null;
	}
	
	public class AvailableVersionData
	{
		public string API_version = "1.9.33";
		public string version = "";
		public string win_link = "";
		public string osx_link = "";
		public string mandatory = "";
		/// <summary>
		/// Only the exact string "y" makes an update mandatory.
		/// </summary>
		internal bool isMandatory { get { return mandatory == "y"; } }
		internal string downloadUrl
		{
			get
			{
				// Both the macOS player and the macOS editor use osx_link, and every other
				// platform uses win_link.
				return (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor) ? osx_link : win_link;
			}
		}
	}

    public static AvailableVersionData availableVersionData = new AvailableVersionData();
    static WaitForEventCoroutine waitCoroutine = null;

    /// <summary>
    /// The versions are compared by System.Version component by component. For example, an API of
    /// "1.9.33" against a request for "1.9.4" gives 33 &gt;= 4, so the result is true.
    /// </summary>
    public static bool IsAPIavailable(string requestedVersion) {
        Version apiVersion = new Version(availableVersionData.API_version);
        Version requestedApiVersion = new Version(requestedVersion);
        return apiVersion >= requestedApiVersion;
    }

    public static CoroutineInterface GetOpenIfNeededCoroutine(bool checkNewVersion)
	{
        // Any wait step from an earlier run is stopped before a new chain is built.
        StopWait();

        SerialCoroutine coroutine = new SerialCoroutine();
        coroutine.SetName("Installer");

        CoroutineInterface checkCoroutine = new CheckVersion();
        checkCoroutine.failureEvent += delegate (int errorCode, string errorMsg) {
            // An error code of -100 skips the warning, but the popup is still closed and the wait
            // is stopped.
            if (errorCode != -100)
            {
                Debug.LogWarning("SERVER_ERROR (" + errorCode + ") " + errorMsg);
            }
            PopupManager.mainPopup.Close(false);
            StopWait();
        };
        coroutine.AddChildCoroutine(checkCoroutine);
        if (checkNewVersion)
		{
            coroutine.AddChildCoroutine(
                new DelegateCoroutine(successfulRetrievedVersion, 0));
        }
        else
        {
            coroutine.AddChildCoroutine(
                new DelegateCoroutine(successfulRetrieved, 0));
        }
        // The wait step keeps the serial chain open until the version dialog is answered.
        waitCoroutine = new WaitForEventCoroutine();
        coroutine.AddChildCoroutine(waitCoroutine);

        coroutine.beginEvent += delegate {
            PopupManager.mainPopup.Open("CHECKING_VERSION", PopupManager.PopupType.progress);
            PopupManager.mainPopup.setPercentageProvider(checkCoroutine);
        };
        return coroutine;
	}

	private static void StopWait()
	{
        if (waitCoroutine != null)
        {
            waitCoroutine.Stop();
        }
        waitCoroutine = null;
    }

    private static void WaitDone()
	{
        if (waitCoroutine != null)
        {
            waitCoroutine.UnlockEvent();
        }
        waitCoroutine = null;
    }

    static void successfulRetrievedVersion()
	{
		Version availableVersion = new Version(availableVersionData.version);
        Version appVersion = new Version(VersionSettings.instance.appVersion);
        Debug.Log("App Version " + VersionSettings.instance.appVersion + ", Server last app version = " + availableVersionData.version + ", Server API version = " + availableVersionData.API_version);
        // For example, a server version of 2.1.0 against an app version of 2.0.5 is newer, so the
        // prompt opens. An equal or older server version just closes the popup.
        if (availableVersion > appVersion)
		{
			NewVersionAvailable();
		}
		else
		{
			PopupManager.mainPopup.Close(false);
            WaitDone();
        }
	}

    static void successfulRetrieved()
    {
        PopupManager.mainPopup.Close(false);
        WaitDone();
    }
    static void NewVersionAvailable()
	{
		PopupManager.mainPopup.Open("DOWNLOAD_NEW_VERSION_QUESTION", PopupManager.PopupType.choice).SetMessage("DOWNLOAD_NEW_VERSION_QUESTION", availableVersionData.version, VersionSettings.instance.appVersion);
        PopupManager.mainPopup.yesAction += DownloadNow;
        // Declining a mandatory update quits the app, while declining an optional one releases the
        // wait so the chain can finish.
        PopupManager.mainPopup.noAction += delegate
		{
			if (availableVersionData.isMandatory)
			{
				ApplicationExtension.QuitApp();
			}
			else
			{
                WaitDone();
            }
		};
	}

	public static void DownloadNow()
	{
		// The installer is saved in the temporary cache under the file name taken from the
		// download URL.
		string savePath = Path.Combine(Application.temporaryCachePath, Path.GetFileName(availableVersionData.downloadUrl));
		BaseCoroutine download = new S3BinaryDownloader(availableVersionData.downloadUrl, savePath, false);
		PopupManager.mainPopup.Open("DOWNLOADING_NEW_VERSION", PopupManager.PopupType.progress);
		PopupManager.mainPopup.setPercentageProvider(download);
		download.successEvent += delegate
		{
			PopupManager.mainPopup.Close(false);
			OpenFileWithDefaultExternalApp(savePath);
			ApplicationExtension.QuitApp();
		};
		// On failure the app quits once the user presses OK on the alert.
		download.failureEvent += delegate (int errorCode, string errorMsg) {
			PopupManager.mainPopup.Open("INSTALLER_DOWNLOAD_FAIL", PopupManager.PopupType.alert);
			PopupManager.mainPopup.okAction += Application.Quit;
			Debug.LogError(errorMsg);
		};
		download.Run(false);
		
	}

    public static void OpenFileWithDefaultExternalApp(string filePath)
    {
        Application.OpenURL("file://" + filePath);
    }
}
