using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dorlenia
{
    /// <summary>
    /// Loads a scene asynchronously, reporting the load as its progress. Its scheduler is kept
    /// across the load so the end is still reported.
    /// </summary>
    public class LoadSceneCoroutine : BaseCoroutine
    {
        private string sceneName;
        private AsyncOperation operation;

        public LoadSceneCoroutine(string sceneName)
        {
            this.sceneName = sceneName;
        }

        protected override float GetProgress()
        {
            if (operation == null || success)
                return base.GetProgress();
            return operation.progress;
        }

        public override IEnumerator MainCoroutine()
        {
            GameObject.DontDestroyOnLoad(scheduler.gameObject);
            operation = SceneManager.LoadSceneAsync(sceneName);
            if (operation == null)
            {
                CallCompletedWithFailure(-1, "Scene " + sceneName + " cannot be loaded");
                yield break;
            }
            while (!operation.isDone)
            {
                yield return null;
            }
            CallCompletedWithSuccess();
        }
    }
}
