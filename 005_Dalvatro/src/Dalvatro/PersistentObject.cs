using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dalvatro
{
    /// <summary>
    /// Objeto que realiza el método DontDestroyOnLoad. Al cargar aditivamente los objetos con este método, moverá el objeto
    /// creado a la escena donde este situado primero que inicie la aplicación.
    /// </summary>
    public class PersistentObject : MonoBehaviour
    {
        public static PersistentObject Instance;

        /// <summary>
        /// Iniciar DontDestroyOnLoad en un objeto en la escen
        /// </summary>
        /// <returns></returns>
        IEnumerator Start() {
            // Set as singleton
            Instance = this;

            // The scene is captured before DontDestroyOnLoad moves the object out of it, so it can
            // still be unloaded.
            Scene currentScene = gameObject.scene;

            // Wait until scene is loaded
            yield return new WaitUntil(() => currentScene.isLoaded);

            // Moving the object out first keeps it alive when its original scene is unloaded
            // below.
            DontDestroyOnLoad(gameObject);

            // Destroy current scene
            SceneManager.UnloadSceneAsync(currentScene.name);
        }
    }
}
