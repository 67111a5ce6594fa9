using UnityEngine;

namespace Dorlenia
{
    /// <summary>
    /// Tells whether the previous run ended without a regular quit (a crash or a kill): each run
    /// marks itself started and marks the end on quit.
    /// </summary>
    public class LifeCycleDetector : MonoBehaviour
    {
        private const string RUNNING_KEY = "LifeCycleRunning";

        /// <summary>
        /// true if the run before the last Reinit started and never quit
        /// </summary>
        public bool unbalanced { get; private set; }

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        public void Reinit()
        {
            unbalanced = PlayerPrefs.GetInt(RUNNING_KEY, 0) > 0;
            PlayerPrefs.SetInt(RUNNING_KEY, 1);
            PlayerPrefs.Save();
        }

        void OnApplicationQuit()
        {
            PlayerPrefs.SetInt(RUNNING_KEY, 0);
            PlayerPrefs.Save();
        }
    }
}
