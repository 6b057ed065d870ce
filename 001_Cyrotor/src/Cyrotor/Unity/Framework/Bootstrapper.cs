/*
 * Base start-up component. Start optionally loads SceneName asynchronously, as a single or
 * additive load, waits for the load, and then destroys its own GameObject when
 * DestroyUponCompletion is set. The shown subclasses call this Start at the end of their own.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Cyrotor.Unity.Framework
{
    using Debug = UnityEngine.Debug;
    /// <summary>
    /// Root class from which all MonoBehaviour bootstraped object inherit.
    /// </summary>
    public class Bootstrapper : MonoBehaviour
    {
        /// <summary>
        /// Set to false to keep the object alive after the scene load.
        /// </summary>
        public bool DestroyUponCompletion = true;

        public string SceneName;

        public bool LoadLevelAdditive;

        protected AsyncOperation asyncOperation;

        protected virtual IEnumerator Start()
        {
            if (!string.IsNullOrEmpty(SceneName))
            {
                var sceneLoadingMode = LoadSceneMode.Single;
                if (LoadLevelAdditive)
                {
                    sceneLoadingMode = LoadSceneMode.Additive;
                }

                // A null result, for example for a scene not in the build settings, is logged, and
                // the method still goes on to clean up.
                this.asyncOperation = SceneManager.LoadSceneAsync(SceneName, sceneLoadingMode);
                if (this.asyncOperation == null)
                {
                    string logMessage = string.Format("Failed to start the loading of the scene (name: {0}), please check it has been added to the build settings.", SceneName);
                    UnityEngine.Debug.LogError(logMessage);
                }
                else if (!this.asyncOperation.isDone)
                {
                    // Started by method name, so a subclass's override of the virtual
                    // LoadLevelAsync runs; renaming the method breaks this lookup.
                    yield return this.StartCoroutine("LoadLevelAsync");
                }
            }

            this.asyncOperation = null;

            // With an empty SceneName, the object is destroyed straight away.
            if (DestroyUponCompletion)
            {
                Destroy(this.gameObject);
            }
        }

        protected virtual IEnumerator LoadLevelAsync()
        {
            while (!asyncOperation.isDone)
            {
                yield return null;
            }
        }
    }
}
