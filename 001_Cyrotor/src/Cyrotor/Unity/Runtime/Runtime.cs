/*
 * Loads a game runtime from an ordered list of module configurations: Load captures the current
 * database revision, clears the shared registry, stores the configuration, then looks up each
 * named module in the RuntimeModule database and runs its plugins in order, committing the
 * databases. It can then derive a hex hash key from the databases, and Unload rolls them back to
 * the captured revision. A second Load before Unload is ignored with a warning. The static
 * CheckRuntimeConfiguration validates module types and order without loading anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Runtime
{
    public class Runtime
    {
        #region State

        /// <summary>
        /// Filled by Coroutine_LoadModules as modules finish loading; null before the first load
        /// and after Unload.
        /// </summary>
        List<RuntimeModule> runtimeModules;

		/// <summary>
		/// One Registry shared by every Runtime instance, created before the class is first used.
		/// </summary>
		static Runtime()
		{
			Runtime.Registry = new Registry();
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Runtime"/> class.
        /// </summary>
        public Runtime()
        {
            // -1 marks that no revision has been captured, so Unload skips the rollback.
            this.Configuration = new RuntimeModuleConfiguration[0];
            this.FiniteStateMachine = new FiniteStateMachine();
            this.LastRevision = -1;
        }

        #endregion State

        #region Property

        #region Registry

        public static Registry Registry { get; private set; }

        #endregion Registry

        #region Configuration

        public RuntimeModuleConfiguration[] Configuration { get; private set; }

        #endregion Configuration

        public FiniteStateMachine FiniteStateMachine { get; private set; }

        #region HasBeenLoaded

        public bool HasBeenLoaded { get; private set; }

        #endregion HasBeenLoaded

        #region HashBytes

        /// <summary>
        /// Set only when Databases.HashAlgorithm is non-null during Load.
        /// </summary>
        public byte[] HashBytes { get; private set; }

        #endregion HashBytes

        #region HashKey

        /// <summary>
        /// Uppercase hex of HashBytes, two characters per byte: {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        public string HashKey { get; private set; }

        #endregion HashKey

        #region LastRevision

        /// <summary>
        /// Database revision read at the start of Load; Unload rolls back to it and resets it to
        /// -1.
        /// </summary>
        public int LastRevision { get; private set; }

        #endregion LastRevision

        #region RuntimeModules

        /// <summary>
        /// A read-only wrapper over the live list, so it reflects modules added later.
        /// </summary>
        public ReadOnlyCollection<RuntimeModule> RuntimeModules { get { return this.runtimeModules.AsReadOnly(); } }

        #endregion RuntimeModules

        ~Runtime()
        { }

        #endregion Property

        #region Operations

		// Lecture seule, cette méthode n'accède qu'aux databases :(
		public static bool CheckRuntimeConfiguration(RuntimeModuleConfiguration[] configuration, out string message)
        {
            // Returns false with a message at the first problem: null or empty array, null entry,
            // empty name, unknown module, or a broken type rule. Index 0 must be Standalone; after
            // it Standalone is rejected, at most one Conversion may appear and only before any
            // Extension, Extensions may repeat, and other types are rejected. [Standalone,
            // Conversion, Extension] passes; [Standalone, Extension, Conversion] fails at index 2.
            message = string.Empty;
            if (configuration == null)
            {
                message = string.Format("Runtime configuration is null.");
                return false;
            }

            if (configuration.Length == 0)
            {
                message = string.Format("Runtime configuration is empty.");
                return false;
            }

            var database = Databases.GetDatabase<RuntimeModule>(true);
            
            bool hasConfigurationStarted = false;
            bool hasConversionStarted = false;
            bool hasExtensionStarted = false;
            for (int iRuntimeModule = 0; iRuntimeModule < configuration.Length; ++iRuntimeModule)
            {
                if (configuration[iRuntimeModule] == null)
                {
                    message = string.Format("Runtime module configuration is null at index {0}.", iRuntimeModule);
                    return false;
                }

                StaticString moduleName = configuration[iRuntimeModule].ModuleName;
                if (StaticString.IsNullOrEmpty(moduleName))
                {
                    message = string.Format("Runtime module name is either null or empty in runtime module configuration at index {0}.", iRuntimeModule);
                    return false;
                }

                RuntimeModule runtimeModule;
                if (!database.TryGetValue(moduleName, out runtimeModule))
                {
                    message = string.Format("Unable to retrieve runtime module (name: '{0}') from runtime module database.", moduleName, iRuntimeModule);
                    return false;
                }

                // Nous voulons que le module Cyrotor soit le premier
                if (iRuntimeModule == 0)
                {
                    // Si un premier module n'est pas de type 'Standalone', l'utilisateur à tout fait faux !
                    if (runtimeModule.Type != RuntimeModuleType.Standalone)
                    {
                        message = string.Format("Invalid runtime module configuration at index {0}, runtime module (name: '{1}', type: '{2}') must be of type '{3}'.", iRuntimeModule, moduleName, runtimeModule.Type.ToString(), RuntimeModuleType.Standalone.ToString());
                        return false;
                    }

                    hasConfigurationStarted = true;
                }
                else
                {
                    // Always true here, since index 0 either returned false or set the flag.
                    if (hasConfigurationStarted)
                    {
                        switch (runtimeModule.Type)
                        {
                            case RuntimeModuleType.Conversion:

                                if (hasConversionStarted)
                                {
                                    message = string.Format("Invalid runtime module configuration at index {0}, runtime module (name: '{1}', type: '{2}'), only one module of type '{3}' is allowed.", iRuntimeModule, moduleName, runtimeModule.Type.ToString(), RuntimeModuleType.Conversion.ToString());
                                    return false;
                                }

                                if (hasExtensionStarted)
                                {
                                    message = string.Format("Invalid runtime module configuration at index {0}, runtime module (name: '{1}', type: '{2}') should be defined at index 1 right after the module of type '{3}'.", iRuntimeModule, moduleName, runtimeModule.Type.ToString(), RuntimeModuleType.Standalone.ToString());
                                    return false;
                                }

                                hasConversionStarted = true;
                                break;

                            case RuntimeModuleType.Extension:
                                hasExtensionStarted = true;
                                break;

                            case RuntimeModuleType.Standalone:

                                message = string.Format("Invalid runtime module configuration at index {0}, runtime module (name: '{1}', type: '{2}'), only one module of type '{3}' is allowed at index 0.", iRuntimeModule, moduleName, runtimeModule.Type.ToString(), RuntimeModuleType.Standalone.ToString());
                                return false;

                            default:
                                message = string.Format("Invalid runtime module configuration at index {0}, runtime module (name: '{1}', type: '{2}').", iRuntimeModule, moduleName, runtimeModule.Type.ToString());
                                return false;
                        }
                    }
                }
            }

            return true;
        }

        public static bool CheckRuntimeModuleName(string name, out string message, out string replacement)
        {
			// Each character that is not a letter or digit becomes '?', and the name is valid only
			// if nothing changed: "My Mod" gives replacement "My?Mod" and false. Non-ASCII letters
			// count as letters; message is always empty.
			char[] chars = name.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (char.IsLetterOrDigit(chars[i]))
				{
					continue;
				}

				chars[i] = '?';
			}

			message = string.Empty;
			replacement = new string(chars);
            return name == replacement;
        }

        /// <summary>
        /// Collects, in load order, the vanilla module matched by name and every module reporting
        /// ModifiesGameplay; a module matching both is added once.
        /// </summary>
        public string[] GetGameplayAffectingRuntimeModulesName(StaticString vanillaModuleName)
        {
            List<string> moduleNames = new List<string>();
            for (int i = 0; i < RuntimeModules.Count; i++)
            {
                RuntimeModule module = RuntimeModules[i];
                if (vanillaModuleName == module.Name || module.ModifiesGameplay)
                {
                    moduleNames.Add((string)module.Name);
                }
            }

            return moduleNames.ToArray();
        }

        internal IEnumerator Load(RuntimeModuleConfiguration[] configuration)
        {
            if (this.HasBeenLoaded)
            {
                Diagnostics.LogWarning("The runtime has already been loaded, ignoring the new configuration...");
                yield break;
            }

            // Captured before any plugin writes, so Unload can return the databases to this state.
            this.LastRevision = Databases.CurrentRevision;
			// Registry plugins import into a registry emptied here, so a previous load leaves no
			// entries behind.
			Runtime.Registry.Clear();

            yield return Coroutine_LoadConfiguration(configuration);
            yield return Coroutine_LoadModules();

            // Final commit after all modules; each module's plugins were already committed as that
            // module finished.
            Databases.Commit();   

			// Without a configured hash algorithm, HashBytes and HashKey stay unset.
			if (Databases.HashAlgorithm != null)
            {
                HashBytes = Databases.ComputeHash();
                if (HashBytes == null)
                {
                    Diagnostics.LogError("Invalid runtime hash.");
                    // A null or empty hash still yields a fixed non-empty key after the error is
                    // logged.
                    HashKey = "1NV4L1DRUNT1M3H4SH";
                }
                else if (HashBytes.Length == 0)
                {
                    Diagnostics.LogError("Invalid runtime hash.");
                    HashKey = "1NV4L1DRUNT1M3H4SH";
                }
                else
                {
                    HashKey = string.Empty;
                    for (int iByte = 0; iByte < HashBytes.Length; ++iByte)
                    {
                        HashKey += HashBytes[iByte].ToString("X2");
                    }
                    Diagnostics.Log("Runtime hash key = '{0}'.", HashKey);
                }
            }

            // Set only at the end, so a Load that throws midway leaves it false.
            this.HasBeenLoaded = true;
        }

        internal IEnumerator Unload()
        {
            // Runs each module's unload step in load order, then drops the list before rolling the
            // databases back.
            if (this.runtimeModules != null)
            {
                foreach (RuntimeModule runtimeModule in this.runtimeModules)
                {
                    yield return Coroutine_UnloadModule(runtimeModule);
                }

                this.runtimeModules = null;
            }

            if (this.LastRevision != -1)
            {
                Cyrotor.Unity.Framework.Databases.RollbackTo(this.LastRevision);
                this.LastRevision = -1;
            }

            this.HasBeenLoaded = false;
        }

		/// <summary>
		/// Being an iterator, these checks run only when the enumerator is first stepped, not when
		/// the method is called.
		/// </summary>
		IEnumerator Coroutine_LoadConfiguration(RuntimeModuleConfiguration[] configuration)
        {
            if (configuration == null)
            {
                throw new RuntimeException("Runtime configuration is null.");
            }

            if (configuration.Length == 0)
            {
                throw new RuntimeException("Runtime configuration is empty.");
            }

            this.Configuration = configuration;

            yield break;
        }

        /// <summary>
        /// The module joins runtimeModules only after all its plugins load; a plugin exception
        /// leaves it out.
        /// </summary>
        IEnumerator Coroutine_LoadModule(RuntimeModule runtimeModule)
        {
            Diagnostics.Log("Loading runtime module '{0}'...", runtimeModule.Name);

            yield return Coroutine_LoadModulePlugins(runtimeModule);

            this.runtimeModules.Add(runtimeModule);
        }

        IEnumerator Coroutine_LoadModuleDependencies(RuntimeModule runtimeModule)
        {
            yield break;
        }

        IEnumerator Coroutine_LoadModulePlugins(RuntimeModule runtimeModule)
        {
            if (runtimeModule.Plugins == null)
            {
                yield break;
            }

            DateTime startTime = DateTime.Now;
            Diagnostics.Progress.Clear();
            // Each plugin advances progress by 1/count: with 4 plugins, 0.25 each. An empty array
            // gives an infinite step that the loop never applies.
            float pluginProgressValue = 1.0f / runtimeModule.Plugins.Length;
            for (int i = 0; i < runtimeModule.Plugins.Length; ++i)
            {
                RuntimePlugin plugin = runtimeModule.Plugins[i];

                plugin.LoadPlugin(runtimeModule);

                Diagnostics.Progress.SetProgress(Diagnostics.Progress.Current + pluginProgressValue);

                // Yielding after each plugin lets a frame pass between plugins.
                yield return null;
            }

            Diagnostics.Progress.Clear();

            // Commits once per module, after its last plugin.
            Cyrotor.Unity.Framework.Databases.Commit();

            TimeSpan elapsedTime = DateTime.Now - startTime;
            Diagnostics.Log("Spent {0} second(s) loading the module plugins.", elapsedTime.TotalSeconds);
        }

        /// <summary>
        /// Modules load in configuration order; a blank name or a name missing from the database
        /// throws RuntimeException and stops the remaining modules.
        /// </summary>
        IEnumerator Coroutine_LoadModules()
        {
            if (this.Configuration == null)
            {
                throw new RuntimeException("Runtime configuration is null.");
            }

            if (this.Configuration.Length == 0)
            {
                throw new RuntimeException("Runtime configuration is empty.");
            }

            this.runtimeModules = new List<RuntimeModule>();

            IDatabase<RuntimeModule> runtimeModuleDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<RuntimeModule>(false);

            for (int iRuntime = 0; iRuntime < this.Configuration.Length; ++iRuntime)
            {
                RuntimeModuleConfiguration configuration = this.Configuration[iRuntime];

                if (configuration.ModuleName == StaticString.Empty)
                {
                    throw new RuntimeException("Runtime module name is null or empty.");
                }

                RuntimeModule module = null;
                if (!runtimeModuleDatabase.TryGetValue(configuration.ModuleName, out module))
                {
                    throw new RuntimeException("Failed to retrieve runtime module '" + configuration.ModuleName + "' from the database.");
                }

                yield return Coroutine_LoadModuleDependencies(module);
                yield return Coroutine_LoadModule(module);
            }
        }

        IEnumerator Coroutine_UnloadModule(RuntimeModule runtimeModule)
        {
            yield break;
        }

        #endregion Operations
    }
} // namespace Cyrotor.Unity.Runtime
