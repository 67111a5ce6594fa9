/*
 * Central settings object that turns a few configured roots into every server URL and local folder
 * path the app uses. It also keeps a few runtime values and loads and saves a JSON settings file.
 * Server endpoints are built from one root, and most of them hang off one services path. That root
 * comes from the loaded ConfigurationFile, from a built-in default, or from a placeholder while
 * offline simulation is on. Local folders are combined onto a fixed root on the C: drive. Init
 * must run before the URL getters are relied on, because it replaces config with the file read
 * from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Dorlenia;
using Dorlenia.HTTP;

/// <summary>
/// Configuration class provides access to behavioral parameter of application.
/// </summary>
public class Configuration : GenericSettings<Configuration>
{
    #region Get/set active variable for scene storing

    /// <summary>
    /// contains current slide
    /// </summary>
    [HideInInspector]
    public int actualSlide = 0;

    /// <summary>
    /// contains current youtube player
    /// </summary>
    [HideInInspector]
    public string videoYt;

    /// <summary>
    /// contains current youtube player apiKey
    /// </summary>
    [HideInInspector]
    public string apikeyYt;

    [HideInInspector]
    [Obsolete("TODO: should be moved to another place, it is wrong to save runtime variables in this class")]
    public int faceActual = 0;

    #endregion Get/set active variable for scene storing


    #region PLAYER PREFS KEYS

    /// <summary>
    /// the key used to store last usermode used
    /// </summary>
    public const string USERMODEL_KEY = "frames_usermodel";

    /// <summary>
    /// the key used for username and password
    /// </summary>
    public const string USERNAME_KEY = "frames_username";

    /// <summary>
    /// the key used to store favourite materials categories
    /// </summary>
    public const string FAV_CATEGORY_KEY = "mat_categories_fav";

    /// <summary>
    /// the key that store if user want to use touch of ui in birds eye camera type
    /// </summary>
    public const string TOUCH_KEY = "TouchController";

    /// <summary>
    /// the key that store the touch background setting
    /// </summary>
    public const string TOUCH_BG_KEY = "TouchBG";

    /// <summary>
    /// the key that store the offline mode for photon
    /// </summary>
    public const string PHOTON_OFFLINE_KEY = "photon_offline";

    /// <summary>
    /// the key that store if you can click on ground for teleportation
    /// </summary>
    public const string ON_GROUND_TELEPORTATION = "on_ground_click_teleportation";

    /// <summary>
    /// the key that store the language of procedures
    /// </summary>
    public const string PROCEDURE_LANGUAGE_KEY = "procedureLanguage";

    /// <summary>
    /// the key that store the procedures feedback
    /// </summary>
    public const string PROCEDURES_FEEDBACK = "procedureFeedback";

    #endregion

    /// <summary>
    /// Type of current app
    /// </summary>
    [Header("APP TYPE")]
    public AppTypeEnum appType;

    [Obsolete("TEMPORARY, remove when version API is updated")]
    public bool lanvetoCustomApp = false;

    [Obsolete("TEMPORARY, remove when version API is updated")]
    public bool fenlezaCustomApp = false;

    [Obsolete("TEMPORARY, remove when version API is updated")]
    public bool veltevioCustomApp = false;

    [HideInInspector]
    public bool prefLoadedFromLocal;

    /// <summary>
    /// Classifies the server by substring on the lowercased services URL, and "stage" is tested
    /// before "dev". For example, a root containing both "stage" and "dev" yields STAGE, and one
    /// containing neither yields PRODUCTION. Because it reads servicesServerURL, the result follows
    /// simulateOffline and config.serverRoot at the moment of the call.
    /// </summary>
    public ServerType detectServerType
    {
        get
        {
            if (servicesServerURL.ToLowerInvariant().Contains("stage"))
            {
                return ServerType.STAGE;
            }
            else if (servicesServerURL.ToLowerInvariant().Contains("dev"))
            {
                return ServerType.DEV;
            }

            return ServerType.PRODUCTION;
        }
    }

    #region SERVER URLs

    /// <summary>
    /// Single source for almost every service URL, picked in priority order. While simulating
    /// offline it returns the placeholder, else a non-blank config.serverRoot, else the default
    /// root. A serverRoot of only spaces counts as blank and falls back to the default.
    /// </summary>
    private string apiServerHome
    {
        get
        {
            if (simulateOffline)
                return INVALID_URL;

            if (!string.IsNullOrWhiteSpace(config.serverRoot))
                return config.serverRoot;

            return DEFAULT_SERVER_ROOT;
        }
    }

    /// <summary>
    /// Joins the chosen root with BASE_SERVICES_PATH. Most of the endpoint getters below append one
    /// segment to this value.
    /// </summary>
    private string servicesServerURL
    {
        get { return IOUtility.UrlCombine(apiServerHome, BASE_SERVICES_PATH); }
    }

    /// <summary>
    /// Builds exactly the same URL as servicesServerURL. Endpoints built on it therefore share the
    /// services base even though they are listed separately.
    /// </summary>
    public string loginServerURL
    {
        get { return IOUtility.UrlCombine(apiServerHome, BASE_SERVICES_PATH); }
    }

    public string analyticsServerURL
    {
        get { return IOUtility.UrlCombine(apiServerHome, ANALYTICS_SERVICES_PATH); }
    }

    /// <summary>
    /// Works like apiServerHome but for the web page base. It prefers config.webPageHome, falls
    /// back to the default page, and returns the placeholder while offline simulation is on.
    /// </summary>
    public string webPageUrl
    {
        get
        {
            if (simulateOffline)
                return INVALID_URL;

            if (!string.IsNullOrWhiteSpace(config.webPageHome))
                return config.webPageHome;

            return DEFAULT_WEB_PAGE;
        }
    }

    #endregion SERVER URLs

    #region Paths (Property needed to manage statically from other threads)         



    /// <summary>
    /// Static copies of Unity's data and cache paths. Background threads read these instead of
    /// calling the Application API.
    /// </summary>
    public static string threadSafePersistentPath { get; private set; }

    public static string threadSafeTemporaryPath { get; private set; }

    /// <summary>
    /// Initialize paths as (possibly) needed from non main threads
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void OnBeforeSceneLoadInitStrings()
    {
        // Runs once before the first scene loads, on the main thread. Static members such as
        // oldPersistentBundlePath and tempBasePath combine these values, so they stay null until
        // this method has run.
        threadSafePersistentPath = Application.persistentDataPath;
        threadSafeTemporaryPath = Application.temporaryCachePath;
    }

    #endregion Paths


    /// <summary>
    /// Empties both status file lists. Init calls it, so the lists start empty after each
    /// initialization.
    /// </summary>
    public void InitLists()
    {
        globalStatusFileList.Clear();
        localStatusFileList.Clear();
    }

    /// <summary>
    /// Only the file whose key exactly equals sceneConfigFile is reported as not skippable. The
    /// comparison is ordinal and case-sensitive. For example, with the default
    /// "configuration.json", the key "Configuration.json" or a null key returns true.
    /// </summary>
    public bool IsFileSkippable(string fileKey)
    {
        if (fileKey == sceneConfigFile) return false;
        return true;
    }

    public const string TEMP_ANIMATION = "tempAnimation.txt";
    public const string TEMP_UNDO_REDO = "tempUndoRedo.txt";
    public const string TEMP_UNDO_MAT = "tempUndoMat.txt";
    public const string TEMP_ASSISTANT_MSG = "tempAssistantMsg.txt";
    public const string TEMP_PROC_INIT = "tempProcedureInit.txt";
    /// <summary>
    /// Same text as the default of sceneConfigFile. That field can be edited in the inspector,
    /// though, so the two values can differ.
    /// </summary>
    public const string STD_CONFIG_FILE = "configuration.json";

    #region APP Paths

    /// <summary>
    /// Fixed root on the C: drive, not Unity's persistent data path. For example it yields
    /// "C:/DorleniaData/3DFrame", and every folder below is combined onto it.
    /// </summary>
    public string persistentAppPath
    {
        get { return System.IO.Path.Combine("C:/", appName); }
    }

    public string dirAnimation
    {
        get { return System.IO.Path.Combine(persistentAppPath, "3DFAnimExported"); }
    }

    public const string procedurePrefix = "proc_";

    /// <summary>
    /// Path of an entry named SINGLEUSER directly under the app root folder.
    /// </summary>
    public string offlineFile
    {
        get { return System.IO.Path.Combine(persistentAppPath, "SINGLEUSER"); }
    }

    [Obsolete("remove after production server is updated to version 1.9.34+")]
    public string checkNewVersionUrl
    {
        get
        {
            return IOUtility.UrlCombine(servicesServerURL, "version");
        }
    }

    /// <summary>
    /// Version endpoint under the services base. The obsolete checkNewVersionUrl above it uses a
    /// different segment on the same base.
    /// </summary>
    public string checkVersionUrl
    {
        get { return IOUtility.UrlCombine(servicesServerURL, "get-version"); }
    }

    public string getReleaseNotes
    {
        get { return IOUtility.UrlCombine(servicesServerURL, "get-release-notes"); }
    }

    #endregion APP Paths


    #region HTTP transfer folders Paths

    /// <summary>
    /// Scene transfer endpoints. Each one appends a fixed segment to servicesServerURL, so all of
    /// them follow the same root selection and offline placeholder.
    /// </summary>
    public string fullDownloadUrl { get { return IOUtility.UrlCombine(servicesServerURL, "fetch"); } }

    public string fullUploadUrl { get { return IOUtility.UrlCombine(servicesServerURL, "scene-upload"); } }

    public string fileDeleteUrl { get { return IOUtility.UrlCombine(servicesServerURL, "scene-delete"); } }

    public string fullDeleteSceneUrl { get { return IOUtility.UrlCombine(servicesServerURL, "scene-directory-delete"); } }

    public string saveSceneUrl { get { return IOUtility.UrlCombine(servicesServerURL, "save-scene-db"); } }

    public string decalListServiceUrl { get { return IOUtility.UrlCombine(servicesServerURL, "decal-list"); } }

    public string downloadDecalServiceUrl { get { return IOUtility.UrlCombine(servicesServerURL, "decal-download"); } }

    public string splashScreenAssetsListServiceUrl { get { return IOUtility.UrlCombine(servicesServerURL, "get-splashscreen-list"); } }

    public string downloadSplashScreenAssetsServiceUrl { get { return IOUtility.UrlCombine(servicesServerURL, "splashscreen-download"); } }

    public string CompanyLogoDownloadUrl { get { return IOUtility.UrlCombine(servicesServerURL, "company-logo"); } }

    public string createGuestKey { get { return IOUtility.UrlCombine(servicesServerURL, "temp-key"); } }

    public string getSceneIdUrl { get { return IOUtility.UrlCombine(servicesServerURL, "get-scene-from-name"); } }

    #endregion HTTP transfer folders Paths

    #region PROCEDURES URLs

    public string saveProcedureUrl
    {
        get
        {
            return IOUtility.UrlCombine(servicesServerURL, "create-or-update-procedure");
        }
    }

    public string getProceduresListUrl
    {
        get
        {
            return IOUtility.UrlCombine(servicesServerURL, "get-procedures");
        }
    }

    public string getDatasheetsOfProcedureUrl
    {
        get
        {
            return IOUtility.UrlCombine(servicesServerURL, "get-datasheets-by-procedure");
        }
    }

    public string getLatestChecklistVersion
    {
        get
        {
            return IOUtility.UrlCombine(servicesServerURL, "data-sheet-latest-version");
        }
    }

    public string uploadChecklistData
    {
        get
        {
            return IOUtility.UrlCombine(servicesServerURL, "data-sheet");
        }
    }
    public string datasheetChangeStatus
    {
        get
        {
            return IOUtility.UrlCombine(servicesServerURL, "change-procedure-status");
        }
    }

    public string uploadFeedbackUrl
    {
        get
        {
            return IOUtility.UrlCombine(servicesServerURL, "add-procedure-feedback");
        }
    }

    public string getSupervisors
    {
        get
        {
            return IOUtility.UrlCombine(servicesServerURL, "supervisor-list");
        }
    }

    #endregion




    #region  URL FOR DYNAMIC MODELS, Commands moved on Remote webserver

    /// <summary>
    /// Model endpoints for listing, download, upload, thumbnail upload, file delete, save
    /// confirmation and status. All of them share the services base.
    /// </summary>
    public string DynamicModelListUrl { get { return IOUtility.UrlCombine(servicesServerURL, "assetbundle-list"); } }

    public string DynamicModelDownloadUrl { get { return IOUtility.UrlCombine(servicesServerURL, "assetbundle-download"); } }

    public string DynamicModelUploadUrl { get { return IOUtility.UrlCombine(servicesServerURL, "model-upload"); } }

    public string ModelThumbUploadUrl { get { return IOUtility.UrlCombine(servicesServerURL, "upload-model-thumb"); } }

    public string DeleteModelFileUrl { get { return IOUtility.UrlCombine(servicesServerURL, "delete-file-from-assetbundle"); } }

    public string DynamicModelConfirmUploadUrl { get { return IOUtility.UrlCombine(servicesServerURL, "model-save"); } }

    public string DynamicModelGetStatusUrl { get { return IOUtility.UrlCombine(servicesServerURL, "model-db-list"); } }


    #endregion



    public string HDRIListServiceUrl { get { return IOUtility.UrlCombine(servicesServerURL, "hdri-list"); } }


    public string downloadHDRIServiceUrl { get { return IOUtility.UrlCombine(servicesServerURL, "hdri-download"); } }


    public string logUploadServiceUrl
    {
        get
        {
            return IOUtility.UrlCombine(servicesServerURL, "logfile-upload");
        }
    }

    //Custom Materials

    public string getCustomMatsListServiceUrl { get { return IOUtility.UrlCombine(servicesServerURL, "custom-mat-list"); } }

    public string downloadCustomMatServiceUrl { get { return IOUtility.UrlCombine(servicesServerURL, "custom-mat-download"); } }

    public string deleteCustomMatServiceUrl { get { return IOUtility.UrlCombine(servicesServerURL, "custom-mat-delete"); } }

    public string uploadCustomMatServiceUrl
    {
        get { return IOUtility.UrlCombine(servicesServerURL, "custom-mat-upload"); }
    }

    //Shared Materials

    public string getSharedMatsListServiceUrl { get { return IOUtility.UrlCombine(servicesServerURL, "get-sharedmat-list"); } }

    public string downloadSharedMatServiceUrl { get { return IOUtility.UrlCombine(servicesServerURL, "sharedmat-download"); } }

    #region List and download of any material package

    /// <summary>
    /// base url (combined with relative paths) for dlc list and dl
    /// </summary>
    public string dlcUrl { get { return IOUtility.UrlCombine(dlcServer, "services"); } }

    /// <summary>
    /// Material package upload and delete go through dlcUrl, which is built from dlcServer and not
    /// from apiServerHome. Turning on simulateOffline therefore leaves these URLs unchanged.
    /// </summary>
    public string uploadMaterialPackageUrl { get { return IOUtility.UrlCombine(dlcUrl, "uploadMaterialPackage.php"); } }

    public string deleteMaterialPackageUrl { get { return IOUtility.UrlCombine(dlcUrl, "deleteMaterialPackage.php"); } }

    /// <summary>
    /// Built on loginServerURL, which equals the services base, so the material info endpoints sit
    /// next to the other services.
    /// </summary>
    public string uploadMaterialsInfoUrl
    {
        get
        {
            return IOUtility.UrlCombine(loginServerURL, "app_upload_material_info");
        }
    }

    public string downloadPackagesInfoUrl { get { return IOUtility.UrlCombine(loginServerURL, "app_get_package_list"); } }
    #endregion





    public string loadSceneUrl { get { return IOUtility.UrlCombine(servicesServerURL, "scene-list"); } }





    public string loadSharedFileList
    {
        get { return IOUtility.UrlCombine(servicesServerURL, "file-list"); }
    }

    public string downloadSharedFile
    {
        get { return IOUtility.UrlCombine(servicesServerURL, "file-download"); }
    }

    public string uploadSharedFile
    {
        get { return IOUtility.UrlCombine(servicesServerURL, "file-upload"); }
    }

    public string sharedFileDeleteUrl { get { return IOUtility.UrlCombine(servicesServerURL, "file-delete"); } }


    public string downloadMaterialsInfoUrl
    {
        get
        {
            return IOUtility.UrlCombine(loginServerURL, "app_download_material_info"); 
        }
    }

    /// <summary>
    /// Package download also uses dlcUrl, so it targets dlcServer regardless of serverRoot or
    /// offline simulation.
    /// </summary>
    public string downloadMaterialDlcUrl
    {
        get
        {
            return IOUtility.UrlCombine(dlcUrl, "downloadMaterialPackage.php");
        }
    }

    public string downloadEnvironmentsListUrl { get { return IOUtility.UrlCombine(servicesServerURL, "get-environment-list"); } }

    public string downloadCustomerEnvironmentsListUrl { get { return IOUtility.UrlCombine(servicesServerURL, "get-customerenv-list"); } }

    public string downloadEnvironmentsUrl { get { return IOUtility.UrlCombine(servicesServerURL, "environment-download"); } }

    public string downloadCustomerEnvironmentsUrl { get { return IOUtility.UrlCombine(servicesServerURL, "customerenv-download"); } }

    #region public variable

    /// <summary>
    /// Upper bound on concurrent HTTP transfers, set in the inspector.
    /// </summary>
    [Tooltip("Max number of download connections active at the same time")]
    [Space]
    public int maxParallelHTTP = 4;

    /// <summary>
    /// Init copies this into the HTTP helper's retry count. Init also forces a minimum of 1 there,
    /// in case the value is set from code below the inspector range.
    /// </summary>
    [Tooltip("Max number of retry when an HTTP call fails for a (possibly) temporary reason")]
    [Range(1, 20)]
    public int maxHTTP_Retry = 10;

    /// <summary>
    /// Affects only the values derived from apiServerHome and webPageUrl. URLs built on dlcServer,
    /// and the URLs stored inside ConfigurationFile, stay as they are.
    /// </summary>
    [Tooltip("Enable to (roughly) simulate offline workflow")]
    [Header("LOCAL CONFIG")]
    public bool simulateOffline = false;
    private const string INVALID_URL = "https://zapp.server.example/license/";

    //OBSOLETE PARAMETERS, no more used
    /// <summary>
    /// This parameter should not be used
    /// </summary>
    [Obsolete]
    [HideInInspector]
    public int dimensionePacchetto = 0;

    [HideInInspector]
    public string currentSceneName = "current_scene";

    [DisableInInspector]
    public int currentSceneId = -1;

    //USER/PASSWORD
    [HideInInspector]
    public string username = "";

    [HideInInspector]
    public string password = "";

    [HideInInspector]
    public string accountTw = "";

    [HideInInspector]
    public string canaleTw = "";

    [HideInInspector]
    public string oautTw = "";

    //SERVER CONFIG

    [Tooltip("User keys/passwords text file")]
    [Space]
    [Obsolete("old functionality, probably no more working, should be removed")]
    public string userFile = "UserKeys.txt";

    #region DLC

    /// <summary>
    /// Root for the package URLs, combined with "services" in dlcUrl.
    /// </summary>
    [Header("DLC MANAGEMENT")]
    [Tooltip("Url to download package contents for Frames, if empty serverRoot is used.\nNOTE: it must points to the remote server for local server installations")]
    [Space]
    public string dlcServer = "https://app.packages.example";


    #endregion DLC




    /// <summary>
    /// Combined onto "C:/" by persistentAppPath. It contains a slash, so the app root is two folder
    /// levels below the drive.
    /// </summary>
    private const string appName = "DorleniaData/3DFrame";

    /// <summary>
    /// Used only to locate the legacy folder that ClearOldCacheFolders deletes.
    /// </summary>
    private const string oldAppName = "3dframe_server";

    [Header("SERVER COMMUNICATION")]
    private string sceneBaseFolder = "scenes";

    /// <summary>
    /// Reused under three roots: the app root, the temporary decrypt folder and Unity's persistent
    /// data path, the last only for old-cache cleanup.
    /// </summary>
    public readonly string bundleFolder = "assetbundle";

    private string sharedFolder = "shared";

    private string sharedFolderVoice = "Voice";

    private string screenShotFolder = "Screen";

    private string hdriFolder = "Hdri";

    private string matCustomFolder = "MatCustom";

    private string decalFolder = "Decals";

    private string splashScreenAssetsFolder = "SplashScreen";
    /// <summary>
    /// path of material packages in App local file system (relative to App persistent folder)
    /// </summary>
    [Tooltip("path of material packages in App local file system (relative to App persistent folder)")]
    public string materialsDlcFolder = "DLC";

    /// <summary>
    /// path of environment packages in App local file system (relative to App persistent folder)
    /// </summary>
    [Tooltip("path of environment packages in App local file system (relative to App persistent folder)")]
    public string envsDlcFolder = "EnvsDLC";



    #region FILE NAMES
    /// <summary>
    /// File names below are editable in the inspector. IsFileSkippable compares against
    /// sceneConfigFile, so renaming it changes which key is protected.
    /// </summary>
    [Header("PERSISTENT FILES")]

    [Tooltip("Json file name for scene configuration")]
    [Space]
    public string sceneConfigFile = "configuration.json";

    [Tooltip("Text file name for decals save/load")]
    public string decalsFile = "decals.txt";

    [Tooltip("Text file name for shared part")]
    public string sharedFilePart = "sharedfile";
    [Tooltip("Text file name for shared part")]
    public string stationaryMediaFilePart = "stationaryMedia";
    [Tooltip("Text file name for shared part")]
    public string localFilePart = "localfile";

    [Tooltip("Text file name for browser windows part")]
    public string browserPart = "browserPers";

    [Tooltip("Text file name for local browser windows part")]
    public string browserLocalPart = "browserLocalPers";

    [Tooltip("Text file name for paint part")]
    public string paintFilePart = "paint3d";

    [Tooltip("Text file name for material Part assignation save/load")]
    public string materialsFilePArt = "materials";

    [Tooltip("Text file name for model tree part")]
    public string modelTreeFilePart = "modeltree";

    [Tooltip("Text file name for props part")]
    public string propsFilePart = "ambient";

    [Tooltip("Text file name for bookmarks part")]
    public string bookmarksFilePart = "bookmarks";

    [Tooltip("Text file name for environment part")]
    public string environmentFilePart = "environment";

    [Tooltip("Text file name for association of environment and HDR part")]
    public string environmentHDRAssociationFilePart = "associateEnvHDR";

    [Tooltip("Text file name for recording animation")]
    public string animRecording = "animRecording.txt";

    [Tooltip("Text file name for shared environments description list")]
    public string sharedEnvListDescriptorFile = "environments.txt";

    [Tooltip("Text file name for customer environments description list")]
    public string customerEnvListDescriptorFile = "customerenvironments.txt";

    [Tooltip("Text file for 3dtext part")]
    public string text3dFilePart = "text3d";

    [HideInInspector]
    public string aiAssistantFilePart = "aiAssistant";

    public string slideThumbPrefix = "slide";
    #endregion FILE NAMES
    

    #endregion


    
    /// <summary>
    /// Internal lists emptied by InitLists and again by Init. The shown code only clears them.
    /// </summary>
    internal List<String> globalStatusFileList = new List<string>();
    internal List<String> localStatusFileList = new List<string>();

    #region Constant and path

    /// <summary>
    /// Cached procedure and supervisor lists are stored as JSON files directly under the app root.
    /// </summary>
    public string cachedProcedureListFullPath { get { return System.IO.Path.Combine(persistentAppPath, "proceduresList.json"); } }
    public string cachedSupervisorsListFullPath { get { return System.IO.Path.Combine(persistentAppPath, "supervisorsList.json"); } }

    #endregion Constant and path

    #region Paths

    public string persistentBundlePath { get { return System.IO.Path.Combine(persistentAppPath, bundleFolder); } }

    public string sharedPath { get { return System.IO.Path.Combine(persistentAppPath, sharedFolder); } }

    /// <summary>
    /// Uses IOUtility.PathCombine, while the neighbouring paths use System.IO.Path.Combine.
    /// </summary>
    public string persistentScenePath { get { return IOUtility.PathCombine(persistentAppPath, sceneBaseFolder); } }

    /// <summary>
    /// Legacy root combined onto "C:/" from oldAppName, independent of the current appName.
    /// </summary>
    private static string oldPersistentAppPath { get { return System.IO.Path.Combine("C:/", oldAppName); } }

    /// <summary>
    /// Points into Unity's persistent data path, not the C: root. It reads the singleton instance,
    /// so that instance must exist and OnBeforeSceneLoadInitStrings must have run; otherwise
    /// Path.Combine receives null.
    /// </summary>
    private static string oldPersistentBundlePath
    {
        get { return Path.Combine(Configuration.threadSafePersistentPath, GenericSettings<Configuration>.instance.bundleFolder); }
    }

    /// <summary>
    /// Recursively deletes the legacy bundle folder and then the legacy app root. Each is deleted
    /// only if it exists, so a second call just logs. Exceptions from Directory.Delete, such as a
    /// file locked by another process, are not caught here.
    /// </summary>
    public static void ClearOldCacheFolders()
    {
        Debug.Log("ClearOldCacheFolders");

        string folder = oldPersistentBundlePath;

        if (Directory.Exists(folder))
        {
            Debug.Log("ClearOldCacheFolders( " + folder);
            Directory.Delete(folder, true);
        }

        folder = oldPersistentAppPath;

        if (Directory.Exists(folder))
        {
            Debug.Log("ClearOldCacheFolders( " + folder);
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// Temporary decrypt area under Unity's cache path. tempSharedPath and tempModelsPath live
    /// inside it, so one deletion of this folder removes both.
    /// </summary>
    public string tempBasePath { get { return System.IO.Path.Combine(threadSafeTemporaryPath, "decrypt"); } }

    public string tempSharedPath { get { return System.IO.Path.Combine(tempBasePath, sharedFolder); } }

    public string tempModelsPath { get { return System.IO.Path.Combine(tempBasePath, bundleFolder); } }

    /// <summary>
    /// Removes the whole decrypt tree recursively through the singleton instance. A missing folder
    /// is skipped silently, and deletion errors propagate to the caller.
    /// </summary>
    public static void ClearTemporaryDecryptCache()
    {
        string folder = GenericSettings<Configuration>.instance.tempBasePath;

        if (Directory.Exists(folder))
        {
            Debug.Log("ClearTemporaryDecryptCache( " + folder);
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// Voice files sit inside the shared folder, for example
    /// "C:/DorleniaData/3DFrame/shared/Voice".
    /// </summary>
    public string sharedPathVoice { get { return System.IO.Path.Combine(System.IO.Path.Combine(persistentAppPath, sharedFolder), sharedFolderVoice); } }

    /// <summary>
    /// Dynamic content folders, each one level directly under the app root.
    /// </summary>
    public string hdriDynamicPath { get { return System.IO.Path.Combine(persistentAppPath, hdriFolder); } }

    public string matCustomPath { get { return System.IO.Path.Combine(persistentAppPath, matCustomFolder); } }

    public string screenShotPath { get { return System.IO.Path.Combine(persistentAppPath, screenShotFolder); } }

    public string decalPath { get { return System.IO.Path.Combine(persistentAppPath, decalFolder); } }

    public string splashScreenAssetsPath { get { return System.IO.Path.Combine(persistentAppPath, splashScreenAssetsFolder); } }

    /// <summary>
    /// The DLC folders come from inspector fields, so changing materialsDlcFolder or envsDlcFolder
    /// moves these paths.
    /// </summary>
    public string persistentDlcPath { get { return System.IO.Path.Combine(persistentAppPath, materialsDlcFolder); } }
    public string persistentEnvDlcPath { get { return System.IO.Path.Combine(persistentAppPath, envsDlcFolder); } }
    #endregion Paths








    #region Config File

    /// <summary>
    /// JSON shape of the settings file read and written by Init and SaveConfigFile. The version
    /// field drives AdjustVersion, so a new file starts at version 3 and needs no migration.
    /// </summary>
    [Serializable]
    public class ConfigurationFile
    {
        // NOTE: configuration file serialized as json, make sure to give default/serializable values to all fields

        public int version = 3;

        /// <summary>
        /// OBSOLETE
        /// </summary>
        public string serverURL = "";

        /// <summary>
        /// base URL for customer login/services/download server API
        /// </summary>
        public string serverRoot = DEFAULT_SERVER_ROOT;

        /// <summary>
        /// base URL for shared files WEB page used to view again a downloaded file (login input)
        /// </summary>
        public string webPageHome = DEFAULT_WEB_PAGE;

        /// <summary>
        /// HTTP proxy support
        /// </summary>
        public string http_proxy = "";

        /// <summary>
        /// HTTPS proxy support
        /// </summary>
        public string https_proxy = "";

        /// <summary>
        /// Network endpoint and port kept as strings. AdjustVersion resets both to the defaults
        /// when it migrates a file below version 3.
        /// </summary>
        public string photonUrl = DEFAULT_PHOTON_URL;

        public string photonPort = DEFAULT_PHOTON_PORT;

        //URL for Remote Assistance
        public string raUrl = "https://api.assist.example/v2_3_0";

        //WebSocket server URL for Remote Assistance
        public string ra_ws_url = "ws://203.0.113.10:3028";

        //Signalling server URL of the Remote Assistance calls
        public string ra_signaling_url = "wss://s.y-not.app/callapp";

        //ICE server URL for Remote Assistance
        public string ra_ice_server_url = "203.0.113.20:3478";

        //Chatbot API URL of the AI assistants
        public string aiBotApiUrl = "https://virtualassistant.alghoncloud.com";

        //Google Translate API base URL
        public string googleTranslateUrl = "https://translation.googleapis.com/";

        //URL of the photo check of the checklists (AICheckManager)
        public string aiCheckUrl = "http://203.0.113.10:8585/check_step";

        internal void AdjustVersion()
        {
            if (version <= 2 && !string.IsNullOrWhiteSpace(serverURL))
            {
                // The Uri constructor throws for a relative or malformed serverURL. Inside Init
                // that exception is caught and logged after config was already assigned, so the
                // loaded object stays in place only partly migrated.
                Uri uri = new Uri(serverURL);
                serverRoot = uri.GetLeftPart(UriPartial.Authority);
                serverURL = "";
            }

            // Runs after the serverURL step, so a version 1 file gets both migrations in a single
            // call.
            if (version < 3)
            {
                photonUrl = DEFAULT_PHOTON_URL;
                photonPort = DEFAULT_PHOTON_PORT;
                version = 3;
            }
        }
    }

    /// <summary>
    /// Replaced wholesale by Init with the file contents or a fresh default instance. Values set
    /// here in the inspector do not survive Init.
    /// </summary>
    [HideInInspector]
    public ConfigurationFile config = new ConfigurationFile();

    #endregion Config File

    /// <summary>
    /// Serves both as the initial serverRoot of a new ConfigurationFile and as apiServerHome's
    /// fallback when serverRoot is blank.
    /// </summary>
    private const string DEFAULT_SERVER_ROOT = "https://key.server.example/";

    private const string DEFAULT_WEB_PAGE = "https://app.server.example/";

    private const string DEFAULT_RA_URL = "https://api.assist.example/v2_3_0";
    private const string DEFAULT_RA_WEB_SOCKET_URL = "ws://203.0.113.10:3028";
    private const string DEFAULT_RA_ICE_SERVER_URL = "203.0.113.20:3478";

    public const string DEFAULT_PHOTON_URL = "ns.photonindustries.io";
    public const string DEFAULT_PHOTON_PORT = "443";

    /// <summary>
    /// Appended to the chosen root to form servicesServerURL. For example, a root R yields R joined
    /// with "license/api/v1/".
    /// </summary>
    private const string BASE_SERVICES_PATH = "license/api/v1/";

    private const string ANALYTICS_SERVICES_PATH = "analytics/api/kpi/";

    public bool profileDownloadTime = false;

    /// <summary>
    /// Holds the JSON settings despite its .txt extension. SaveConfigFile and Init both combine it
    /// with persistentAppPath, so they read and write the same file.
    /// </summary>
    private const string jsonConfigFile = "config.txt";

    public const int menuPosition = 1;

    /// <summary>
    /// Writes the current config to the app root as indented JSON, creating the root folder first
    /// if needed. Any IO or permission error is logged, not thrown, so callers cannot tell that the
    /// save failed.
    /// </summary>
    public void SaveConfigFile()
    {
        try
        {
            if (!Directory.Exists(persistentAppPath))
            {
                Directory.CreateDirectory(persistentAppPath);
            }

            string filePath = Path.Combine(persistentAppPath, jsonConfigFile);
            // The second argument requests pretty-printed output. Init's FromJson reads either
            // form.
            string json = JsonUtility.ToJson(config, true);
            File.WriteAllText(filePath, json);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }


    /// <summary>
    /// Resets the status lists, sets the HTTP retry count and then loads settings from the fixed
    /// path under the app root. If the file exists, it is parsed, migrated with AdjustVersion, and
    /// its proxies are exported to the process environment. If it is missing, a default
    /// ConfigurationFile is used. Whenever proxies were not exported, because the file is absent or
    /// loading threw, both proxy variables are removed.
    /// </summary>
    public override void Init()
    {
        base.Init();
        globalStatusFileList.Clear();
        InitLists();
        //please initialize here your parameters for users using config engine.

        bool noProxy = true;

        //Setup HTTP retry
        HttpUtility.maxRetry = Mathf.Max(1, maxHTTP_Retry);

        if (config == null)
        {
            config = new ConfigurationFile();
        }



        // A fixed location, read on every Init. The scene and Unity paths play no part in where
        // settings come from.
        string filePath = Path.Combine(persistentAppPath, jsonConfigFile);


        // we read configuration from a fixed path

        if (File.Exists(filePath))
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    string json = File.ReadAllText(filePath);

                    Debug.Log("configuration JSON content: " + json);

                    // Replaces the whole config object. Any earlier in-memory changes that
                    // SaveConfigFile did not write are lost.
                    config = JsonUtility.FromJson<ConfigurationFile>(json);
                    config.AdjustVersion();

                    // Scoped to this process only. The values come straight from the file,
                    // including empty strings.
                    System.Environment.SetEnvironmentVariable("http_proxy", config.http_proxy, EnvironmentVariableTarget.Process);
                    System.Environment.SetEnvironmentVariable("https_proxy", config.https_proxy, EnvironmentVariableTarget.Process);
                    // Set only after parsing, migration and both environment writes succeed. An
                    // exception at any earlier step leaves noProxy true, so the proxies are
                    // cleared below.
                    noProxy = false;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        else
        {
            // Without a file on disk the built-in defaults apply. Nothing is written until
            // SaveConfigFile is called.
            config = new ConfigurationFile();
        }

        //let's cancel the proxys in environmental
        if (noProxy)
        {
            // Passing null removes the variable from this process's environment. Proxies inherited
            // from the parent environment therefore do not stay in effect when no settings were
            // loaded.
            System.Environment.SetEnvironmentVariable("http_proxy", null, EnvironmentVariableTarget.Process);
            System.Environment.SetEnvironmentVariable("https_proxy", null, EnvironmentVariableTarget.Process);
        }
    }
}
