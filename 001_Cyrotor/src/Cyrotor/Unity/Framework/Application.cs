/*
 * Sets up the application's statics and user folders, then, on start, runs every child manager's
 * ignition at once, waits for all of them, commits the databases and loads the vanilla runtime.
 * Window focus is mirrored into HasFocus, and on quit the registry is written back to the file it
 * can be loaded from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
    using Cyrotor.Unity.Runtime;

    /// <summary>
    /// The application object of the main scene. Its statics (name, version, registry, preferences,
    /// folders) are set up before any scene by the subclass's static constructor and the
    /// bootloader. On start it ignites every manager below it together, waits for all of them,
    /// commits the databases, then completes the ignition, which loads the runtime.
    /// </summary>
    public class Application : Behaviour
    {
        /// <summary>
        /// Runs before the first use of any static member of Application, so a subclass that sets
        /// Name or Version in its own static constructor writes over these defaults.
        /// </summary>
        static Application()
        {
            Application.Name = UnityEngine.Application.productName;
            Application.Version = new Version();
            Application.Registry = new Registry();
            Application.DestroyBootstrapperOnIgnitionComplete = true;
            Application.HasFocus = true;
        }

        public static string Name { get; protected set; }

        public static Version Version { get; protected set; }

        public static Registry Registry { get; private set; }

        public static uint SteamAppID { get; protected set; }

        public static uint UserUniqueID { get; set; }

        public static string UserName { get; set; }

        /// <summary>
        /// Destroys the loading bootstrappers once the ignition is complete.
        /// </summary>
        public static bool DestroyBootstrapperOnIgnitionComplete { get; protected set; }

        public static bool HasFocus { get; private set; }

        /// <summary>
        /// The user's folder of the application: registry, saves, temporary files.
        /// </summary>
        public static string GameDirectory
        {
            // Every folder below derives from Name, so changing Name moves the saves, temporary
            // files and registry together.
            get { return System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, Application.Name); }
        }

        public static string GameSaveDirectory
        {
            get { return System.IO.Path.Combine(Application.GameDirectory, "Save Files"); }
        }

        public static string TempDirectory
        {
            get { return System.IO.Path.Combine(Application.GameDirectory, "Temporary Files"); }
        }

        public static string CustomFactionDirectory
        {
            get { return System.IO.Path.Combine(Application.GameDirectory, "Custom Factions"); }
        }

        public static string CustomPopulationDirectory
        {
            get { return System.IO.Path.Combine(Application.GameDirectory, "Custom Populations"); }
        }

        public static string RegistryPath
        {
            get { return System.IO.Path.Combine(Application.GameDirectory, "Registry.xml"); }
        }

        public static void LoadRegistry()
        {
            // This class never calls it, so the registry stays empty until a caller loads it.
            Application.Registry.Import(Application.RegistryPath, true);
        }

        public static void Quit()
        {
            UnityEngine.Application.Quit();
        }

        protected override void Awake()
        {
            base.Awake();

            // Also creates GameDirectory as a parent, where the registry file goes, and does
            // nothing for a folder that already exists.
            Directory.CreateDirectory(Application.GameSaveDirectory);
            Directory.CreateDirectory(Application.TempDirectory);
        }

        protected override IEnumerator Start()
        {
            yield return base.Start();

            // All together: a manager's ignition waits for the services that the others register.
            Manager[] managers = this.GetComponentsInChildren<Manager>(true);
            List<UnityEngine.Coroutine> ignitions = new List<UnityEngine.Coroutine>();
            for (int index = 0; index < managers.Length; index++)
            {
                // Every ignition is started before any is awaited, so each manager can wait on
                // services that another one registers.
                ignitions.Add(this.StartCoroutine(managers[index].Ignite()));
            }

            // Waiting in list order does not make them run one after another: the loop ends once
            // the slowest ignition has ended.
            for (int index = 0; index < ignitions.Count; index++)
            {
                yield return ignitions[index];
            }

            Diagnostics.Log("[Application] {0} manager(s) ignited.", managers.Length);
            // Reached only after every ignition coroutine has finished.
            Databases.Commit();

            yield return this.StartCoroutine(this.OnApplicationIgnitionComplete());
        }

        /// <summary>
        /// Loads the runtime (the vanilla module) once every manager is ignited.
        /// </summary>
        protected virtual IEnumerator OnApplicationIgnitionComplete()
        {
            if (Application.DestroyBootstrapperOnIgnitionComplete)
            {
                // Unity's FindObjectsOfType returns only active objects, so an inactive
                // bootstrapper stays in the scene.
                Bootstrapper[] bootstrappers = UnityEngine.Object.FindObjectsOfType<Bootstrapper>();
                for (int index = 0; index < bootstrappers.Length; index++)
                {
                    UnityEngine.Object.Destroy(bootstrappers[index].gameObject);
                }
            }

            IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
            // Without a runtime service, ignition completes without loading any module and without
            // logging anything.
            if (runtimeService != null)
            {
                // The module name becomes a one-item configuration array through a conversion from
                // string.
                runtimeService.ReloadRuntime(new RuntimeModuleConfiguration[] { (string)runtimeService.VanillaModuleName });
            }

            yield break;
        }

        protected virtual void OnApplicationFocus(bool focus)
        {
            // Starts true from the static constructor until Unity first reports a focus change.
            Application.HasFocus = focus;
        }

        protected virtual void OnApplicationQuit()
        {
            // Writes to the same RegistryPath that LoadRegistry reads, and only when the registry
            // reports a change, so a session without changes leaves the file untouched.
            if (Application.Registry.Modified)
            {
                Application.Registry.Export(Application.RegistryPath);
            }
        }

        /// <summary>
        /// Switches read once at start (command line, debug settings); the subclasses add their own.
        /// </summary>
        public abstract class Preferences
        {
            public static bool EnableModdingTools;
            /// <summary>
            /// Multiplayer, the animated menu, audio, master and music are on by default; every
            /// other switch starts off, zero or default.
            /// </summary>
            public static bool EnableMultiplayer = true;
            public static bool EnableImageDebug;
            public static bool AnimatedMainMenu = true;
            public static bool EnableAudioManager = true;
            public static bool EnableMaster = true;
            public static bool EnableMusic = true;
            public static bool DisableDiagnostics;
            public static Cyrotor.Diagnostics.LogFormat DiagnosticsLogFormat;
            public static bool DisableOcclusionComputation;
            public static bool DisableVisualAnomaly;
            public static bool DisableSystemDiscoverySequence;
            public static bool ForceSystemDiscoverySequence;
            public static bool DisableSimpleEncounter;
            public static bool ForceSimpleEncounter;
            public static bool DeactivateAI;
            public static bool ForceAIReleaseMode;
            public static bool EnableAIOnHumanPlayersAtStartup;
            public static bool ForceG2GFeedRequestToPreProdEnv;
            public static int AIDebugServerPort;

            /// <summary>
            /// The class is never instantiated: subclasses only add static switches of their own,
            /// which are read through the type.
            /// </summary>
            protected Preferences()
            {
            }
        }
    }
}
