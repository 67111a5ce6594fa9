using System;
using UnityEngine.SceneManagement;
using UnityEngine;
using Dalvatro;
using Dorlenia;
using Dorlenia.UI;


/// <summary>
/// Scene names and scene-switching entry points, reached through the GenericSettings singleton.
/// </summary>
public class Dalvatro_AppSettings : GenericSettings<Dalvatro_AppSettings>
{
    [Header("FLAGS")]
    [Tooltip("NOTE: disable ONLY for custom projects, should be always active for the product")]
    public bool checkNewVersion = true;
    public bool sendCrashLogAutomatically;

    [Header("SCENES")]
    [Scene][SerializeField] string loginScene;
    [Scene][SerializeField] string homeScene;
    [Scene][SerializeField] string procedurePlayer3DScene;
    [Scene][SerializeField] string procedurePlayer2DScene;
    [Scene][SerializeField] string editor2dScene;
    [Scene][SerializeField] string selectAssistantScene;
    [Scene][SerializeField] string callScene;
    [Scene][SerializeField] string assistantWaitingScene;
    [Scene][SerializeField] string assistantCallScene;

    public bool IsLoginScene()
    {
        return SceneManager.GetActiveScene().name == loginScene;
    }
    public bool IsHomeScene()
    {
        return SceneManager.GetActiveScene().name == homeScene;
    }
    public bool IsEditorScene()
    {
        return SceneManager.GetActiveScene().name == editor2dScene;
    }

    public const int menuPosition = 2;

    public void GotoLogin()
    {
        // Resets the held status before leaving, but must not flip the logged state itself; the
        // logout request below handles that.
        LazyCreateSingleton<StatusHolder>.instance.ResetAll(); // do not change status from logged to logout !!

        //check session logout
        if (LazyCreateSingleton<FrameS.UserManager>.instance.loggedUser.IsLogged())
        {
            Debug.Log("logout from GotoLogin");
            // When a user is logged in, the scene changes only after the logout request ends, so
            // the session is closed first.
            FrameS.LogoutRequest logout = new FrameS.LogoutRequest();
            ((CoroutineInterface)logout).endEvent += delegate () { ChangeSceneAsync(loginScene); };
            ((CoroutineInterface)logout).Run(false);
        }
        else
        {
            ChangeSceneAsync(loginScene);
        }
    }

    public void ReloadCurrentScene()
    {
        // Passing false for skipIfSame forces a reload even though the target is the active scene.
        ChangeSceneAsync(SceneManager.GetActiveScene().name, false);
    }

    public void UnloadSceneRa()
    {
        // If a persistent object exists, only that object is destroyed and no scene change
        // happens; otherwise this falls back to home.
        if (PersistentObject.Instance)
        {

            Destroy(PersistentObject.Instance.gameObject);
        }
        else
            GotoHome();


    }

    public void GotoHome()
    {
        Internal_GotoHome(false);
    }

    public void GotoHomeKeepingSelection()
    {
        Internal_GotoHome(true);
    }

    void Internal_GotoHome(bool keepSelection)
    {
        BaseCoroutine freeProc = null;
        // Cleared before freeing, so nothing afterwards treats the procedure as still holding
        // unsaved changes.
        LazyCreateSingleton<StatusHolder>.instance.procedureDirty = false;
        if (SingleAccessPoint<ProcedureManager>.instanceIsValid && SingleAccessPoint<ProcedureManager>.instance.engine != null)
        {
            freeProc = SingleAccessPoint<ProcedureManager>.instance.FreeProcedure();
        }

        if (freeProc != null)
        {
            // Home is reached only on success; on failure the error popup stays up and the scene
            // does not change.
            freeProc.successEvent += () => { PopupManager.mainPopup.Close(); FinishGotoHome(keepSelection); };
            freeProc.failureEvent += (errorCode, errorMsg) => { Debug.LogError(errorMsg); PopupManager.mainPopup.Open("ERROR_SAVING_PROGRESS"); };
            // The wait popup takes its progress from the free coroutine, so it must be opened
            // before Run.
            PopupManager.mainPopup.Open("GENERIC_WAIT", PopupManager.PopupType.progress).setPercentageProvider(freeProc);
            freeProc.Run();
        }
        else
        {
            FinishGotoHome(keepSelection);
        }
    }


    void FinishGotoHome(bool keepSelection)
    {
        if (!keepSelection)
        {
            // Without keepSelection the selection is cleared, and if home is already active only
            // the page is reset, with no scene load.
            LazyCreateSingleton<StatusHolder>.instance.ResetSelection();
            if (SceneManager.GetActiveScene().name == homeScene)
            {
                SingleAccessPoint<PageManager>.instance.SetPageByName("Home");
                return;
            }
        }
        // waitAnalytics is true here, so leaving for home waits for any pending analytics send.
        ChangeSceneAsync(homeScene, true, true);
    }

    public void GoToPlayer()
    {
        string procScene = null;

        switch (LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.procedureType)
        {
            case ProcedureType.PROC_3D:
                procScene = procedurePlayer3DScene;
                break;
            case ProcedureType.PROC_2D:
                procScene = procedurePlayer2DScene;
                break;
            default:
                // Unknown procedure types show an error and stay in the current scene.
                PopupManager.mainPopup.Open("UNSUPPORTED_PROC_TYPE".Translate(LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.procedureType));
                return;
        }

        ChangeSceneAsync(procScene);
    }

    public void GotoEditor()
    {
        ChangeSceneAsync(editor2dScene);
    }

    public void GoToSelectAssistant(bool isAdditive)
    {
        // Every assistant and call route destroys the persistent object before loading, so it does
        // not carry into the new scene.
        if (PersistentObject.Instance)
        {
            Destroy(PersistentObject.Instance.gameObject);
        }
        if (isAdditive)
        {
            // Additive loading skips the loading popup and the same-scene check used by
            // ChangeSceneAsync.
            SceneManager.LoadSceneAsync(selectAssistantScene, LoadSceneMode.Additive);
        }
        else
        {
            ChangeSceneAsync(selectAssistantScene);
        }
    }


    public void GoToCall(bool isAdditive)
    {
        if (PersistentObject.Instance)
        {
            Destroy(PersistentObject.Instance.gameObject);
        }
        if (isAdditive)
        {
            SceneManager.LoadSceneAsync(callScene, LoadSceneMode.Additive);
        }
        else
        {
            ChangeSceneAsync(callScene);
        }
    }


    public void GoToAssistantWaiting()
    {

        if (PersistentObject.Instance)
        {
            Destroy(PersistentObject.Instance.gameObject);
        }
        ChangeSceneAsync(assistantWaitingScene);

    }

    public void GoToAssistantCall()
    {

        if (PersistentObject.Instance)
        {
            Destroy(PersistentObject.Instance.gameObject);
        }

        ChangeSceneAsync(assistantCallScene);

    }

    /// <summary>
    /// When skipIfSame is true and the target is already the active scene, nothing happens.
    /// </summary>
    void ChangeSceneAsync(string newScene, bool skipIfSame = true, bool waitAnalytics = false) //skipIfSame will bypass the scene change if new scene is the same as the current one
    {
        if (skipIfSame)
        {
            if (SceneManager.GetActiveScene().name == newScene)
            {
                return;
            }
        }

        if (waitAnalytics && LazyCreateSingleton<FrameS.Analytics.AnalyticsManager>.instance.IsSending())
        {
            PopupManager.mainPopup.Open("GENERIC_WAIT", PopupManager.PopupType.waiting);
            FrameS.Analytics.AnalyticsManager.WaitForAnalyticSend wait = new FrameS.Analytics.AnalyticsManager.WaitForAnalyticSend();
            // The retry passes no waitAnalytics, so it falls to the load branch instead of waiting
            // again.
            wait.endEvent += delegate () { PopupManager.mainPopup.Close(); ChangeSceneAsync(newScene, skipIfSame); };
            wait.Run();
        }
        else
        {
            BaseCoroutine loadScene = new LoadSceneCoroutine(newScene);
            // The loading popup follows the load coroutine's progress; a failed load shows a
            // generic error and changes nothing else.
            PopupManager.mainPopup.Open("LOADING", PopupManager.PopupType.progress, true).setPercentageProvider(loadScene);
            loadScene.failureEvent += (int errorCode, String errorMsg) =>
            {
                PopupManager.mainPopup.Open("UNEXPECTED_ERROR_FEATURE_NOT_AVAILABLE");
            };
            loadScene.Run();
        }
    }
}
