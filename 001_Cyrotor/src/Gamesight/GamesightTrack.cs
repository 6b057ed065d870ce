/*
 * Static entry point that forwards Gamesight settings to GamesightSDK and runs its MarkConversion
 * and LogEvent coroutines on a single component. Every public method first calls setupInstance,
 * which creates a host GameObject if none exists. The component persists across scene loads. Once
 * that singleton is destroyed, the quitting flag stops setupInstance from creating a replacement.
 */
using UI = UnityEngine.UI;

using Gamesight.Track;

namespace Gamesight
{
    public class GamesightTrack : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// The one live component that hosts coroutines; Awake sets it and OnDestroy clears it.
        /// </summary>
        private static GamesightTrack instance = null;

        /// <summary>
        /// Set when the singleton is destroyed and never reset here, so afterwards setupInstance
        /// only logs a warning.
        /// </summary>
        private static bool quitting = false;

        private static bool verboseLogs = false;

        public static void SetApiKey(string apiKey)
        {
            if (verboseLogs)
            {
                UnityEngine.Debug.Log("Gamesight: Setting API key");
            }

            setupInstance();

            GamesightSDK.SetApiKey(apiKey);
        }

        public static void SetUserId(string userId)
        {
            if (verboseLogs)
            {
                UnityEngine.Debug.Log("Gamesight: Setting User ID to " + userId);
            }

            setupInstance();

            GamesightSDK.SetUserId(userId);
        }

        public static void SetVerboseLogs(bool verboseLogs)
        {
            // The parameter shadows the static field, so the class name is needed to write to the
            // field.
            GamesightTrack.verboseLogs = verboseLogs;

            if (verboseLogs)
            {
                UnityEngine.Debug.Log("Gamesight: Setting verbose logs to " + verboseLogs);
            }

            setupInstance();

            GamesightSDK.SetVerboseLogs(verboseLogs);
        }

        public static void MarkConversion()
        {
            if (verboseLogs)
            {
                UnityEngine.Debug.Log("Gamesight: Marking conversion");
            }

            setupInstance();

            // StartCoroutine needs a live MonoBehaviour, which is why setupInstance runs before
            // this call.
            instance.StartCoroutine(GamesightSDK.MarkConversion());
        }

        public static void LogEvent(string type)
        {
            if (verboseLogs)
            {
                UnityEngine.Debug.Log("Gamesight: Logging event of type " + type);
            }

            setupInstance();

            instance.StartCoroutine(GamesightSDK.LogEvent(type));
        }



        private void Awake()
        {
            // If a second component appears, for example one placed in a scene, it removes itself
            // so only the first one survives.
            if (instance != null)
            {
                UnityEngine.Debug.LogWarning("Only one instance of the GamesightTrack object allowed");
                Destroy(this.gameObject.GetComponent<GamesightTrack>());
                return;
            }
            instance = this;
            // Keeps the host alive across scene changes so coroutines already started on it keep
            // running.
            DontDestroyOnLoad(this.gameObject);
        }

        private void OnDestroy()
        {
            // Destroying a duplicate also runs OnDestroy, and this guard stops it from clearing
            // the real instance or setting quitting.
            if (instance != this)
            {
                return;
            }

            quitting = true;
            instance = null;
        }

        private static void setupInstance()
        {
            if (quitting)
            {
                UnityEngine.Debug.LogWarning("Gamesight: Trying to create instance during shutdown");
                return;
            }

            if (instance == null)
            {
                if (verboseLogs)
                {
                    UnityEngine.Debug.Log("Gamesight: Inserting a global Gamesight Track game object");
                }

                // AddComponent on a new active object runs Awake at once, and Awake already
                // assigns instance, so this stores the same component.
                instance = new UnityEngine.GameObject("Gamesight Track").AddComponent<GamesightTrack>();
            }
        }
    }
}
