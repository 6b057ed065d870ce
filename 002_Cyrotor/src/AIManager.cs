/*
 * Hosts the game's AI as a framework manager. On startup it binds services and keeps one list of
 * validated AI plugin assembly paths per configuration. When the game service adds a game on an
 * instance with a game server, it builds an AI object from the list for the active configuration.
 * Most public calls forward to that AI, and they become no-ops or return defaults while no AI is
 * loaded or the releasing flag is set. Unloading runs the AI's Release on a separate thread that
 * is the only place currentAI goes back to null; Reload and Releasing poll that field. A second
 * group of methods reads laws, technologies, hero skills, quest actions, modules and simulation
 * descriptors into GainsSnapshot entries with category names and tags.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Text.RegularExpressions;
using System.Threading;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.IO;
using Cyrotor.Path;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.UI;

#endregion

// ReSharper disable CheckNamespace
public class AIManager : global::Cyrotor.Unity.Framework.Manager, IAIService, IAIClientService, Cyrotor.Unity.AI.IAILoaderService
{
    #region Constantes

    /// <summary>
    /// Shared limit for two waits: Releasing stops polling after this many seconds, and Update logs
    /// one error once an AI reporting the Releasing state has taken this long since
    /// releasingStartTime.
    /// </summary>
    private const float NumberOfSecondsToWaitForAIReleasing = 30f; // In seconds

    #endregion

    #region Static

    /// <summary>
    /// Matches one entry of a semicolon-separated list: optional leading whitespace, then a "type"
    /// group that starts with a letter or '*' and continues over letters, dots, '*', commas and
    /// spaces, then an optional ';'. On "A.B; C*" it yields two matches, with type "A.B" and then
    /// "C*". Because commas and spaces are in the character class, "A, B" is captured as a single
    /// match.
    /// </summary>
    public static readonly Regex GeneratorDeactivationRegex = new Regex(@"\s*(?<type>[A-Za-z*][A-Za-z\.*, ]*)(?:;|)");
    /// <summary>
    /// Prefix joined to the key names in Registers, so DeactivatedGenerators becomes
    /// "AI/DeactivatedGenerators".
    /// </summary>
    private static readonly StaticString RegistryPathPrefix = "AI/";
    /// <summary>
    /// Target property name that ComputeLawUpkeep looks for inside a law's upkeep descriptors.
    /// </summary>
    private static StaticString lawUpkeep = "LawUpkeep";

    #endregion

    #region Fields

    /// <summary>
    /// The single AI instance, or null. LoadAI sets it and only ReleaseAIAsync clears it, on its
    /// own thread, so other code polls this field to learn when a release has finished.
    /// </summary>
    private Cyrotor.Unity.AI.AI currentAI;
    /// <summary>
    /// Counter used to name each AI (AI0, AI1, ...). It rises only when an AI is actually built, so
    /// after one load and one reload the new instance is AI1.
    /// </summary>
    private int aiCount;
    /// <summary>
    /// One list of plugin assembly paths per Configuration value, indexed by the enum's integer
    /// value. BindServices creates one slot per enum name, so the indexing relies on the values
    /// running from 0 to the name count minus 1.
    /// </summary>
    private List<string>[] assembliesPathsByConfiguration;
    private IGameService gameService;
    private ISessionService sessionService;
    private IRuntimeService runtimeService;
    /// <summary>
    /// Client-side AI state, changed through ChangeAIClientState. UnloadCurrentAI resets it to None
    /// directly, and that reset raises no event.
    /// </summary>
    private AIClientState currentClientState = AIClientState.None;
    /// <summary>
    /// Set before the release thread starts and cleared by LoadAI. Every forwarding member checks
    /// it together with currentAI, so nothing here calls into an AI that is being released on
    /// another thread.
    /// </summary>
    private bool releasing;
    /// <summary>
    /// Written by ReleaseAIAsync when Release starts. Update reads it, and the release log takes
    /// its duration from it.
    /// </summary>
    private DateTime releasingStartTime;
    /// <summary>
    /// Keeps the slow-release error in Update to one log per loaded AI; LoadAI resets it.
    /// </summary>
    private bool errorAlreadyThrown;

    /// <summary>
    /// Empire improvement names that FillGains turns into a Capability gain. Any other improvement
    /// name adds no Capability entry.
    /// </summary>
    StaticString[] empireImprovements = {
        "EmpireImprovementDiplomacyBonus1",
        "EmpireImprovementDiplomacyBonus2",
        "EmpireImprovementDiplomacyBonus3",
        "EmpireImprovementBuyout",
        "EmpireImprovementCuriosityLevel1",
        "EmpireImprovementWormhole",
        "EmpireImprovementMarketplace1",
        "EmpireImprovementMarketplace2",
        "EmpireImprovementTroopTanks",
        "EmpireImprovementTroopPlanes",
        "EmpireImprovementInfluenceConversion",
    };

    /// <summary>
    /// Module family prefixes that FillModuleGain tries in this order, and the first hit wins.
    /// ShieldReload sits before Shield, so a family "ShieldReloadX" maps to ShieldReload, not to
    /// Shield.
    /// </summary>
    StaticString[] moduleFamilies = {
        "HullPlating",
        "Analyzer",
        "AntiCarrier",
        "AntiCrew",
        "Bait",
        "Colonization",
        "Crew",
        "DefenseMatrix",
        "EnergyEnhancer",
        "FleetEngine",
        "Engine",
        "Exploration",
        "FlotillaRepair",
        "FlotillaShield",
        "Jammer",
        "Journalist",
        "ProjectileEnhancer",
        "Recycling",
        "Repair",
        "RootCreation",
        "ShieldReload",
        "Shield",
        "Siege",
        "GrowthLogistics",
        "MothershipDust",
        "MothershipIndustry",
        "MothershipInfluence",
        "MothershipLifeforce",
        "MothershipScience",
        "Fighter",
        "Bomber",
        "SquadronDefenseEnhancer",
        "SquadronOffenseEnhancer",
        "FlakEnhancer",
        "FlakScrambler",
        "EMPShieldDefense",
        "EMPWeaponDefense",
        "BoardingDefense", 
    };

    #endregion

    #region Events

    /// <summary>
    /// Raised from ChangeAIClientState, and only when the state value actually changes.
    /// </summary>
    public event EventHandler<AIClientStateChangedEventArgs> CurrentClientStateChanged;

    /// <summary>
    /// Relays the loaded AI's own AIPlayerExecutionModeChanged with this manager as sender. The
    /// relay is attached in LoadAI and detached in UnloadCurrentAI.
    /// </summary>
    public event EventHandler<AIPlayerExecutionModeChangedEventArgs> AIPlayerExecutionModeChanged;

    #endregion

    #region Properties

    public AIState CurrentState
    {
        // Reports None while a release is under way, even though the AI object still exists until
        // its release thread ends.
        get { return this.currentAI != null && !this.releasing ? this.currentAI.CurrentState : (AIState)global::Cyrotor.AI.Common.AIState.None; }
    }

    public AIClientState CurrentClientState { get { return this.currentClientState; } }

    public Configuration Configuration
    {
        // Release is used when forced by preferences or when the database accessibility is above
        // Protected; otherwise Debug is used. This picks which registered assembly list LoadAI
        // uses.
        get
        {
            // In the AIManager, Application refers to the Cyrotor engine.
            return ((Cyrotor.Unity.Framework.Application.Preferences.ForceAIReleaseMode || Cyrotor.Unity.Framework.Application.Version.Accessibility > Cyrotor.Accessibility.Protected)
                   ? Configuration.Release
                   : Configuration.Debug);
        }
    }

    public bool IsAISynchronizationFinished
    {
        get
        {
            // With no AI, or during a release, this reports true, so a caller waiting for
            // synchronization sees it as finished.
            return (this.currentAI != null && !this.releasing) ? this.currentAI.IsAISynchronizationFinished : true;
        }
    }

    /// <summary>
    /// True from the moment Reload starts its thread until ReloadAIAsync finishes. It also makes
    /// Reload ignore calls made while a reload is running.
    /// </summary>
    public bool IsAICurrentlyReloading { get; private set; }

    #endregion

    #region Public methods

    /// <summary>
    /// Forwards to the AI. The call is ignored while no AI is loaded or the AI is being released.
    /// </summary>
    public void AskToFinishTheTurn()
    {
        if (this.currentAI == null || this.releasing)
        {
            return;
        }

        this.currentAI.AskToFinishTheTurn();
    }

    /// <summary>
    /// With no usable AI, the AI provider is marked as processed on the archive job without writing
    /// any data. Otherwise the AI saves itself into the archive.
    /// </summary>
    public void SaveInArchiveAsync(IArchiveJobData archiveJobData)
    {
        if (this.currentAI == null || this.releasing)
        {
            archiveJobData.UpdateProcessedProviders(ArchiveJob.DataProviders.AI);
            return;
        }

        this.currentAI.SaveInArchiveAsync(archiveJobData);
    }

    /// <summary>
    /// Builds the AI for a game. A preference and a command-line flag can each stop it before
    /// anything else, and an AI that is already loaded is left untouched with an error logged. The
    /// AI object is created only when the session exposes a game server. Without one, currentAI
    /// stays null, yet the player repository subscription at the end is still made.
    /// </summary>
    public void LoadAI(Game game)
    {
        if (Cyrotor.Unity.Framework.Application.Preferences.DeactivateAI)
        {
            Diagnostics.LogWarning("The AI is deactivated. Go to the Cyrotor -> Preferences menu to activate it.");
            return;
        }

        if (EndlessSpace2Application.CommandLineArguments.DisableAI)
        {
            Diagnostics.LogWarning("The AI is deactivated. Remove the --disable-ai argument in steam to activate it.");
            return;
        }

        if (this.currentAI != null)
        {
            Diagnostics.LogError("This is already an AI loaded ({0}).", this.currentAI.Name);
            return;
        }

        // Prepares for the new AI: clears the flag left by a previous unload and re-arms the
        // single slow-release error.
        this.releasing = false;
        this.errorAlreadyThrown = false;

        // The cast expects the session to be a Session. A null GameServer skips building the AI.
        IGameServer gameServer = (this.sessionService.Session as Session).GameServer;
        if (gameServer != null)
        {
            Configuration aiConfiguration = this.Configuration;
            Diagnostics.Log("Load AI{1} in {0} configuration.", aiConfiguration, this.aiCount);

            // The path list for the active configuration is copied to an array, so registrations
            // made later do not change what this AI loads. For example, with Configuration.Release
            // the list at index (int)Configuration.Release is used.
            global::System.Collections.Generic.List<string> assemblyPaths = this.assembliesPathsByConfiguration[(int)aiConfiguration];
            Cyrotor.Unity.AI.AI ai = new Cyrotor.Unity.AI.AI(string.Format("AI{0}", this.aiCount));
            ai.Load(assemblyPaths.ToArray(), gameServer, game);
            // Assigned only after Load returns. Until then the guarded members keep treating the
            // AI as absent.
            this.currentAI = ai;

            // Register AI Execution Mode changed event
            this.currentAI.AIPlayerExecutionModeChanged += this.OnAIPlayerExecutionModeChanged;

            // Advanced only after a successful build, so the next AI gets the next name.
            this.aiCount++;
        }

        // Changes reach the AI through PlayerRepositoryService_OnChange, which drops events while
        // no AI is usable.
        IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
        playerRepositoryService.OnChange += this.PlayerRepositoryService_OnChange;
    }

    /// <summary>
    /// Starts an asynchronous unload and returns at once. Order matters here: the repository
    /// subscription is removed, the client state is reset and the releasing flag is set before the
    /// thread starts, so no forwarding member reaches the AI while Release runs. currentAI becomes
    /// null only when ReleaseAIAsync finishes, and Releasing and ReloadAIAsync wait for that.
    /// </summary>
    public void UnloadCurrentAI()
    {
        if (this.currentAI == null)
        {
            return;
        }

        Diagnostics.Log("Start {0} releasing", this.currentAI.Name);

        // Null-checked here, unlike in LoadAI, so unloading goes ahead even without the repository
        // service.
        IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
        if (playerRepositoryService != null)
        {
            playerRepositoryService.OnChange -= this.PlayerRepositoryService_OnChange;
        }

        this.currentClientState = AIClientState.None;
        this.releasing = true;

        // Unregister AI Execution Mode changed event
        this.currentAI.AIPlayerExecutionModeChanged -= this.OnAIPlayerExecutionModeChanged;

        // The thread is named after the AI, e.g. "AI0 Releasing", and runs ReleaseAIAsync.
        Cyrotor.Threading.Thread thread = new Cyrotor.Threading.Thread(string.Format("{0} Releasing", this.currentAI.Name), this.ReleaseAIAsync);
        thread.Start();
    }

    /// <summary>
    /// Reloads on a worker thread. A call made while a reload is running returns at once, because
    /// the flag is set here, before the worker starts, and is cleared only by ReloadAIAsync.
    /// </summary>
    public void Reload()
    {
        if (this.IsAICurrentlyReloading)
        {
            return;
        }

        this.IsAICurrentlyReloading = true;
        Cyrotor.Threading.Thread reloadingThread = new Cyrotor.Threading.Thread("Reload AI", this.ReloadAIAsync);
        reloadingThread.Start();
    }

    /// <summary>
    /// Startup sequence, run as a coroutine. The path lists are created before the loader service
    /// is published, because RegisterAIAssemblyPath, which that service exposes, indexes into them.
    /// IAIService and IAIClientService are published only after the game and session services are
    /// bound, so those fields are already set when consumers reach this manager through either
    /// interface.
    /// </summary>
    public override IEnumerator BindServices()
    {
        // LowLatency is a process-wide garbage collector setting that asks the runtime to avoid
        // blocking full collections where it can.
        GCSettings.LatencyMode = GCLatencyMode.LowLatency;

        // One list per name in the Configuration enum, each starting empty.
        this.assembliesPathsByConfiguration = new List<string>[Enum.GetNames(typeof (Configuration)).Length];
        for (int i = 0; i < this.assembliesPathsByConfiguration.Length; i++)
        {
            this.assembliesPathsByConfiguration[i] = new List<string>();
        }

        // IRuntimeService is not bound at this point.
        yield return this.BindService<IRuntimeService>((IRuntimeService service) => { this.runtimeService = service; });
        // Subscribing right after the bind means any runtime unload seen from here on clears the
        // registered paths.
        this.runtimeService.RuntimeChange += this.RuntimeService_RuntimeChange;

        // Published before base.BindServices, so the loader interface is available while the rest
        // of the binding proceeds.
        Services.AddService<Cyrotor.Unity.AI.IAILoaderService>(this);

        yield return base.BindServices();

        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (assembly != null && assembly.FullName.Contains("Cyrotor.AI"))
            {
                // Logs the file version of every loaded assembly whose full name contains
                // "Cyrotor.AI".
                FileVersionInfo assemblyInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
                Diagnostics.Log("AI assembly {0} v{1} loaded", assemblyInfo.FileDescription, assemblyInfo.ProductVersion);
            }
        }

        // These fields must be set before the GameChange subscription below, because
        // GameService_GameChange calls LoadAI, which reads sessionService.
        yield return this.BindService<IGameService>((IGameService service) => { this.gameService = service; });
        yield return this.BindService<ISessionService>((ISessionService service) => { this.sessionService = service; });
        // The URI service is awaited but not stored.
        yield return this.BindService<IUriService>();

        this.gameService.GameChange += this.GameService_GameChange;

        // The public AI interfaces are published last, once every field above has been bound.
        Services.AddService<IAIService>(this);
        Services.AddService<IAIClientService>(this);
    }

    /// <summary>
    /// Unlike the other forwarders, this throws instead of returning a default when no usable AI
    /// exists, so callers should ask only on an instance that has loaded one.
    /// </summary>
    public global::Cyrotor.AI.Common.AIPlayerExecutionMode GetAIPlayerExecutionMode(Int32 empireIndex)
    {
        if (this.currentAI == null || this.releasing)
        {
            throw new Exception("There is no active AI, you are problably not on the server instance.");
        }

        return this.currentAI.GetAIPlayerExecutionMode(empireIndex);
    }

    /// <summary>
    /// Lock and unlock are forwarded as separate calls. Nothing here counts or pairs them, and both
    /// are dropped while no AI is usable.
    /// </summary>
    public void LockAICurrentState()
    {
        if (this.currentAI == null || this.releasing)
        {
            return;
        }

        this.currentAI.LockCurrentState();
    }

    public void UnlockAICurrentState()
    {
        if (this.currentAI == null || this.releasing)
        {
            return;
        }

        this.currentAI.UnlockCurrentState();
    }

    /// <summary>
    /// Stores the new state first, then logs and raises CurrentClientStateChanged only if the state
    /// differs from the old one. A handler exception is logged and swallowed, so the stored state
    /// stands, but handlers later in the invocation list are not reached.
    /// </summary>
    public void ChangeAIClientState(AIClientState newState)
    {
        AIClientState oldState = this.currentClientState;

        this.currentClientState = newState;

        if (oldState != this.currentClientState)
        {
            Diagnostics.Log("Change AI client state from {0} to {1}.", oldState, this.currentClientState);

            try
            {
                if (this.CurrentClientStateChanged != null)
                {
                    this.CurrentClientStateChanged(this, new AIClientStateChangedEventArgs(oldState, this.currentClientState));
                }
            }
            catch (Exception exception)
            {
                Diagnostics.LogException(exception);
            }
        }
    }

    /// <summary>
    /// Test hook that posts a message straight to the AI through PostToENFERModule. With no usable
    /// AI it only logs a warning.
    /// </summary>
    public void TestOnly_PostToAI(global::Cyrotor.AI.Common.IO.Message message)
    {
        if (this.currentAI == null || this.releasing)
        {
            Diagnostics.LogWarning("There is no AI loaded.");
            return;
        }

        this.currentAI.PostToENFERModule(message);
    }

    /// <summary>
    /// Validates and stores one plugin path for a configuration. The cheap checks run first, in
    /// order: the path is non-empty, the file exists, the extension is exactly ".dll" (the
    /// comparison is case-sensitive, so ".DLL" fails), and the path is not already in that
    /// configuration's list. Each failure logs and returns false. Then the validator checks the
    /// assembly's types against the allow-list below, and the path is added only when every result
    /// passes the check in the loop.
    /// </summary>
    public bool RegisterAIAssemblyPath(Configuration configuration, string assemblyPath)
    {
        if (string.IsNullOrEmpty(assemblyPath))
        {
            Diagnostics.LogError("Invalid empty assembly path {0}.", assemblyPath);
            return false;
        }

        if (!File.Exists(assemblyPath))
        {
            Diagnostics.LogError("Invalid assembly path {0}. The assembly does not exists.", assemblyPath);
            return false;
        }

        if (System.IO.Path.GetExtension(assemblyPath) != ".dll")
        {
            Diagnostics.LogError("Invalid assembly path extension {0}.", assemblyPath);
            return false;
        }

        List<string> assemblies = this.assembliesPathsByConfiguration[(int)configuration];
        if (assemblies.Contains(assemblyPath))
        {
            Diagnostics.LogError("Assembly {0} is already registered.", assemblyPath);
            return false;
        }

        var assemblyValidator = new Cyrotor.Core.AssemblyValidator();
        assemblyValidator.LoadAssembliesFromFolder(assemblyPath);

        // Type-name patterns handed to ValidateAssemblies as the allow-list; the second argument
        // passed with them is null.
        var allowedTypesLikes = new List<string>()
        {
            "System.String",
            "System.Type",

            "System.Collections.*",
            "System.Math.*",
            "System.Random",

            // Assembly info + Force.DeepCloner
            "System.Reflection.AssemblyTitleAttribute",
            "System.Reflection.AssemblyDescriptionAttribute",
            "System.Reflection.AssemblyConfigurationAttribute",
            "System.Reflection.AssemblyCompanyAttribute",
            "System.Reflection.AssemblyProductAttribute",
            "System.Reflection.AssemblyCopyrightAttribute",
            "System.Reflection.AssemblyTrademarkAttribute",
            "System.Reflection.AssemblyCultureAttribute",
            "System.Reflection.AssemblyVersionAttribute",
            "System.Reflection.AssemblyFileVersionAttribute",
            "System.Runtime.CompilerServices.CompilationRelaxationsAttribute",
            "System.Runtime.CompilerServices.RuntimeCompatibilityAttribute",
            "System.Runtime.InteropServices.ComVisibleAttribute",
            "System.Runtime.InteropServices.GuidAttribute",
            "System.RuntimeTypeHandle",
            "System.Diagnostics.DebuggableAttribute",

            "System.IDisposable",

            "Cyrotor.AI.Common.DataStructure.*",
            "Cyrotor.AI.Common.IO.Messages.*",
            "Cyrotor.AI.Core.*"
        };

        List<Cyrotor.Core.AssemblyValidator.ValidationResult> validationResults = assemblyValidator.ValidateAssemblies(allowedTypesLikes, null);

        // Starts true and is cleared by any failing result, so one bad assembly blocks
        // registration of the path.
        bool allAssembliesAreValid = true;
        for (int i = 0; i < validationResults.Count; i++)
        {
            var validationResult = validationResults[i];
            // Validation failures only reject paths that do not start with
            // Cyrotor.Unity.Framework.Path.FullPath. An assembly under that root is registered
            // even when the validator reports disallowed types.
            if (!validationResult.IsValid && !assemblyPath.StartsWith(Cyrotor.Unity.Framework.Path.FullPath))
            {
                // Logs the assembly name, the count of disallowed types and the path, then each
                // disallowed type on its own line.
                Diagnostics.LogError("INVALID assembly: " + validationResult.AssemblyName + "(" + validationResult.InvalidTypes.Count + ")" + assemblyPath);
                for (int invalidTypeIndex = 0; invalidTypeIndex < validationResult.InvalidTypes.Count; invalidTypeIndex++)
                {
                    string invalidType = validationResult.InvalidTypes[invalidTypeIndex];
                    Diagnostics.LogError("Type not allowed: " + invalidType);
                }
                allAssembliesAreValid = false;
            }
        }

        if (allAssembliesAreValid)
        {
            // Version info is read from the file itself for the log. The path then joins the list
            // that LoadAI copies from.
            FileVersionInfo assemblyInfo = FileVersionInfo.GetVersionInfo(assemblyPath);
            Diagnostics.Log("Register AI plugin {0} v{1} in {2} configuration from file {3}", assemblyInfo.FileDescription, assemblyInfo.ProductVersion, configuration, assemblyInfo.FileName);
            assemblies.Add(assemblyPath);
        }

        return true;
    }

    #endregion

    #region Protected

    /// <summary>
    /// Shutdown. It starts the unload if an AI exists, then blocks the calling thread until
    /// ReleaseAIAsync clears currentAI or the time limit passes. On timeout it logs an error and
    /// carries on. The service subscriptions are removed after that wait, and base.Releasing runs
    /// last.
    /// </summary>
    protected override void Releasing()
    {
        if (this.currentAI != null)
        {
            this.UnloadCurrentAI();
        }

        // The deadline is computed once, NumberOfSecondsToWaitForAIReleasing (30) seconds after
        // now.
        DateTime timeOut = DateTime.Now.AddSeconds(NumberOfSecondsToWaitForAIReleasing);

        while (this.currentAI != null)
        {
            if (DateTime.Now > timeOut)
            {
                Diagnostics.LogError("Can't release AI manager correctly. The AI is not released.");
                break;
            }

            // Sleeping 10 ms between checks keeps this wait from spinning while the release thread
            // works.
            Thread.Sleep(10);
        }

        this.gameService.GameChange -= this.GameService_GameChange;

        this.runtimeService.RuntimeChange -= this.RuntimeService_RuntimeChange;

        base.Releasing();
    }

    #endregion

    #region Event handlers

    private void RuntimeService_RuntimeChange(object sender, RuntimeChangeEventArgs e)
    {
        // A runtime unload clears the paths for every configuration; the next runtime's AI plugins
        // register theirs. An AI that is already loaded keeps running with the assemblies it loaded.
        if (e.Action == RuntimeChangeAction.Unload)
        {
            Diagnostics.Log("Unregister all AI assemblies.");
            for (int i = 0; i < this.assembliesPathsByConfiguration.Length; i++)
            {
                this.assembliesPathsByConfiguration[i].Clear();
            }
        }
    }

    /// <summary>
    /// Only an added game triggers LoadAI. Replace and Remove do nothing here, so an AI stays
    /// loaded until UnloadCurrentAI runs or the manager releases.
    /// </summary>
    private void GameService_GameChange(object sender, GameChangeEventArgs eventArgs)
    {
        switch (eventArgs.Action)
        {
            case GameChangeAction.Add:
                this.LoadAI(eventArgs.Game as Game);
                break;
            case GameChangeAction.Replace:
            case GameChangeAction.Remove:
                break;
        }
    }

    /// <summary>
    /// Forwards repository changes to the AI, dropping them while no AI is usable.
    /// </summary>
    private void PlayerRepositoryService_OnChange(object sender, PlayerRepositoryChangeEventArgs eventArgs)
    {
        if (this.currentAI == null || this.releasing)
        {
            return;
        }

        this.currentAI.PlayerRepositoryService_OnChange(eventArgs);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Advances the AI one step when one is usable. If the AI itself reports the Releasing state,
    /// the time since releasingStartTime is compared with the release limit, and a single error is
    /// logged once that limit is reached.
    /// </summary>
    private void Update()
    {
        if (this.currentAI == null || this.releasing)
        {
            return;
        }

        this.currentAI.Update();

        if (this.currentAI.CurrentState == AIState.Releasing)
        {
            TimeSpan elapsedTime = DateTime.Now - this.releasingStartTime;
            if (elapsedTime >= TimeSpan.FromSeconds(NumberOfSecondsToWaitForAIReleasing) && !this.errorAlreadyThrown)
            {
                this.errorAlreadyThrown = true;
                Diagnostics.LogError(string.Format("{0} take to long to be released", this.currentAI.Name));
            }
        }
    }

    /// <summary>
    /// Runs on the thread started by UnloadCurrentAI. It records the start time, blocks in Release,
    /// logs the duration in milliseconds, and clears currentAI last; Releasing and ReloadAIAsync
    /// poll for that null. If Release throws, currentAI stays set.
    /// </summary>
    private void ReleaseAIAsync(object parameter)
    {
        this.releasingStartTime = DateTime.Now;
        this.currentAI.Release();

        double elapsedTime = (DateTime.Now - this.releasingStartTime).TotalMilliseconds;
        // For example, an elapsed time of 1234.5 ms is logged as "AI0 has been released in
        // 1234.5ms".
        Diagnostics.Log(string.Format("{0} has been released in {1}ms", this.currentAI.Name, elapsedTime));

        this.currentAI = null;
    }

    /// <summary>
    /// Re-raises the AI's event with this manager as sender and the event args unchanged. Nothing
    /// is raised if no one has subscribed.
    /// </summary>
    private void OnAIPlayerExecutionModeChanged(object sender, AIPlayerExecutionModeChangedEventArgs e)
    {
        if (this.AIPlayerExecutionModeChanged != null)
        {
            this.AIPlayerExecutionModeChanged(this, e);
        }
    }

    /// <summary>
    /// Body of the reload thread. With no game there is nothing to reload, so it only clears the
    /// flag. Otherwise it unloads and waits in 100 ms steps for the release thread to clear
    /// currentAI. It then loads the AI for the same game and waits in 100 ms steps for the new AI
    /// to reach Running before clearing the flag. LoadAI can leave currentAI null, for example when
    /// the AI is deactivated or there is no game server, and the flag is cleared in that case too.
    /// None of these waits has a time limit.
    /// </summary>
    private void ReloadAIAsync()
    {
        if (this.gameService == null || this.gameService.Game == null)
        {
            this.IsAICurrentlyReloading = false;
            return;
        }

        // Release current AI
        this.UnloadCurrentAI();

        while (this.currentAI != null)
        {
            Thread.Sleep(100);
        }

        // Reload AI for current game
        this.LoadAI(this.gameService.Game as Game);

        if (this.currentAI == null)
        {
            this.IsAICurrentlyReloading = false;
            return;
        }

        // Reload is only finish when IsRunning is true otherwise IsAICurrentlyReloading will false instantly.
        while (this.currentAI.CurrentState != AIState.Running)
        {
            Thread.Sleep(100);
        }

        this.IsAICurrentlyReloading = false;
    }

    #endregion

    #region IAIService

    /// <summary>
    /// Builds or extends a snapshot. FillGains reads the generic sources first: listed improvement
    /// names, AI gain providers and descriptor providers. The type-specific sources follow: unlocks
    /// and descriptors for a technology, descriptors of each law effect, and descriptors of every
    /// hero skill level. An element that matches several of these casts contributes from each of
    /// them. Passing an existing snapshot adds to it, while null starts a new one.
    /// </summary>
    public global::Cyrotor.AI.Common.DataStructure.GainsSnapshot ComputeGains(object elementToEvaluate, global::Cyrotor.AI.Common.DataStructure.GainsSnapshot gains = null)
    {
        if (gains == null)
        {
            gains = new global::Cyrotor.AI.Common.DataStructure.GainsSnapshot();
        }

        this.FillGains(elementToEvaluate, ref gains);

        ScienceConstructibleElement scienceConstructibleElement = elementToEvaluate as ScienceConstructibleElement;
        if (scienceConstructibleElement != null)
        {
            FillScienceUnlocksGains(scienceConstructibleElement, ref gains);
        }

        LawDefinition lawDefinition = elementToEvaluate as LawDefinition;
        if (lawDefinition != null)
        {
            // Each law effect is read as a descriptor provider, adding its descriptors to the same
            // snapshot.
            foreach (LawEffectSimulation lawEffectSimulation in lawDefinition.LawEffects)
            {
                this.FillGainsFromDescriptors(lawEffectSimulation, ref gains);
            }
        }

        HeroSkillDefinition heroSkillDefinition = elementToEvaluate as HeroSkillDefinition;
        if (heroSkillDefinition != null)
        {
            for (int i = 0; i < heroSkillDefinition.SkillLevels.Length; i++)
            {
                HeroSkillDefinition.HeroSkillLevelDefinition skillLevelDefinition = heroSkillDefinition.SkillLevels[i];
                this.FillGainsFromDescriptors(skillLevelDefinition, ref gains);
            }
        }

        return gains;
    }

    /// <summary>
    /// Finds the law's upkeep value. Among descriptors of the upkeep type, it looks for a binary
    /// modifier that targets LawUpkeep and has a float left value, and takes that value. The break
    /// leaves only the modifier loop, so a later upkeep descriptor with a match replaces the value.
    /// With no match the result is 0. Example: one upkeep descriptor holding a binary LawUpkeep
    /// modifier with left value 2.5 gives 2.5.
    /// </summary>
    public float ComputeLawUpkeep(LawDefinition lawDefinition)
    {
        float result = 0;
        for (int i = 0; i < lawDefinition.Descriptors.Length; i++)
        {
            var descriptor = lawDefinition.Descriptors[i];
            if (descriptor.Type != LawDefinition.LawUpkeepDescriptorType)
            {
                continue;
            }

            if (descriptor.SimulationModifierDescriptors == null)
            {
                continue;
            }

            for (int j = 0; j < descriptor.SimulationModifierDescriptors.Length; j++)
            {
                var modifier = descriptor.SimulationModifierDescriptors[j];
                if (modifier.TargetPropertyName != lawUpkeep)
                {
                    continue;
                }

                var binarySimulationModifierDescriptor = modifier as BinarySimulationModifierDescriptor;
                if (binarySimulationModifierDescriptor == null)
                {
                    continue;
                }

                if (binarySimulationModifierDescriptor.IsLeftValueFloat)
                {
                    result = binarySimulationModifierDescriptor.LeftValueAsFloat;
                    break;
                }
                
            }
        }

        return result;
    }

    /// <summary>
    /// Computes gains for one quest action into a new snapshot on each call. An ApplyDescriptor
    /// action looks up its descriptor by name in the SimulationDescriptor database and extracts it.
    /// An ApplyQuestEffect action is read only when its effect adds descriptors. Fleet experience
    /// and fleet healing both add a ShipPowerGain entry.
    /// </summary>
    public global::Cyrotor.AI.Common.DataStructure.GainsSnapshot ComputeQuestGains(QuestActionDescription questAction)
    {
        var gains = new global::Cyrotor.AI.Common.DataStructure.GainsSnapshot();
        var simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();

        var addDescriptorActionDescription = questAction as QuestActionDescription_ApplyDescriptor;
        if (addDescriptorActionDescription != null)
        {
            // The descriptor returned for the action's name is passed straight on to extraction.
            var simulationDescriptor = simulationDescriptorDatabase.GetValue(addDescriptorActionDescription.DescriptorName);
            this.ExtractGainsFromDescriptor(gains, simulationDescriptor);
        }

        var addEffectActionDescription = questAction as QuestActionDescription_ApplyQuestEffect;
        if (addEffectActionDescription != null)
        {
            var addDescriptorsEffectDefinition = addEffectActionDescription.EffectDefinition as QuestEffectAddDescriptorsDefinition;
            if (addDescriptorsEffectDefinition != null)
            {
                this.TryExtractGainsFromDescriptor(gains, addDescriptorsEffectDefinition.Descriptors);
            }
        }

        if (questAction is QuestActionDescription_AddExperienceToFleets)
        {
            gains.Add("ShipPowerGain", false, null, true);
        }

        if (questAction is QuestActionDescription_HealFleets)
        {
            gains.Add("ShipPowerGain", false, null, true);
        }

        if (questAction is QuestActionDescription_SpawnFleet)
        {
        }

        if (questAction is QuestActionDescription_SpawnHero)
        {
        }

        if (questAction is QuestActionDescription_TriggerPopulationEvent)
        {
        }

        if (questAction is QuestActionDescription_UnlockTechnology)
        {
        }

        return gains;
    }

    /// <summary>
    /// Adds a ModuleGain entry for one module. For a weapon module the type is its weapon type.
    /// Otherwise it is the first entry of moduleFamilies that either starts the module's family or
    /// appears right after a five-character prefix, as in "QuestRepair", where "Repair" is found at
    /// index 5. The first cost that is not SystemProduction names the resource tag. A level 2
    /// Shield module costing production and resource R gives tags ["2", "Shield", "R"], while one
    /// costing only production gives ["2", "Shield"].
    /// </summary>
    private void FillModuleGain(ModuleDefinition moduleDefinition, ref global::Cyrotor.AI.Common.DataStructure.GainsSnapshot gains)
    {
        string moduleType = string.Empty;
        WeaponModuleDefinition weaponModuleDefinition = moduleDefinition as WeaponModuleDefinition;

        if (weaponModuleDefinition != null)
        {
            moduleType = weaponModuleDefinition.Type.ToString();
        }
        else
        {
            string moduleFamily = (string)moduleDefinition.Family;

            for (int index = 0; index < moduleFamilies.Length; index++)
            {
                string family = (string)moduleFamilies[index];
                if (moduleFamily.StartsWith(family) || moduleFamily.IndexOf(family) == "Quest".Length)
                {
                    moduleType = family;
                    break;
                }
            }
        }

        // Nothing is added when no family matches, and the error names the module.
        if (string.IsNullOrEmpty(moduleType))
        {
            Diagnostics.LogError("Can't find module type for {0} please contact AI guy", moduleDefinition.Name);
            return;
        }

        if (gains.HasGain("ModuleGain", moduleType))
        {
            // already filled
            return;
        }

        string resource = string.Empty;
        for (int index = 0; index < moduleDefinition.Costs.Length; index++)
        {
            if (moduleDefinition.Costs[index].ResourceName != DepartmentOfTheTreasury.Resources.SystemProduction)
            {
                resource = (string)moduleDefinition.Costs[index].ResourceName;
                break;
            }
        }

        string level = moduleDefinition.Level.ToString();
        if (!string.IsNullOrEmpty(resource))
        {
            gains.Add("ModuleGain", false, new string[] { level, moduleType, resource }, true);
        }
        else
        {
            // default module
            gains.Add("ModuleGain", false, new string[] { level, moduleType }, true);
        }
    }

    /// <summary>
    /// Shared first pass, used by ComputeGains and for unlocked elements. A listed empire
    /// improvement adds a Capability tagged with its name, an IAIGainProvider contributes its
    /// declared gains, and an IDescriptorEffectProvider contributes its descriptors. The checks are
    /// independent, so one element can hit all three.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Gendarme.Rules.Maintainability", "VariableNamesShouldNotMatchFieldNamesRule")]
    private void FillGains(object element, ref global::Cyrotor.AI.Common.DataStructure.GainsSnapshot gains)
    {
        EmpireImprovementDefinition empireImprovementDefinition = element as EmpireImprovementDefinition;
        if (empireImprovementDefinition != null)
        {
            if (Array.IndexOf(this.empireImprovements, empireImprovementDefinition.Name) >= 0)
            {
                gains.Add("Capability", false, new string[] { (string)empireImprovementDefinition.Name }, true);
            }
        }

        IAIGainProvider aiGainProvider = element as IAIGainProvider;
        if (aiGainProvider != null)
        {
            FillGainsFromProvider(aiGainProvider, ref gains);
        }

        IDescriptorEffectProvider descriptorEffectProvider = element as IDescriptorEffectProvider;
        if (descriptorEffectProvider != null)
        {
            FillGainsFromDescriptors(descriptorEffectProvider, ref gains);
        }
    }

    /// <summary>
    /// Copies each declared AIGain as it stands, with its inverted flag, and uses an empty tag
    /// array when the gain has none. The last argument is false here, unlike the entries derived
    /// from descriptors. A null provider throws, and a null gain list adds nothing.
    /// </summary>
    private void FillGainsFromProvider(IAIGainProvider aiGainProvider, ref global::Cyrotor.AI.Common.DataStructure.GainsSnapshot gains)
    {
        if (aiGainProvider == null)
        {
            throw new System.ArgumentNullException("aiGainProvider");
        }

        if (aiGainProvider.AIGains != null)
        {
            foreach (AIGain aiGain in aiGainProvider.AIGains)
            {
                gains.Add(aiGain.RessourceName, aiGain.Inverted, aiGain.Tags ?? new string[0], false);
            }
        }
    }

    /// <summary>
    /// A null descriptor list is skipped. Otherwise each descriptor goes through
    /// ExtractGainsFromDescriptor.
    /// </summary>
    private void FillGainsFromDescriptors(IDescriptorEffectProvider descriptorEffectProvider, ref global::Cyrotor.AI.Common.DataStructure.GainsSnapshot gains)
    {
        var descriptors = descriptorEffectProvider.GetDescriptors();

        if (descriptors == null)
        {
            return;
        }

        TryExtractGainsFromDescriptor(gains, descriptors);
    }

    /// <summary>
    /// Reads what a technology unlocks, then the technology's own descriptors. Hull unlocks are
    /// skipped. Laws, terraformations, recipe slots and encounter plays each add their gain once,
    /// however many of them are unlocked. Colonizations are gathered by planet type into one
    /// ColonizationGain, and modules go to FillModuleGain. Any other element goes through
    /// FillGains.
    /// </summary>
    private void FillScienceUnlocksGains(ScienceConstructibleElement scienceElement, ref global::Cyrotor.AI.Common.DataStructure.GainsSnapshot gains)
    {
        IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>();
        // Distinct planet types in first-seen order. For example, two unlocks for one type plus
        // one unlock for another give a two-entry tag list.
        List<string> colonizationType = new List<string>();

        List<ScienceConstructibleElement.Unlockable> unlockables = scienceElement.GetUnlocksByTechnology();
        if (unlockables != null)
        {
            for (int index = 0; index < unlockables.Count; index++)
            {
                UnlockDatatableElement unlockedConstructibleElement = unlockables[index].Element;

                // Hull in FillBuildingGain done for AI Module generations
                if (unlockedConstructibleElement is HullDefinition)
                {
                    continue;
                }

                if (unlockedConstructibleElement is LawDefinition)
                {
                    // count of law
                    if (!gains.HasGain("LawGain"))
                    {
                        gains.Add("LawGain", false, null, true);
                    }

                    continue;
                }

                if (unlockedConstructibleElement is PlanetTerraformationDefinition)
                {
                    if (!gains.HasGain("TerraformationGain"))
                    {
                        gains.Add("TerraformationGain", false, null, true);
                    }

                    continue;
                }

                PlanetColonizationConstructibleElement planetColonizationConstructibleElement = unlockedConstructibleElement as PlanetColonizationConstructibleElement;
                if (planetColonizationConstructibleElement != null)
                {
                    if (!colonizationType.Contains((string)planetColonizationConstructibleElement.PlanetType))
                    {
                        colonizationType.Add((string)planetColonizationConstructibleElement.PlanetType);
                    }

                    continue;
                }

                if (unlockedConstructibleElement is RecipeSlotDefinition)
                {
                    // count of recipe discovery
                    if (!gains.HasGain("RecipeSlotGain"))
                    {
                        gains.Add("RecipeSlotGain", false, null, true);
                    }
                    continue;
                }

                if (unlockedConstructibleElement is EncounterPlayDefinition)
                {
                    if (!gains.HasGain("PlayGain"))
                    {
                        gains.Add("PlayGain", false, null, true);
                    }
                    continue;
                }


                if (unlockedConstructibleElement is ModuleDefinition)
                {
                    this.FillModuleGain(unlockedConstructibleElement as ModuleDefinition, ref gains);
                    continue;
                }

                this.FillGains(unlockedConstructibleElement, ref gains);
            }
        }

        // Added only if the snapshot has no ColonizationGain yet, so the types from a second
        // technology evaluated into the same snapshot are not merged in.
        if (colonizationType.Count > 0)
        {
            if (!gains.HasGain("ColonizationGain"))
            {
                gains.Add("ColonizationGain", false, colonizationType.ToArray(), true);
            }
        }

        if (scienceElement.Descriptors == null)
        {
            return;
        }

        // Hull technologies become Capability entries cut to the prefix plus one character.
        // "TechnologyHull" has 14 characters, so "TechnologyHullX2" yields "TechnologyHullX". The
        // ImproveHull branch cuts the same way after 21 characters. Each resulting name is added
        // only once.
        foreach (SimulationDescriptor descriptor in scienceElement.Descriptors)
        {
            string result = (string)descriptor.Name;

            if (result.StartsWith("TechnologyHull"))
            {
                result = result.Substring(0, "TechnologyHull".Length + 1);
                if (!gains.HasCapability(result))
                {
                    gains.Add("Capability", false, new string[] { result }, true);
                }
            }
            else if (result.StartsWith("TechnologyImproveHull"))
            {
                result = result.Substring(0, "TechnologyImproveHull".Length + 1);
                if (!gains.HasCapability(result))
                {
                    gains.Add("Capability", false, new string[] { result }, true);
                }
            }
        }
    }

    /// <summary>
    /// Extracts every descriptor into the snapshot. The result reports whether the snapshot holds
    /// any gain at all, including entries added before this call, not only those that came from
    /// these descriptors.
    /// </summary>
    private bool TryExtractGainsFromDescriptor(global::Cyrotor.AI.Common.DataStructure.GainsSnapshot gains, IEnumerable<SimulationDescriptor> descriptors)
    {
        foreach (SimulationDescriptor descriptor in descriptors)
        {
            this.ExtractGainsFromDescriptor(gains, descriptor);
        }

        return (gains.Gains.Count != 0);
    }

    /// <summary>
    /// Turns one descriptor into gain entries. Two name prefixes end the method early. A strategic
    /// empire improvement adds StrategicUnlockGain tagged with the name minus "EmpireImprovement",
    /// so "EmpireImprovementStrategicX" gives "StrategicX". A free-movement improvement adds
    /// FreeMovementGain. Otherwise, each modifier that is not a plain Add and whose target property
    /// maps to a category adds one entry. Its tags come from its path, its target property, its
    /// operation and, for binary modifiers, its right operand.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Gendarme.Rules.Performance", "AvoidMethodWithHighCyclomaticComplexityRule")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Gendarme.Rules.Maintainability", "AvoidNestingMethodWithHighCyclomaticComplexityRule")]
    private void ExtractGainsFromDescriptor(global::Cyrotor.AI.Common.DataStructure.GainsSnapshot gains, SimulationDescriptor descriptor)
    {
        if (descriptor.XmlSerializableName.StartsWith("EmpireImprovementStrategic"))
        {
            string strategic = descriptor.XmlSerializableName.Substring("EmpireImprovement".Length);
            gains.Add("StrategicUnlockGain", false, new string[] { strategic }, true);
            return;
        }

        if (descriptor.XmlSerializableName.StartsWith("EmpireImprovementFreeMovement"))
        {
            gains.Add("FreeMovementGain", false, null, true);
            return;
        }

        // A descriptor without modifiers contributes nothing beyond the two prefix cases above.
        if (descriptor.SimulationModifierDescriptors == null)
        {
            return;
        }

        for (int i = 0; i < descriptor.SimulationModifierDescriptors.Length; i++)
        {
            SimulationModifierDescriptor simulationModifierDescriptor = descriptor.SimulationModifierDescriptors[i];

            // To see cost of unlocks
            if (simulationModifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.Add)
            {
                continue;
            }

            // An unmapped property returns null and the modifier is skipped.
            string gainCategoryName = this.GetTargetGainFromProperty(simulationModifierDescriptor.TargetPropertyName);
            if (gainCategoryName != null)
            {
                bool isInverted = false;
                List<string> tags = new List<string>();

                // Count modifiers take tags from the path they count over, and other modifiers
                // from their own path. Counting over colonized, then populated, star systems marks
                // the gain as per population type.
                CountSimulationModifierDescriptor countSimulationModifesDescription = simulationModifierDescriptor as CountSimulationModifierDescriptor;
                if (countSimulationModifesDescription != null)
                {
                    this.CheckPath(countSimulationModifesDescription.CountPath, tags);
                    if (countSimulationModifesDescription.XmlSerializableCountPath == "ClassColonizedStarSystem/ClassPopulationStarSystem")
                    {
                        tags.Add("PerPopType");
                    }
                }
                else
                {
                    this.CheckPath(simulationModifierDescriptor.Path, tags);
                }


                // Tags that come from the target property. ShipProductionCostReduction also has
                // its inversion flipped below.
                if (simulationModifierDescriptor.TargetPropertyName.ToString().Contains("PlanetRaw"))
                {
                    tags.Add("PerPop");
                }
                else if (simulationModifierDescriptor.TargetPropertyName == SimulationProperties.StarSystem.OverPopulationPenaltiesReduction)
                {
                    tags.Add("PerPop");
                }
                else if (simulationModifierDescriptor.TargetPropertyName == "ShipProductionCostReduction")
                {
                    tags.Add("ShipOnly");
                }

                // Inversion by operation: Multiply and AddFactor add a Percent tag and invert when
                // the value is negative, Override always inverts, Substract inverts on a negative
                // value, and any other operation leaves the flag false.
                if (simulationModifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.Multiply ||
                    simulationModifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.AddFactor)
                {
                    tags.Add("Percent");
                    isInverted = this.IsValueNegative(simulationModifierDescriptor);
                }
                else if (simulationModifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.Override)
                {
                    isInverted = true;
                }
                else if (simulationModifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.Substract)
                {
                    isInverted = this.IsValueNegative(simulationModifierDescriptor);
                }

                // Cost and penalty targets flip the flag set above. Example: a Multiply on
                // SystemMoneyUpkeep with value -0.1 first gives isInverted true, and this line
                // turns it to false.
                if (simulationModifierDescriptor.TargetPropertyName == SimulationProperties.StarSystem.SystemMoneyUpkeep || simulationModifierDescriptor.TargetPropertyName == "ShipProductionCostReduction" || simulationModifierDescriptor.TargetPropertyName == SimulationProperties.StarSystem.OverColonizationPenalties)
                {
                    isInverted = !isInverted;
                }

                var binaryModifierDescriptor = simulationModifierDescriptor as BinarySimulationModifierDescriptor;
                if (binaryModifierDescriptor != null)
                {
                    // The right operand of a binary modifier, read as a property name, becomes a
                    // per-quantity tag; for example, WarCount becomes PerWar. An empty or unlisted
                    // name adds no tag.
                    StaticString singleValue = StaticString.GetStringFromHandle(binaryModifierDescriptor.RightValueAsStaticStringHandle);
                    if (!StaticString.IsNullOrEmpty(singleValue))
                    {
                        if (singleValue == SimulationProperties.StarSystem.SystemLevel)
                        {
                            tags.Add("PerSystemLevel");
                        }
                        else if (singleValue == "PeaceCount")
                        {
                            tags.Add("PerPeace");
                        }
                        else if (singleValue == "AllianceCount")
                        {
                            tags.Add("PerAlliance");
                        }
                        else if (singleValue == "PeacefulRelationshipCount")
                        {
                            tags.Add("PerPeacefulRelationship");
                        }
                        else if (singleValue == "WarCount")
                        {
                            tags.Add("PerWar");
                        }
                        else if (singleValue == "PlanetHasAnomaly")
                        {
                            tags.Add("PlanetHasAnomaly");
                        }
                        else if (singleValue == "PlanetHasLuxury")
                        {
                            tags.Add("PlanetHasLuxury");
                        }
                        else if (singleValue == "PlanetHasStrategic")
                        {
                            tags.Add("PlanetHasStrategic");
                        }
                        else if (singleValue == "PopulationCount" || singleValue == "Population")
                        {
                            tags.Add("PerPop");
                        }
                        else if (singleValue == "TechnologyQuadrantScienceAndExplorationActualStageNumber")
                        {
                            tags.Add("PerScienceStage");
                        }
                        else if (singleValue == "TechnologyQuadrantEconomyAndTradeActualStageNumber")
                        {
                            tags.Add("PerEconomyStage");
                        }
                        else if (singleValue == "TechnologyQuadrantMilitaryActualStageNumber")
                        {
                            tags.Add("PerMilitaryStage");
                        }
                        else if (singleValue == "HullTypes")
                        {
                            tags.Add("PerHullType");
                        }
                        else if (singleValue == "TotalPopulationCollectionBonus")
                        {
                            tags.Add("PerPopulationCollection");
                        }

                    }
                }

                // One entry per qualifying modifier, so a descriptor with three mapped modifiers
                // adds three entries, even when they share a category.
                gains.Add(gainCategoryName, isInverted, tags.ToArray(), true);
            }
        }
    }

    /// <summary>
    /// Maps a target property to a gain category name, or to null. The branches are tried in order
    /// and the first match wins. Names listed in several groups, such as SystemFIDSIPercent and
    /// PlanetRawFIDSI, therefore always map to FoodGain, and ShipProductionCostReduction maps to
    /// IndustryGain. SystemMoneyUpkeep reaches DustGain through its own branch, and two separate
    /// branches lead to MovementGain.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Gendarme.Rules.Maintainability", "AvoidComplexMethodsRule")]
    private string GetTargetGainFromProperty(StaticString property)
    {
        if ( property == SimulationProperties.StarSystem.SystemFood ||
             property == SimulationProperties.Planet.PlanetRawFood ||
             property == SimulationProperties.StarSystem.SystemGrowth || // Si ça peut servir pour l'AI
             property == SimulationProperties.Population.BonusPopulationFood ||
             property == "SystemFIDSIPercent" ||
             property == "PlanetRawFIDSI" ||
             property == "BonusPopulationFood")
        {
            return "FoodGain";
        }

        if ( property == SimulationProperties.StarSystem.SystemProduction ||
             property == SimulationProperties.Planet.PlanetRawIndustry ||
             property == SimulationProperties.Population.BonusPopulationIndustry ||
             property == "SystemFIDSIPercent" ||
             property == "PlanetRawFIDSI" ||
             property == "SystemProductionFromGrowth" ||
             property == "ShipProductionCostReduction")
        {
            return "IndustryGain";
        }

        if ( property == SimulationProperties.Empire.EmpireMoney ||
             property == SimulationProperties.StarSystem.SystemMoney ||
             property == SimulationProperties.Population.BonusPopulationDust ||
             property == "SystemFIDSIPercent" ||
             property == "PlanetRawFIDSI" ||
             property == SimulationProperties.Planet.PlanetRawDust)
        {
            return "DustGain";
        }

        if (property == SimulationProperties.StarSystem.SystemMoneyUpkeep)
        {
            return "DustGain";
        }

        if ( property == SimulationProperties.StarSystem.SystemResearch ||
             property == SimulationProperties.Population.BonusPopulationScience ||
             property == "SystemFIDSIPercent" ||
             property == "PlanetRawFIDSI" ||
             property == SimulationProperties.Planet.PlanetRawScience)
        {
            return "ScienceGain";
        }

        if ( property == SimulationProperties.Empire.EmpireEmpirePoint ||
             property == SimulationProperties.StarSystem.SystemEmpirePoint ||
             property == SimulationProperties.Population.BonusPopulationPrestige ||
             property == "SystemFIDSIPercent" ||
             property == "PlanetRawFIDSI" ||
             property == SimulationProperties.Planet.PlanetRawPrestige)
        {
            return "PrestigeGain";
        }

        if (property == SimulationProperties.Empire.Happiness ||
            property == SimulationProperties.StarSystem.OverPopulationPenaltiesReduction ||
            property == SimulationProperties.StarSystem.OverColonizationPenalties ||
            property == SimulationProperties.Empire.OverColonizationThreshold ||
            property == "HappinessBonusFromFleetPresence" ||
            property == "BoostHappinessOnColonies" ||
            property == "HappinessPerPeace" ||
            property == "HappinessPerAlliance" ||
            property == "HappinessPerWar")
        {
            return "ApprovalGain";
        }

        if (property == SimulationProperties.Empire.MaximumEmpireManpowerStock)
        {
            return "EmpireMaximumManpowerGain";
        }

        if (property == SimulationProperties.StarSystem.MaximumSystemManpower)
        {
            return "MaximumManpowerGain";
        }

        if ( property == "GroundBattleBombardmentDefenderDamagesMin"
          || property == "GroundBattleBombardmentDefenderDamagesMax"
          || property == "GroundBattleDefenderTroopsMaxHealthMultiplier"
          || property == "GroundBattleBombardmentAttackerDamages")
        {
            return "DefenseGain";
        }

        if ( property == "NetEmpireManpower")
        {
            return "ManpowerGain";
        }

        if ( property == SimulationProperties.Fleet.MaximumMovement)
        {
            return "MovementGain";
        }

        if (property == SimulationProperties.Fleet.FreeMovementSpeed)
        {
            return "FreeMovementGain";
        }

        if ( property == SimulationProperties.Fleet.MaximumCommandPoints)
        {
            return "CommandPointsGain";
        }

        if (property == SimulationProperties.Garrison.ExperienceAtShipCreation || 
            property == SimulationProperties.Ship.Level || 
            property == "Damage" || 
            property == SimulationProperties.Ship.ShipHealth)
        {
            return "ShipPowerGain";
        }

        if ( property == "VictoryTechnologyResearchedCount")
        {
            return "ScienceVictoryGain";
        }

        if ( property == SimulationProperties.Empire.LuxuryUnlockLevel)
        {
            return "LuxuryUnlockGain";
        }

        if (property == SimulationProperties.StarSystem.MaximumPopulation ||
            property == SimulationProperties.StarSystem.MaximumPlanetPopulation ||
            property == "RawMaximumPopulation")
        {
            return "MaximumPopulationGain";
        }

        if ( property == "TradingRouteIncomeModifier")
        {
            return "TradeIncomeGain";
        }

        if (property == "BuildingBuyoutReduction" || property == "ShipBuyoutReduction")
        {
            return "BuyoutGain";
        }

        if ( property == "NumberOfActiveLawSlots")
        {
            return "LawSlotGain";
        }

        if ( property == "HeroUnlockThresholdModifier")
        {
            return "HeroThresholdGain";
        }

        if ( property == "PlayDeckUnlockedSlotsCount")
        {
            return "PlayDeckSlotGain";
        }

        if ( property == "HealthPerTurn")
        {
            return "HeroRecoveryGain";
        }

        if ( property == "WonderBuiltCount")
        {
            return "WonderGain";
        }

        if ( property == SimulationProperties.Planet.ResourceBonus)
        {
            return "ResourceBonus";
        }

        if ( property == "VictoryWonderBuiltCount")
        {
            return "WonderVictoryGain";
        }

        if ( property == "HasPortal" ||
             property == "PortalMaximumCost")
        {
            return "MovementGain";
        }

        return null;
    }

    /// <summary>
    /// Collects filter tags from a modifier path. The last token of the final segment is added
    /// unless its name starts with "Class". The earlier segments are walked from last to first. A
    /// segment with more than one token adds its last token when that token's class bit is not set.
    /// The bit sits in byte index &gt;&gt; 3 at bit index &amp; 7, so token index 10 is byte 1, bit
    /// 2.
    /// </summary>
    private void CheckPath(SimulationPath path, List<string> tags)
    {
        if (path.Length == 0)
        {
            return;
        }

        // Target of a modifier's path is a filter.
        PathTokens target = path[path.Length - 1];
        if (target.Length > 0)
        {
            string filter = StaticString.GetStringFromHandle(target[target.Length - 1]);
            if (!filter.StartsWith("Class"))
            {
                tags.Add(filter);
            }
        }

        for (int pathIndex = path.Length - 2; pathIndex >= 0; pathIndex--)
        {
            PathTokens t = path[pathIndex];
            // Segments with one token or none are skipped.
            if (t.Length <= 1)
            {
                continue;
            }

            int realIndex = t.Length - 1;
            // This code was copy/pasted from Cyrotor.Path.PathTokens.GetClassBit
            int bytePos = realIndex >> 3;
            int bitPos = realIndex & 7;

            if (!t.GetClassBit(bitPos, bytePos))
            {
                tags.Add(StaticString.GetStringFromHandle(t[realIndex]));
            }
        }
    }

    /// <summary>
    /// Tells whether a modifier's numeric value is negative. Single and count modifiers check their
    /// value, and a value that is not a float counts as not negative. A binary modifier takes the
    /// sign of left and right together: left -2 with right 3 gives true, left 2 with right -1 gives
    /// true, and left -2 with right -1 gives false. A left value that is not a float counts as
    /// non-negative, and a right value that is not a float leaves only the left sign. Any other
    /// modifier type gives false.
    /// </summary>
    private bool IsValueNegative(SimulationModifierDescriptor modifier)
    {
        SingleSimulationModifierDescriptor sing = modifier as SingleSimulationModifierDescriptor;
        if (sing != null)
        {
            if (!sing.IsValueFloat)
            {
                return false;
            }

            return sing.ValueAsFloat < 0.0f;
        }

        CountSimulationModifierDescriptor count = modifier as CountSimulationModifierDescriptor;
        if (count != null)
        {
            if (!count.IsValueFloat)
            {
                return false;
            }

            return count.ValueAsFloat < 0.0f;
        }

        BinarySimulationModifierDescriptor binary = modifier as BinarySimulationModifierDescriptor;
        if (binary != null)
        {
            bool leftValue = false;
            if (binary.IsLeftValueFloat)
            {
                leftValue = binary.LeftValueAsFloat < 0.0f;
            }

            if (!binary.IsRightValueFloat)
            {
                return leftValue;
            }

            if (leftValue)
            {
                return binary.RightValueAsFloat > 0.0f;
            }

            return binary.RightValueAsFloat < 0.0f;
        }

        return false;
    }

    #endregion

    #region Registers

    /// <summary>
    /// Registry key names built under the "AI/" prefix.
    /// </summary>
    public static class Registers
    {
        public static StaticString DeactivatedGenerators = new StaticString((string)RegistryPathPrefix + "DeactivatedGenerators");
    }

    #endregion
}
