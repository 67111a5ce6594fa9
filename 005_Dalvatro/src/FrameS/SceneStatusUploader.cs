/*
 * Uploads the current configuration's non-local text files to the remote scene as a serial chain
 * of children. The chain logs in, optionally deletes the remote scene, and optionally creates it.
 * It then runs one parallel group of per-file uploads. ignoreChildFailure is set on the chain, and
 * profiling hooks attach to the begin and end events only when enabled in settings.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorlenia;

namespace FrameS
{
    /// <summary>
    /// Uploads all files updated by scene authoring
    /// </summary>
    public class SceneStatusUploader : SerialCoroutine
    {
        private bool deleteRemoteFiles = true;

        public SceneStatusUploader(bool deleteRemoteFiles = true)
        {
            this.deleteRemoteFiles = deleteRemoteFiles;
            ignoreChildFailure = true;
            // Weight is 10 per configured file, e.g. 5 files give 50. Local and empty files that
            // are skipped later are counted too.
            weight = LazyCreateSingleton<ConfigurationManager>.instance.configuration.filesContent.Count * 10f;

			if (GenericSettings<Configuration>.instance.profileDownloadTime) {
				beginEvent += delegate {
					SimpleProfiler.BeginElapsed("SceneStatusUploader", true);
				};
				endEvent += delegate {
					SimpleProfiler.PrintElapsed("SceneStatusUploader", null);
				};
			}
		}

        protected override void DelayedInit()
        {
            base.DelayedInit();
            // Login is added first, so every later remote call in this serial chain runs after it.
            AddChildCoroutine(new LoginRequest(""));
            AssetsConfiguration configuration = LazyCreateSingleton<ConfigurationManager>.instance.configuration;

            // The delete comes before the create and the uploads because children run in the order
            // they are added.
            if (deleteRemoteFiles)
                AddChildCoroutine(new RemoteDeleteScene(configuration.sceneName, false));

            // The create step is added only when the installer reports that API version. Its
            // failure can be ignored.
            if (Installer.IsAPIavailable("1.9.34")) { //api for create folder if not existing
                RemoteCreateScene rcs = new RemoteCreateScene(configuration.sceneName);
                rcs.canIgnoreFailureAsChild = true; //api not existing yet
                AddChildCoroutine(rcs);
            }

            // Uploads go into one group that is given maxParallelHTTP, rather than running one by
            // one in the serial chain.
            MultiCoroutine parallel = new ParallelCoroutine(GenericSettings<Configuration>.instance.maxParallelHTTP);
            List<string> nonLocalFiles = new List<string>();

			foreach (string name in configuration.filesContent.Keys)
			{
				// Keys starting with either local prefix are not uploaded. The comparison is case-
				// and culture-sensitive under the invariant culture.
				if (!name.StartsWith(GenericSettings<Configuration>.instance.localFilePart, System.StringComparison.InvariantCulture)
					&& !name.StartsWith(GenericSettings<Configuration>.instance.browserLocalPart, System.StringComparison.InvariantCulture))
				{
                    Debug.Log(name);
					nonLocalFiles.Add(name);
				}
			}

            foreach (string key in nonLocalFiles)
            {
                // Null or empty contents are skipped, and they are logged only in verbose mode.
                if (!string.IsNullOrEmpty(configuration.GetFileContent(key)))
                    parallel.AddChildCoroutine(new SceneTextFileUploader(configuration.sceneName, key, configuration.GetFileContent(key)));
                else if (verbose)
                    Debug.Log("skipping empty key= " + key);
            }

            // An empty group is not added. Otherwise its weight equals the number of uploads.
            if (parallel.GetChildNumber() > 0)
            {
                parallel.weight = parallel.GetChildNumber();
                AddChildCoroutine(parallel);
            }
        }
    }
}
