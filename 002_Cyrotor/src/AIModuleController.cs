/*
 * Loads AI plugin assemblies, wraps each loaded module in a proxy and wires every proxy's events
 * to the message controller. Loading is first tried in a separate domain and falls back to direct
 * loading when that throws. Initialize subscribes events and sets up communication interfaces for
 * all modules before initializing any of them. Release asks every module to release, waits until
 * all report released, then unsubscribes, disposes them and unloads the domain. MessageController
 * must be set before Initialize.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using System.Threading;
using Cyrotor.AI.Common;
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Loader;
using Flags = Cyrotor.Diagnostics.Flags;

public class AIModuleController
{
    #region Fields

    private Domain domain;

    private List<ModuleProxy> aiModules = new List<ModuleProxy>();

    #endregion

    #region Selectors

    public string Name { get; set; }

    public AIMessageController MessageController { get; set; }

    public List<ModuleProxy> AIModules { get { return this.aiModules; } }

    #endregion

    #region Methodes

    /// <summary>
    /// Any exception from loading, including the one for a null or empty path list, is logged and
    /// swallowed, so setup continues with whatever modules were added, possibly none.
    /// </summary>
    public void Initialize(string[] assembliesPaths)
    {
        try
        {
            this.LoadAIAssemblies(assembliesPaths);
        }
        catch (Exception exception)
        {
            Cyrotor.Diagnostics.LogException(Flags.AI, exception);
        }

        Cyrotor.Diagnostics.Log(Flags.AI, "Initialize AI modules communication interfaces.");

        // Handlers are attached before InitializeCommunicationInterface, so events raised during
        // setup reach the controller, and every module is wired before any module's Initialize
        // runs.
        for (int i = 0; i < this.aiModules.Count; i++)
        {
            ModuleProxy aiModule = this.aiModules[i];
            aiModule.DiagnosticsMessageLogged += new Cyrotor.AI.Common.IO.ModuleProxy.MessageLoggedEventHandler(this.MessageController.DiagnosticsMessageLogged);
            aiModule.PrismMessageSended += new ModuleProxy.MessagePrismEventHandler(this.MessageController.PrismMessageSended);
            aiModule.MessageReceived += new ModuleProxy.MessageReceivedEventHandler(this.MessageController.MessageReceived);
            aiModule.InitializeCommunicationInterface();
        }

        Cyrotor.Diagnostics.Log(Flags.AI, "Initialize AI modules.");

        for (int i = 0; i < this.aiModules.Count; i++)
        {
            this.aiModules[i].Initialize();
        }
    }

    public void Release()
    {
        Cyrotor.Diagnostics.Log(Flags.AI, "Release AI modules.");

        for (int i = 0; i < this.aiModules.Count; i++)
        {
            ModuleProxy aiModule = this.aiModules[i];
            aiModule.Release();
        }

        // Polls every 10 ms until all modules report IsReleased. The flag starts true on each pass
        // and is ANDed with every module, so a single unreleased module repeats the loop; there is
        // no timeout.
        bool shouldLoop = false;
        while (!shouldLoop)
        {
            shouldLoop = true;
            for (int i = 0; i < this.aiModules.Count; i++)
            {
                ModuleProxy aiModule = this.aiModules[i];
                shouldLoop &= aiModule.IsReleased;
            }

            Thread.Sleep(10);
        }

        Cyrotor.Diagnostics.Log(Flags.AI, "AI modules released");

        // Handlers are removed and modules disposed only after every module has reported released.
        for (int i = 0; i < this.aiModules.Count; i++)
        {
            ModuleProxy aiModule = this.aiModules[i];
            aiModule.MessageReceived -= new ModuleProxy.MessageReceivedEventHandler(this.MessageController.MessageReceived);
            aiModule.DiagnosticsMessageLogged -= new ModuleProxy.MessageLoggedEventHandler(this.MessageController.DiagnosticsMessageLogged);

            aiModule.Dispose();

        }

        Cyrotor.Diagnostics.Log(Flags.AI, "AI modules disposed");

        // The domain is unloaded last, and only if one was created.
        if (this.domain != null)
        {
            this.domain.Unload();
            Cyrotor.Diagnostics.Log(Flags.AI, "AI app domain unloaded");
        }
    }

    private void LoadAIAssemblies(string[] assembliesPaths)
    {
        // An empty array is treated like null and throws, which Initialize catches and logs.
        if (assembliesPaths == null || assembliesPaths.Length == 0)
        {
            throw new ArgumentNullException("assembliesPaths");
        }

        for (int i = 0; i < assembliesPaths.Length; i++)
        {
            // Version info is only logged; it does not affect which files load.
            FileVersionInfo aiModuleFileVersionInfo = FileVersionInfo.GetVersionInfo(assembliesPaths[i]);
            Cyrotor.Diagnostics.Log(Flags.AI, "Load AI plugin {0} v{1} from file {2}", aiModuleFileVersionInfo.FileDescription, aiModuleFileVersionInfo.ProductVersion, aiModuleFileVersionInfo.FileName);
        }

        Cyrotor.AI.Common.IO.Module[] modules = null;

        // A domain is created only on the first load; if one already exists, modules stays null
        // and nothing is added.
        if (this.domain == null)
        {
            try
            {
                // The domain is created with an empty permission list.
                IPermission[] permissions = new IPermission[0];

                Cyrotor.Diagnostics.Log(Flags.AI, "AI app domain created");
                this.domain = new Domain(this.Name, permissions);
                modules = this.domain.LoadAssemblies<Cyrotor.AI.Common.IO.Module>(assembliesPaths);
            }
            catch (Exception exception)
            {
                Cyrotor.Diagnostics.LogException(Flags.AI, exception);
                Cyrotor.Diagnostics.LogWarning(Flags.AI, "The initialization of the application domain failed, fallback to normal mode.");
                // The fallback loads the same paths without a separate domain.
                modules = Helpers.LoadAssemblies<Cyrotor.AI.Common.IO.Module>(assembliesPaths);
            }
        }

        if (modules != null)
        {
            for (int i = 0; i < modules.Length; ++i)
            {
                this.aiModules.Add(new ModuleProxy(modules[i]));
                Cyrotor.Diagnostics.Log(Flags.AI, "AI module '{0}' has been loaded.", modules[i].Name);
            }
        }
    }

    #endregion
}
