namespace Cyrotor.Unity.Runtime
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Gui;
    using Cyrotor.Unity.Runtime.Plugins;
    using UnityEngine;

    /// <summary>
    /// Holds the runtime: reads the runtime module files of the game folder into the module
    /// database, loads a configuration of modules with their plugins, then loads the GUI and runs
    /// the runtime's state machine every frame. The runtime is the application's own subclass of
    /// <see cref="Runtime"/>, found in the loaded assemblies as the bootloader finds the
    /// application's.
    /// </summary>
    public class RuntimeManager : Manager, IRuntimeService
    {
        public const char ModConfigurationUrlSeparator = ';';

        [SerializeField]
        private string vanillaModuleName = "Cyrotor";

        [SerializeField]
        private string runtimeModulesPath = "Public/Runtime";

        private GuiManager guiManager;

        public event EventHandler<RuntimeChangeEventArgs> RuntimeChange;

        public event EventHandler<RuntimeModuleDatabaseUpdateEventArgs> RuntimeModuleDatabaseUpdate;

        /// <summary>
        /// A lobby to join as soon as the runtime runs; the bootstrapping state consumes it.
        /// </summary>
        public static object LobbyData { get; set; }

        public Runtime Runtime { get; private set; }

        public StaticString VanillaModuleName
        {
            get { return this.vanillaModuleName; }
        }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();

            this.LoadRuntimeModules();

            Services.AddService<IRuntimeService>(this);
        }

        public string GetModConfigurationUrl(RuntimeModuleConfiguration[] configuration)
        {
            return string.Join(ModConfigurationUrlSeparator.ToString(), configuration.Select(iterator => (string)iterator.ModuleName).ToArray());
        }

        public RuntimeModuleConfiguration[] ParseModConfigurationUrl(string url)
        {
            string[] urls = (url ?? string.Empty).Split(new char[] { ModConfigurationUrlSeparator }, StringSplitOptions.RemoveEmptyEntries);
            return urls.Select(iterator => new RuntimeModuleConfiguration(iterator)).ToArray();
        }

        /// <summary>
        /// Loads again the files of every database plugin of the loaded modules for the given type.
        /// </summary>
        public IEnumerator ReloadDatabase(Type dataType)
        {
            if (this.Runtime == null || !this.Runtime.HasBeenLoaded)
            {
                yield break;
            }

            foreach (RuntimeModule runtimeModule in this.Runtime.RuntimeModules)
            {
                if (runtimeModule.Plugins == null)
                {
                    continue;
                }

                foreach (DatabasePlugin databasePlugin in runtimeModule.Plugins.OfType<DatabasePlugin>().Where(iterator => iterator.DataType == dataType))
                {
                    databasePlugin.LoadPlugin(runtimeModule);
                    yield return null;
                }
            }

            Databases.Commit();
            this.OnRuntimeChange(RuntimeChangeAction.Database);
        }

        public void ReloadRuntime(RuntimeModuleConfiguration[] configuration)
        {
            this.StartCoroutine(this.ReloadRuntimeAsync(configuration));
        }

        protected virtual void Update()
        {
            if (this.Runtime != null && this.Runtime.HasBeenLoaded)
            {
                this.Runtime.FiniteStateMachine.Update();
            }
        }

        private static Type FindRuntimeType()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetTypes().FirstOrDefault(iterator => iterator.IsSubclassOf(typeof(Runtime)) && !iterator.IsAbstract);
                if (type != null)
                {
                    return type;
                }
            }

            return typeof(Runtime);
        }

        private void LoadRuntimeModules()
        {
            string path = Cyrotor.Unity.Framework.Path.GetFullPath(this.runtimeModulesPath);
            if (!System.IO.Directory.Exists(path))
            {
                Diagnostics.LogError("The runtime module folder '{0}' is missing.", path);
                return;
            }

            // The game's own modules read their files from the game folder; a local mod (a folder of the user's Community folder)
            // from its own folder.
            this.LoadRuntimeModules(path, Cyrotor.Unity.Framework.Path.FullPath);
            string localPath = System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.GameDirectory, Folders.Local.Name);
            if (System.IO.Directory.Exists(localPath))
            {
                foreach (string folder in System.IO.Directory.GetDirectories(localPath))
                {
                    this.LoadRuntimeModules(folder, folder);
                }
            }

            foreach (RuntimeModule runtimeModule in Databases.GetDatabase<RuntimeModule>(true))
            {
                this.OnRuntimeModuleDatabaseUpdate(new RuntimeModuleDatabaseUpdateEventArgs(RuntimeModuleDatabaseUpdateAction.Added, runtimeModule));
            }
        }

        private void LoadRuntimeModules(string path, string directoryName)
        {
            string[] files = System.IO.Directory.GetFiles(path, "*.xml");
            Array.Sort(files);
            for (int index = 0; index < files.Length; index++)
            {
                if (!Databases.LoadDatabase<RuntimeModule>(files[index]))
                {
                    Diagnostics.LogError("The runtime module file '{0}' has failed to load.", files[index]);
                }
            }

            Databases.Commit();
            foreach (RuntimeModule runtimeModule in Databases.GetDatabase<RuntimeModule>(true))
            {
                runtimeModule.DirectoryName = runtimeModule.DirectoryName ?? directoryName;
            }
        }

        private void OnRuntimeChange(RuntimeChangeAction action)
        {
            if (this.RuntimeChange != null)
            {
                this.RuntimeChange(this, new RuntimeChangeEventArgs(action, this.Runtime));
            }
        }

        private void OnRuntimeModuleDatabaseUpdate(RuntimeModuleDatabaseUpdateEventArgs e)
        {
            if (this.RuntimeModuleDatabaseUpdate != null)
            {
                this.RuntimeModuleDatabaseUpdate(this, e);
            }
        }

        private IEnumerator ReloadRuntimeAsync(RuntimeModuleConfiguration[] configuration)
        {
            string message;
            if (!Runtime.CheckRuntimeConfiguration(configuration, out message))
            {
                Diagnostics.LogError(message);
                yield break;
            }

            this.guiManager = UnityEngine.Object.FindObjectOfType<GuiManager>();
            if (this.Runtime != null)
            {
                this.OnRuntimeChange(RuntimeChangeAction.Reload);
                this.OnRuntimeChange(RuntimeChangeAction.Unload);
                if (this.guiManager != null && this.guiManager.Loaded)
                {
                    this.guiManager.Unload();
                }

                this.Runtime.FiniteStateMachine.Abort();
                yield return this.Runtime.Unload();
            }

            // The runtime's constructor registers the states of its state machine.
            this.Runtime = (Runtime)Activator.CreateInstance(RuntimeManager.FindRuntimeType());
            yield return this.Runtime.Load(configuration);

            // Created once the modules are in, Reset once their databases are, Loaded last.
            this.OnRuntimeChange(RuntimeChangeAction.Created);
            this.OnRuntimeChange(RuntimeChangeAction.Reset);
            this.OnRuntimeChange(RuntimeChangeAction.Database);
            this.OnRuntimeChange(RuntimeChangeAction.ModelChanged);
            this.OnRuntimeChange(RuntimeChangeAction.Loaded);

            if (this.guiManager != null)
            {
                yield return this.guiManager.Load();
            }

            // The state machine runs from the next frame on, starting at its initial state.
            this.Runtime.FiniteStateMachine.PostStateChange(this.Runtime.FiniteStateMachine.InitialStateType);
        }

        /// <summary>
        /// Where the modules that are not the game's own come from; a module's name carries the
        /// folder's affix.
        /// </summary>
        public static class Folders
        {
            public static readonly Folder Local = new Folder("Community", string.Empty);

            public static readonly Folder Workshop = new Folder("Workshop", "Workshop-");
        }

        public class Folder
        {
            public Folder(string name, string affix)
            {
                this.Name = name;
                this.Affix = affix;
            }

            public string Name { get; private set; }

            public string Affix { get; private set; }
        }
    }
}
