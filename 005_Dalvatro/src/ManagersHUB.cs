/*
 * ManagersHUB is a scene component that holds references to the other managers and is reached
 * through a static accessor: the accessor finds the component on first use, caches it, and clears
 * the cache when a scene unloads. AssetsConfiguration builds a name-to-text map from content
 * providers and parses the scene config file from that map. It then derives the slide count from
 * numbered file names and writes that count into the slides manager through ManagersHUB. Its
 * properties return the current slide's files from the same map, so ManagersHUB must be present in
 * the scene before an AssetsConfiguration is constructed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using FrameS;
using Dorlenia;
using UnityEngine.SceneManagement;

public class ManagersHUB : MonoBehaviour
{
    public AiManager aiManager;
    public managerAlphabet mngAlphabet;
    public ModelsManager modelsManager;
    public ModelTreeViewer mngModelTreeView;

    public MaterialManager matMan;
    public SharedMaterialStatus sharedMatStatus;
    public ModelsManager modelsMan
    {
        get
        {
            return modelsManager;
        }
    }

    public SlidesManager mngSlides;

    private static ManagersHUB _instance;
    /// <summary>
    /// Reads only the cached field, so this is false until something has read instance, and it
    /// never starts the search itself.
    /// </summary>
    public static bool instanceIsValid { get { return !quitting && _instance != null; } }
    public static ManagersHUB instance
    {
        get
        {
            if (quitting)
                return null;
            if (_instance == null)
            {
                // Passing true lets the search also find a hub on an inactive object.
                _instance = FindObjectOfType<ManagersHUB>(true);
                if (_instance == null)
                    Debug.LogError("ManagersHUB not found in scene");
                else
                {
                    // Removing before adding keeps a single subscription even when the lookup runs
                    // again after an unload.
                    SceneManager.sceneUnloaded -= OnSceneUnloaded;
                    SceneManager.sceneUnloaded += OnSceneUnloaded;
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Runs at runtime start so a reference cached in an earlier run is not reused.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void EnsureInitialized()
    {
        _instance = null;
        quitting = false;
    }

    static bool quitting;
    static void OnSceneUnloaded(Scene current)
    {
        // Any scene unload drops both the cache and the handler, so the next read of instance
        // searches again and subscribes again.
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        _instance = null;
    }
}

public class AssetsConfiguration
{
    const string DEBUG_KEY = Configuration.STD_CONFIG_FILE + "_materials0.txt";
    public string sharedFiles = "";

    //singoli file Files

    public Dictionary<string, string> filesContent = new Dictionary<string, string>();
    public Dictionary<string, ulong> timestampContent = new Dictionary<string, ulong>();

    /// <summary>
    /// Each provider's content is copied under the provider's key; keys come from a dictionary, so
    /// Add cannot meet a duplicate here.
    /// </summary>
    public AssetsConfiguration(Dictionary<string, CoroutineProvider<string>> providers = null)
    {
        filesContent.Clear();
        if (providers != null)
        {
            foreach (var pair in providers)
            {
                if (pair.Key == DEBUG_KEY)
                    Debug.Log($"set from provider <color=green>{pair.Key}</color> -> {pair.Value.GetContent()}");
                filesContent.Add(pair.Key, pair.Value.GetContent());
            }
        }

        // The scene config must be among the provider files. If it is missing or empty, a
        // placeholder is assigned and the constructor then throws, so no instance is returned.
        var cfgContent = GetFileContent(Configuration.instance.sceneConfigFile);


        if (string.IsNullOrEmpty(cfgContent))
        {
            sceneConfig = new ConfigFile("noName");
            throw new Exception("missing scene config file");
        }
        else
            sceneConfig = ConfigFile.Deserialize(cfgContent);

        // Must run after filesContent is filled, because the slide count is derived from the
        // loaded file names.
        DetectSlideNumber();

        SetFileContent(Configuration.instance.sceneConfigFile, cfgContent);

        // Every global status file starts with timestamp 0; a name repeated in the list would make
        // Add throw.
        timestampContent.Clear();
        foreach (var k in Configuration.instance.globalStatusFileList)
            timestampContent.Add(k, 0);
    }

    public string idVersion
    {
        get
        {
            if (sceneConfig != null)
                return sceneConfig.idVersion;
            else
                return "";
        }
    }

    public string sceneName { get { return Configuration.instance.currentSceneName; } }
    public ConfigFile sceneConfig { get; private set; }

    public string materials
    {
        get
        {
            // Builds a key such as prefix + "2.txt" when actualSlide is 2, and yields "" if that
            // file was not loaded.
            return GetFileContent(Configuration.instance.materialsFilePArt + Configuration.instance.actualSlide + ".txt");
        }
    }

    public string roomData
    {
        get
        {
            return GetFileContent(Configuration.instance.propsFilePart + Configuration.instance.actualSlide + ".txt");
        }
    }

    public string GetFileContent(string key)
    {
        if (filesContent.ContainsKey(key))
            return filesContent[key];
        else
            return "";
    }

    public void SetFileContent(string key, string value)
    {
        if (key == DEBUG_KEY)
            Debug.Log($"SetFileContent <color=green>{key}</color> = {value}");

        // An empty or null value deletes the entry rather than storing it, so a later
        // GetFileContent returns "".
        if (string.IsNullOrEmpty(value))
        {
            if (filesContent.ContainsKey(key))
                filesContent.Remove(key);
            return;
        }

        if (filesContent.ContainsKey(key))
            filesContent[key] = value;
        else
            filesContent.Add(key, value);
    }

    //****************************file Local

    public void SaveLocalStatus(string key, string newText, bool saveInPrefs = true, bool updateModifyTime = true)
    {
        // Null becomes "", which SetFileContent treats as a removal of the key.
        if (string.IsNullOrEmpty(newText))
            newText = "";
        SetFileContent(key, newText);
    }



    private void DetectSlideNumber()
    {
        var maxSlide = -1;
        foreach (var fname in filesContent.Keys)
        {
            if (fname.StartsWith(Configuration.instance.bookmarksFilePart, StringComparison.OrdinalIgnoreCase))
            {
                // Takes the part after the prefix and drops its extension, so prefix + "3.txt"
                // parses to 3; names that do not parse as integers are ignored.
                if (int.TryParse(System.IO.Path.GetFileNameWithoutExtension(fname.Substring(Configuration.instance.bookmarksFilePart.Length)), out var snum))
                {
                    if (snum > maxSlide)
                        maxSlide = snum;
                }
            }
            else if (fname.StartsWith(Configuration.instance.environmentFilePart, StringComparison.OrdinalIgnoreCase))
            {
                if (int.TryParse(System.IO.Path.GetFileNameWithoutExtension(fname.Substring(Configuration.instance.environmentFilePart.Length)), out var snum))
                {
                    if (snum > maxSlide)
                        maxSlide = snum;
                }
            }
            else if (fname.StartsWith(Configuration.instance.materialsFilePArt, StringComparison.OrdinalIgnoreCase))
            {
                if (int.TryParse(System.IO.Path.GetFileNameWithoutExtension(fname.Substring(Configuration.instance.materialsFilePArt.Length)), out var snum))
                {
                    if (snum > maxSlide)
                        maxSlide = snum;
                }
            }
        }
        // Count is the highest number plus one, so files numbered 0 to 2 give 3 slides; with no
        // numbered file the count is 1.
        if (maxSlide == -1)
            maxSlide = 1;
        else
            maxSlide++;

        // Reads through the hub, so it fails if the hub or its slides manager is absent.
        ManagersHUB.instance.mngSlides.numeroSlide = maxSlide;
        Debug.Log("Num slides = " + maxSlide);

    }

    public void DebugLogStatus()
    {
        Debug.Log($"#### SCENE: {sceneName}");
    }

}
