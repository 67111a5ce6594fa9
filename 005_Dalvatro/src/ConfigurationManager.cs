/*
 * Builds and runs a chain of coroutines that logs in, gets the current scene's files (from the
 * server, or from the persistent scene path in offline mode), turns them into an
 * AssetsConfiguration, and then fetches supervisors, media, checklist templates, languages and
 * materials for the selected procedure. Start runs the first load unless disableAutoLoad is set.
 * Later loads run when a scene loads, but only after RequestReloadOnNewScene. When the chain
 * succeeds, ConfigLoaded marks the manager ready and fires configLoadedEvent once. When it fails,
 * the subscribers are dropped and a scene error is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Dorlenia;

using FrameS;

using UnityEngine;
using UnityEngine.SceneManagement;
using Dalvatro;

public class ConfigurationManager : LazyCreateSingleton<ConfigurationManager>
{
	private AssetsConfiguration _configuration;
	/// <summary>
	/// The nested CheckFullStatusCoroutine sets this during loading, and ResetConfiguration
	/// replaces it with an empty one; ConfigLoaded reads it, so it must be set before ConfigLoaded
	/// runs.
	/// </summary>
	public AssetsConfiguration configuration {get{return _configuration;} protected set{_configuration=value;}}

	public delegate void VoidFunc();
	/// <summary>
	/// Subscribers are called at most once, after the next successful load, and are then removed; a
	/// failed load removes them without calling them, so callers must subscribe again before each
	/// load.
	/// </summary>
	public event VoidFunc configLoadedEvent;

	private bool _ready = false;
	public bool ready {	get{ return _ready;	} }


	public static bool disableAutoLoad = false;
	/// <summary>
	/// Static so a request made before a scene change survives until OnSceneLoaded; LoadAll clears
	/// it, so one request causes one reload.
	/// </summary>
	private static bool wantReload = false;
	/// <summary>
	/// Collects a message for each media file whose decryption failed; nothing here ever empties
	/// it.
	/// </summary>
	public List<string> ignoredErrorsList = new List<string>();

	public static bool useEncryption
	{
		// Encryption is used on every platform except mobile; on mobile the decryption step in
		// GetSceneLoader is skipped.
		get{ return !Application.isMobilePlatform; }
	}


	private Dorlenia.CoroutineInterface loader;
	//---------------------------------------------------------------------------

	void Start()
	{
		if (disableAutoLoad)
		{
			return;
		}

		LoadAll();
		// Subscribed only when auto load runs, so with disableAutoLoad set,
		// RequestReloadOnNewScene never triggers a load on this instance.
		SceneManager.sceneLoaded += OnSceneLoaded;
	}//
	void OnDestroy()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}//

	public static void RequestReloadOnNewScene()
	{
		wantReload=true;
	}
	void OnSceneLoaded (Scene scene, LoadSceneMode mode)
	{
		if ( wantReload )
		{ 
			LoadAll(); 
		}
	}

	//---------------------------------------------------------------------------
	CoroutineInterface LoadAll()
	{
		// The manager stays not ready from here until ConfigLoaded runs on success.
		_ready=false;
		Debug.Log("LoadAll " + wantReload);
		wantReload=false;

		loader = GetSceneLoader();
		// An exception from ConfigLoaded or one of its subscribers is logged and shown as a scene
		// error instead of escaping the success callback.
		loader.successEvent += ()=> { try{ConfigLoaded();}catch(Exception e){ Debug.LogException(e);ShowError(e.Message);} };
		loader.failureEvent += (errorCode, errorMsg) => { configLoadedEvent=null; Debug.LogError(errorMsg);ShowError(errorMsg); };
		loader.endEvent+=()=>{ loader=null; };
		loader.Run(false);//either we download, or we load locally (in callback)
		return loader;
	}
	void ConfigLoaded()
	{
		_ready=true;
		configuration.DebugLogStatus();
		
		if (configLoadedEvent != null)
		{
			configLoadedEvent();
			// Cleared after the call so the same handlers do not fire again on a later reload.
			configLoadedEvent = null;
		}
	}

	void GoToScene(string name)
	{
		// Loading is skipped when the named scene is already active.
		if(name!=SceneManager.GetActiveScene().name)
		{ 
			SceneManager.LoadScene(name);
		}
	}

	void ResetConfiguration()
	{
		try
		{
			// A configuration built from null content, after which subscribers are notified as
			// after a real load; exceptions are only logged, with no popup.
			configuration = new AssetsConfiguration(null);
			ConfigLoaded();
		}
		catch(Exception e)
		{
			Debug.LogException(e);
		}
	}

	//---------------------------------------------------------------------------
	

	public CoroutineInterface GetSceneLoader()
	{
		SerialCoroutine serialCoroutine = new SerialCoroutine();
		serialCoroutine.MinWeight = 0.01f;
		serialCoroutine.ignoreChildFailure = true;
		// Children of this outer chain run in the order added: login, scene download, supervisors,
		// 2D media, decryption, checklist template, languages, then materials.
		serialCoroutine.AddChildCoroutine(new LoginRequest());

		SerialCoroutine sceneDownloader = new SerialCoroutine();

		ContentProvider<SerializableFileList> fileListProvider;
		if (UserManager.instance.offlineMode)
		{
			// Offline, the provider is only handed to AllSceneFilesDownloader as its source of the
			// file list and is not run as a child step.
			fileListProvider = new GetOfflineFilesInfo(GenericSettings<Configuration>.instance.persistentScenePath, 0);
		}
		else
		{
			CoroutineProvider<SerializableFileList> downloaderCorutineFileList = new FileInfoListDownloader(GenericSettings<Configuration>.instance.loadSceneUrl);
			fileListProvider = downloaderCorutineFileList;

			// Online, the list downloader runs as a child ahead of the file downloader, so the
			// list is there before the files are fetched.
			sceneDownloader.AddChildCoroutine(downloaderCorutineFileList);
		}

		AllSceneFilesDownloader dataCorutine = new AllSceneFilesDownloader(fileListProvider, GenericSettings<Configuration>.instance.currentSceneName, StatusHolder.instance.selectedProcedure.procedureFileName, StatusHolder.instance.selectedProcedure.slideNumber);
		sceneDownloader.AddChildCoroutine(dataCorutine);
		// This step builds the configuration from the dictionary that dataCorutine provides, so it
		// must follow dataCorutine.
		sceneDownloader.AddChildCoroutine(new CheckFullStatusCoroutine(dataCorutine));

		GetSceneIdFromRemote getSceneId = null;

		// The scene id is looked up only online and only when the lookup is available; on failure
		// the error is logged and currentSceneId keeps its previous value.
		if(GetSceneIdFromRemote.IsAvailable() && (!UserManager.instance.offlineMode))
		{
			getSceneId = new GetSceneIdFromRemote(GenericSettings<Configuration>.instance.currentSceneName);

			getSceneId.successEvent += delegate ()
			{
				GenericSettings<Configuration>.instance.currentSceneId = getSceneId.GetContent();
				Debug.Log(string.Format("scene {0}, sceneId = {1}", GenericSettings<Configuration>.instance.currentSceneName, GenericSettings<Configuration>.instance.currentSceneId));
			};

			getSceneId.failureEvent += (a,b) =>
			{
				Debug.LogError("sceneId for scene '"+ GenericSettings<Configuration>.instance.currentSceneName + "' not found on server");
			};

			sceneDownloader.AddChildCoroutine(getSceneId);
		}

		// While the scene download runs, loader points at this inner chain instead of the outer
		// one.
		sceneDownloader.beginEvent+=()=>{loader=sceneDownloader;};

		serialCoroutine.AddChildCoroutine(sceneDownloader);

		if (!UserManager.instance.offlineMode)
		{
			GetSupervisorsCoroutine supervisorCoroutine = new GetSupervisorsCoroutine();
			supervisorCoroutine.canIgnoreFailureAsChild = true;
			// The supervisors result is stored on ChecklistPlayer and then serialized.
			supervisorCoroutine.successEvent += () =>
			{
				ChecklistPlayer.supervisors = supervisorCoroutine.GetContent();
				StatusHolder.SerializeSupervisors();
			};
			serialCoroutine.AddChildCoroutine(supervisorCoroutine);
		}

		ProcedureInfo procedure = StatusHolder.instance.selectedProcedure;
		serialCoroutine.AddChildCoroutine(new MultimediaDownloader(new BasicContentProvider<List<string>>(procedure.used2DMedias)));

		if (useEncryption)
		{
			ParallelCoroutine multipleMediaDownloader = new ParallelCoroutine(4);
			multipleMediaDownloader.ignoreChildFailure = true;
			foreach(String multimediaFile in procedure.used2DMedias)
			{
				if(MultimediaTypeUtils.IsFileOfType(multimediaFile, MultimediaType.IMAGE))
				{
					continue;
				}

				string encryptedFile = Path.Combine(GenericSettings<Configuration>.instance.sharedPath, multimediaFile);
				string decryptedFile = Path.Combine(GenericSettings<Configuration>.instance.tempSharedPath, multimediaFile);
				Dorlenia.BaseCoroutine multimediaDecryptor = new global::Dorlenia.HTTP.DecryptFileThread(encryptedFile, decryptedFile);
				multimediaDecryptor.canIgnoreFailureAsChild = true;
				multimediaDecryptor.failureEvent += (errorCode, errorMsg) =>
				{
					// The failure is only recorded in ignoredErrorsList.
					ignoredErrorsList.Add(string.Format("file '{0}' unavailable", multimediaFile));
				};
				multipleMediaDownloader.AddChildCoroutine(multimediaDecryptor);
			}

			serialCoroutine.AddChildCoroutine(multipleMediaDownloader);
		}

		if (!UserManager.instance.offlineMode)
		{
			serialCoroutine.AddChildCoroutine(new ChecklistTemplateDownloader(procedure, procedure.checklistVersion));
		}

		if (!UserManager.instance.offlineMode)
		{
			serialCoroutine.AddChildCoroutine(new ProcedureLanguagesDownloader(procedure));
		}

		{
			// One loader finds materials used in the actual slide, the other takes
			// procedure.usedMaterials; on success each hands its result to matMan as downloadable
			// material descriptions.
			CheckAndLoadCoroutine slideMatLoader = new CheckAndLoadMaterialsCoroutine(null, new UsedMaterialsInSlideDetector(ManagersHUB.instance.mngSlides.actualSlide, false), true, true, false);
			slideMatLoader.weight = 0.01f;
			serialCoroutine.AddChildCoroutine(slideMatLoader);
			slideMatLoader.successEvent += ()=>{ManagersHUB.instance.matMan.AddDownloadableMaterialsDescription(slideMatLoader.GetContent());};

			CheckAndLoadCoroutine procMatLoader = new CheckAndLoadMaterialsCoroutine(null, new UsedMaterialsInProcedureProvider(procedure.usedMaterials), false, true, false);
			procMatLoader.weight = 0.01f;
			serialCoroutine.AddChildCoroutine(procMatLoader);
			procMatLoader.successEvent += ()=>{ManagersHUB.instance.matMan.AddDownloadableMaterialsDescription(procMatLoader.GetContent());};
		}

		// LoadAll assigns this same chain to loader again.
		loader = serialCoroutine;//override with loaded one
		return serialCoroutine;
	}

	/// <summary>
	/// The popup always uses the fixed key SCENE_LOAD_FAIL; the message text itself is only logged
	/// by the callers.
	/// </summary>
	void ShowError( string message )
	{
		//pop up msg error
		SingleAccessPoint<ProcedureManager>.instance.ShowSceneError("SCENE_LOAD_FAIL");
	}

    /// <summary>
    /// Inner step that assigns the manager's configuration; the dictionary is read inside the
    /// delegate, so it is read when that child runs, after the preceding file downloader in the
    /// serial chain.
    /// </summary>
    private class CheckFullStatusCoroutine : SerialCoroutine
    {
        private ContentProvider<Dictionary<string, CoroutineProvider<string>>> dictionaryProvider;

        public CheckFullStatusCoroutine(ContentProvider<Dictionary<string, CoroutineProvider<string>>> dictionaryProvider)
        {
            this.dictionaryProvider = dictionaryProvider;
        }

        protected override void DelayedInit()
        {
            AddChildCoroutine(new DelegateCoroutine(() => 
            { 
                LazyCreateSingleton<ConfigurationManager>.instance.configuration = new AssetsConfiguration(dictionaryProvider.GetContent()); 
            }));
        }
    }
}
