/*
 * Tutorial state for a game: the active tutorial keys, GUI keys whose controls are disabled, and
 * notification types that are silenced. Ignite collects every key the tutorial definitions
 * require, and only those keys can be added or removed as active. Changes only set a dirty flag,
 * which Update turns into a KeyCollectionUpdated event and an EventTutorialKeysChanged
 * notification. GUI targets register under a key through weak references and are refreshed
 * whenever that key's disabled state changes or a game loads. BindServices must run before the key
 * methods, because it creates the active key list and publishes this object as the three tutorial
 * services.
 */
#define ENABLE_DIAGNOSTICS

using Cyrotor.Game;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Steam;

using UnityEngine;
using Diag = Cyrotor.Diagnostics;

[SerializationVersion(3)]
public class TutorialManager : GameAncillary, ITutorialGuiDisabler, ITutorialNotificationSilencer, ITutorialManagementService
{
    /// <summary>
    /// Read by IsPlayingForTheFirstTime, where an absent value counts as a first play.
    /// </summary>
    public static readonly StaticString FirstTimeRegistryKey = "GameSettings/HasAlreadyPlayedOnce";

    /// <summary>
    /// Holds a comma-separated list of notification type names, read once by ForceAutoPopup.
    /// </summary>
    public static readonly StaticString ForceAutoPopupRegistryKey = "Miscellaneous/ForceAutoPopupForBeginner";

    public static readonly StaticString TutorialBeginnerPath = "Public/Tutorials";

    /// <summary>
    /// Every key that some tutorial definition lists as required, without duplicates. It is filled
    /// in Ignite and acts as the whitelist for AddKey and RemoveKey.
    /// </summary>
    private List<StaticString> dataKeys;

    /// <summary>
    /// Currently active keys. AddKey does not check for duplicates, so the list may hold a key more
    /// than once. It is null outside the span between BindServices and UnbindServices.
    /// </summary>
    private List<StaticString> activeKeys;

    /// <summary>
    /// Built on the first ForceAutoPopup call in beginner mode and then kept for the life of this
    /// manager.
    /// </summary>
    private HashSet<StaticString> forceAutoPopupForBeginner;

    /// <summary>
    /// Keys whose registered GUI targets should appear disabled. Saved with the game from version
    /// 2.
    /// </summary>
    private HashSet<StaticString> disabledGuiKeys = new HashSet<StaticString>();

    /// <summary>
    /// Targets grouped by key and held weakly. Dead entries are pruned only in UnregisterTarget and
    /// are skipped during Refresh.
    /// </summary>
    private Dictionary<StaticString, List<Cyrotor.WeakReference<IGuiTutorialDisablerTarget>>> targetsByKey = new Dictionary<StaticString, List<Cyrotor.WeakReference<IGuiTutorialDisablerTarget>>>();

    /// <summary>
    /// Full type names of silenced notifications. Saved with the game from version 3.
    /// </summary>
    private HashSet<StaticString> silencedNotificationTypes = new HashSet<StaticString>();

    private IDatabase<TutorialDefinition> tutorialDatabase;

    private IPlayerControllerRepositoryService playerControllerRepositoryService;

    private IEventService eventService;

    private IViewService viewService;

    /// <summary>
    /// Set by key changes and cleared by Update, so several changes before one Update raise a
    /// single event.
    /// </summary>
    private bool keyCollectionChanged;

    public event EventHandler KeyCollectionUpdated;

    public StaticString[] ActiveKeys
    {
        get
        {
            // Returns a copy, so callers cannot change the active list through it.
            return this.activeKeys.ToArray();
        }
    }

    public static bool IsPlayingForTheFirstTime()
    {
        bool hasAlreadyBeenPlayed;
        // True when the flag is missing or stored as false.
        return !Cyrotor.Unity.Framework.Application.Registry.TryGetValue(FirstTimeRegistryKey, out hasAlreadyBeenPlayed) || !hasAlreadyBeenPlayed;
    }

    public static void LaunchBeginnerTutorial()
    {
        IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
        if (gameSerializationService != null)
        {
            string tutorialBeginnerPath = Cyrotor.Unity.Framework.Path.GetFullPath(TutorialBeginnerPath);
            // Loads the first save found under the tutorial folder and returns at once. The
            // warning below is reached only when the service is missing or no save is found.
            IEnumerator<GameSaveDescriptor> tutorialSaveDescriptors = gameSerializationService.GetGameSaveDescriptors(tutorialBeginnerPath, true).GetEnumerator();
            while (tutorialSaveDescriptors.MoveNext())
            {
                gameSerializationService.LoadGame(tutorialSaveDescriptors.Current);
                return;
            }
        }

        Game.LogWarning("[Tutorial] Unable to load Beginner save");
    }

    /// <summary>
    /// Acts only in single-player sessions. It writes the chosen mode to lobby data, then, if a
    /// game is running, applies the mode to every empire and refreshes it, cancels tutorials that
    /// are no longer valid, and clears disabled GUI keys and silenced notifications.
    /// </summary>
    public static void ApplyTutorialMode()
    {
        ISessionService sessionService = Services.GetService<ISessionService>();
        if (sessionService == null || sessionService.Session == null || sessionService.Session.SessionMode != SessionMode.Single)
        {
            return;
        }

        IGameplayOptionsService gameplayOptionsService = Services.GetService<IGameplayOptionsService>();
        Gui.AssertNotNull(gameplayOptionsService);

        sessionService.Session.SetLobbyData(GameSettingsConstants.TutorialMode, gameplayOptionsService.TutorialMode);

        IGameService gameService = Services.GetService<IGameService>();
        if (gameService != null && gameService.Game != null)
        {
            Game game = gameService.Game as Game;
            Game.AssertNotNull(game);
            if (game.TutorialMode == GameSettingsConstants.TutorialBeginner && gameplayOptionsService.TutorialMode == GameSettingsConstants.TutorialAdvanced)
            {
                // The Beginner tutorial mode can't be changed in the middle of a game.
                return;
            }

            game.TutorialMode = gameplayOptionsService.TutorialMode;
            foreach (Empire simulation in game.Empires)
            {
                simulation.UpdateGameModifiers(game);
                simulation.Refresh(true);
            }

            // Only the empire at index 0 has its invalid tutorials cancelled.
            Empire mainEmpire = game.Empires[0];
            DepartmentOfInternalAffairs doia = mainEmpire.GetAgency<DepartmentOfInternalAffairs>();
            if (doia != null)
            {
                doia.CancelInvalidTutorials();
            }

            ITutorialGuiDisabler tutorialGuiDisabler = Services.GetService<ITutorialGuiDisabler>();
            if (tutorialGuiDisabler != null)
            {
                tutorialGuiDisabler.RemoveAllDisabledKeys();
            }

            ITutorialNotificationSilencer tutorialNotifSilencer = Services.GetService<ITutorialNotificationSilencer>();
            if (tutorialNotifSilencer != null)
            {
                tutorialNotifSilencer.ClearSilentNotifications();
            }
        }
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // A version 1 save holds a DisabledGuiKeys element that is skipped rather than read, which
        // leaves the set as constructed. Silenced notification types are read or written only from
        // version 3.
        uint version = versionProvider.GetVersionNumber();
        if (version > 1)
        {
            this.disabledGuiKeys = TutorialManager.SerializeHashSetElement(serializer, "DisabledGuiKeys", this.disabledGuiKeys);
        }
        else if (version == 1)
        {
            serializer.Skip("DisabledGuiKeys");
        }

        if (version >= 3)
        {
            this.silencedNotificationTypes = TutorialManager.SerializeHashSetElement(serializer, "DisabledNotificationsKeys", this.silencedNotificationTypes);
        }
    }

    /// <summary>
    /// Reads or writes a key set as a StaticString array under the given element name. On read, the
    /// set passed in is cleared and refilled, and that same instance is returned, so the caller's
    /// assignment keeps its reference. On write, the array follows the set's enumeration order.
    /// </summary>
    private static HashSet<StaticString> SerializeHashSetElement(IElementsSerializer serializer, string name, HashSet<StaticString> hashset)
    {
        if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read)
        {
            StaticString[] data = null;
            data = serializer.SerializeElement(name, data);
            hashset.Clear();
            for (int i = 0; i < data.Length; i++)
            {
                hashset.Add(data[i]);
            }
        }
        else
        {
            StaticString[] data = new StaticString[hashset.Count];
            int i = 0;
            foreach (StaticString key in hashset)
            {
                data[i] = key;
                i++;
            }
            serializer.SerializeElement(name, data);
        }

        return hashset;
    }

    public override IEnumerator Ignite(IServiceContainer serviceContainer)
    {
        yield return base.Ignite(serviceContainer);

        // RegisterDataKey drops duplicates, so a key required by two tutorials is stored once.
        this.tutorialDatabase = Databases.GetDatabase<TutorialDefinition>(false);
        Game.AssertNotNull(this.tutorialDatabase);
        this.dataKeys = new List<StaticString>();
        foreach (TutorialDefinition tutorialDefinition in this.tutorialDatabase.GetValues())
        {
            for (int j = 0; j < tutorialDefinition.RequiredTutorialKeys.Count; j++)
            {
                this.RegisterDataKey(tutorialDefinition.RequiredTutorialKeys[j].Name);
            }
        }

        yield break;
    }

    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);

        // Refreshes the targets of each key restored from the save, so controls that registered
        // earlier show the loaded disabled state.
        if (disabledGuiKeys != null)
        {
            foreach (StaticString key in disabledGuiKeys)
            {
                Refresh(key);
            }
        }
    }

    /// <summary>
    /// Static helper for controls that are not registered targets. If the key is disabled, it
    /// disables the control and appends the localized notice to its tooltip. It never re-enables a
    /// control.
    /// </summary>
    public static void ForceDisableIFN(StaticString key, AgeControl control, AgeTooltip tooltip)
    {
        ITutorialGuiDisabler tutorialGuiDisabler = Cyrotor.Unity.Framework.Services.GetService<ITutorialGuiDisabler>();
        if (tutorialGuiDisabler != null)
            if (tutorialGuiDisabler.IsKeyDisabled(key))
            {
                control.AgeTransform.Enable = false;
                tooltip.Content += Gui.Localize("%TutorialBeginnerDisabled");
            }
    }

    #region ITutorialGuiDisabler

    bool ITutorialGuiDisabler.IsKeyDisabled(StaticString key)
    {
        return this.disabledGuiKeys != null && this.disabledGuiKeys.Contains(key);
    }

    /// <summary>
    /// A target is filed under its TargetKey. If that key is already disabled, the target is
    /// refreshed at once so it starts in the right state. Registering the same target twice stores
    /// two entries.
    /// </summary>
    void ITutorialGuiDisabler.RegisterTarget(IGuiTutorialDisablerTarget target)
    {
        List<Cyrotor.WeakReference<IGuiTutorialDisablerTarget>> targets = null;
        if (!this.targetsByKey.TryGetValue(target.TargetKey, out targets))
        {
            targets = new List<Cyrotor.WeakReference<IGuiTutorialDisablerTarget>>();
            this.targetsByKey.Add(target.TargetKey, targets);
        }

        targets.Add(new Cyrotor.WeakReference<IGuiTutorialDisablerTarget>(target));

        if (((ITutorialGuiDisabler)this).IsKeyDisabled(target.TargetKey))
        {
            target.Refresh();
        }
    }

    void ITutorialGuiDisabler.UnregisterTarget(IGuiTutorialDisablerTarget target)
    {
        List<Cyrotor.WeakReference<IGuiTutorialDisablerTarget>> targets = null;
        if (this.targetsByKey.TryGetValue(target.TargetKey, out targets))
        {
            // Walks backwards so RemoveAt does not shift entries still to be visited. Dead
            // references are pruned together with every entry for this target, and the key is
            // dropped once its list is empty.
            for (int i = targets.Count - 1; i >= 0; i--)
            {
                Cyrotor.WeakReference<IGuiTutorialDisablerTarget> weakReference = targets[i];
                if (!weakReference.IsAlive || weakReference == null || weakReference.Target == target)
                {
                    targets.RemoveAt(i);
                }
            }

            if (targets.Count == 0)
            {
                this.targetsByKey.Remove(target.TargetKey);
            }
        }
    }

    /// <summary>
    /// Refreshes that key's targets only when the set actually changed, so repeating a call with
    /// the same value causes no refresh.
    /// </summary>
    void ITutorialGuiDisabler.UpdateDisabledKey(StaticString key, bool disable)
    {
        bool kcc = false;
        if (disable)
        {
            if (disabledGuiKeys == null)
            {
                disabledGuiKeys = new HashSet<StaticString>();
            }
            if (!disabledGuiKeys.Contains(key))
            {
                disabledGuiKeys.Add(key);
                kcc = true;
            }
        }
        else if (disabledGuiKeys != null && disabledGuiKeys.Remove(key))
        {
            kcc = true;
        }

        if (kcc)
        {
            Refresh(key);
        }
    }

    /// <summary>
    /// Keys are copied out and the set is cleared before any Refresh, so each target sees its key
    /// already re-enabled when it refreshes.
    /// </summary>
    void ITutorialGuiDisabler.RemoveAllDisabledKeys()
    {
        if (disabledGuiKeys != null)
        {
            StaticString[] keys = new StaticString[disabledGuiKeys.Count];
            disabledGuiKeys.CopyTo(keys);
            disabledGuiKeys.Clear();
            for (int i = 0; i < keys.Length; i++)
            {
                Gui.Log("[TutoDebug] RemoveAllDisabledKeys => {0}", keys[i]);
                Refresh(keys[i]);
            }
        }
    }

    /// <summary>
    /// Tells every live target that the manager is being reset, then forgets all targets. Called
    /// from Releasing.
    /// </summary>
    private void UnregisterAllDisablerTargets()
    {
        foreach (KeyValuePair<StaticString, List<Cyrotor.WeakReference<IGuiTutorialDisablerTarget>>> kvp in this.targetsByKey)
        {
            var targetsForKey = kvp.Value;
            for (int i = 0; i < targetsForKey.Count; i++)
            {
                var weakReference = targetsForKey[i];
                if (weakReference.IsAlive && weakReference.Target != null)
                {
                    weakReference.Target.OnDisablerManagerReset();
                }
            }
        }

        this.targetsByKey.Clear();
    }

    /// <summary>
    /// Asks every live target under the key to refresh. Dead references are skipped but left in the
    /// list.
    /// </summary>
    private void Refresh(StaticString key)
    {
        List<Cyrotor.WeakReference<IGuiTutorialDisablerTarget>> targets = null;
        if (this.targetsByKey.TryGetValue(key, out targets))
        {
            for (int i = 0; i < targets.Count; i++)
            {
                Cyrotor.WeakReference<IGuiTutorialDisablerTarget> weakReference = targets[i];
                if (weakReference.IsAlive && weakReference.Target != null)
                {
                    weakReference.Target.Refresh();
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Matches the notification's runtime full type name; for example, class Foo in namespace Bar
    /// matches the key "Bar.Foo". The Count check avoids the lookup when nothing is silenced.
    /// </summary>
    bool ITutorialNotificationSilencer.IsSilenced(GuiNotification notification)
    {
        return this.silencedNotificationTypes.Count > 0 && this.silencedNotificationTypes.Contains((StaticString)notification.GetType().ToString());
    }

    bool ITutorialNotificationSilencer.IsSilenced<T>()
    {
        StaticString notifType = (StaticString)typeof(T).ToString();
        return this.silencedNotificationTypes.Count > 0 && this.silencedNotificationTypes.Contains(notifType);
    }

    /// <summary>
    /// To have any effect, the name must equal the full type name form that IsSilenced compares
    /// against.
    /// </summary>
    void ITutorialNotificationSilencer.SetNotificationSilent(StaticString notificationName, bool silent)
    {
        if (silent)
        {
            if (!this.silencedNotificationTypes.Contains(notificationName))
            {
                this.silencedNotificationTypes.Add(notificationName);
            }
        }
        else
        {
            this.silencedNotificationTypes.Remove(notificationName);
        }
    }

    void ITutorialNotificationSilencer.ClearSilentNotifications()
    {
        this.silencedNotificationTypes.Clear();
    }

    /// <summary>
    /// Binds the player controller, event and view services in that order and asserts each one. It
    /// then subscribes to view switches, creates the active key list, and only after that publishes
    /// this object as the three tutorial services.
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices();

        yield return this.BindService<IPlayerControllerRepositoryService>((IPlayerControllerRepositoryService service) => this.playerControllerRepositoryService = service);
        Game.AssertNotNull(this.playerControllerRepositoryService);

        yield return this.BindService<IEventService>((IEventService service) => this.eventService = service);
        Game.AssertNotNull(this.eventService);

        yield return this.BindService<IViewService>((IViewService service) => this.viewService = service);

        Game.AssertNotNull(this.viewService);
        this.viewService.ScanViewSwitched += ViewService_ScanViewSwitched;

        this.activeKeys = new List<StaticString>();

        serviceContainer.AddService<ITutorialManagementService>(this);
        serviceContainer.AddService<ITutorialGuiDisabler>(this);
        serviceContainer.AddService<ITutorialNotificationSilencer>(this);
    }

    /// <summary>
    /// Reverses BindServices before the base class unbinds. Because activeKeys becomes null,
    /// AddKey, RemoveKey and ClearKey must not be called afterwards.
    /// </summary>
    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        if (this.viewService != null)
        {
            this.viewService.ScanViewSwitched -= ViewService_ScanViewSwitched;
            this.viewService = null;
        }

        this.activeKeys = null;

        serviceContainer.RemoveService<ITutorialNotificationSilencer>();
        serviceContainer.RemoveService<ITutorialManagementService>();
        serviceContainer.RemoveService<ITutorialGuiDisabler>();

        this.playerControllerRepositoryService = null;

        base.UnbindServices(serviceContainer);
    }

    /// <summary>
    /// Ignores keys that no tutorial requires. There is no duplicate check, so adding a key twice
    /// stores it twice.
    /// </summary>
    public void AddKey(StaticString key)
    {
        if (!this.dataKeys.Contains(key))
        {
            return;
        }

        this.activeKeys.Add(key);
        this.OnKeyCollectionChanged(CollectionChangeAction.Add, key);
    }

    /// <summary>
    /// Removes only the last occurrence of the key and reports whether anything was removed. A key
    /// that no tutorial requires returns false without touching the list.
    /// </summary>
    public bool RemoveKey(StaticString key)
    {
        if (!this.dataKeys.Contains(key))
        {
            return false;
        }

        for (int i = this.activeKeys.Count - 1; i >= 0; i--)
        {
            if (this.activeKeys[i] == key)
            {
                this.activeKeys.RemoveAt(i);
                this.OnKeyCollectionChanged(CollectionChangeAction.Remove, key);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Unlike RemoveKey, this drops every occurrence and skips the data key check. The collection
    /// is marked changed once if anything was removed.
    /// </summary>
    public void ClearKey(StaticString key)
    {
        bool removedAKey = false;
        for (int i = this.activeKeys.Count - 1; i >= 0; i--)
        {
            if (this.activeKeys[i] == key)
            {
                this.activeKeys.RemoveAt(i);
                removedAKey = true;
            }
        }

        if (removedAKey)
        {
            this.OnKeyCollectionChanged(CollectionChangeAction.Remove, key);
        }
    }

    /// <summary>
    /// Applies only in beginner tutorial mode. The registry list is parsed once; for example,
    /// "A.X,B.Y" yields A.X and B.Y, and a notification matches when its full type name is one of
    /// them. Entries are not trimmed, so a space after a comma becomes part of the name.
    /// </summary>
    public bool ForceAutoPopup(GuiNotification notification)
    {
        if (this.Game.TutorialMode == GameSettingsConstants.TutorialBeginner)
        {
            if (this.forceAutoPopupForBeginner == null)
            {
                this.forceAutoPopupForBeginner = new HashSet<StaticString>();
                var csvStr = Runtime.Registry.GetValue(ForceAutoPopupRegistryKey, string.Empty);
                var notifNames = csvStr.Split(',');
                for (int i = 0; i < notifNames.Length; i++)
                {
                    this.forceAutoPopupForBeginner.Add((StaticString)notifNames[i]);
                }
            }

            return this.forceAutoPopupForBeginner.Contains((StaticString)notification.GetType().ToString());
        }

        return false;
    }

    /// <summary>
    /// Drops the database reference and resets the live GUI targets before the base class releases.
    /// </summary>
    protected override void Releasing()
    {
        this.tutorialDatabase = null;
        this.UnregisterAllDisablerTargets();
        base.Releasing();
    }

    private void RegisterDataKey(StaticString key)
    {
        if (this.dataKeys.Contains(key))
        {
            return;
        }

        this.dataKeys.Add(key);
    }

    /// <summary>
    /// Delivers batched key changes. While a running game has tutorials off, it returns before
    /// touching the flag, so the change is delivered later. The flag is cleared before the player
    /// controller check, so a change seen with no active player controller is dropped.
    /// </summary>
    void Update()
    {
        IGameService gameservice = Services.GetService<IGameService>();
        if (gameservice != null && gameservice.Game != null)
        {
            Game game = gameservice.Game as Game;
            Game.AssertNotNull(game);
            if (game.TutorialMode == GameSettingsConstants.TutorialNone)
            {
                return;
            }
        }

        if (!this.keyCollectionChanged)
        {
            return;
        }

        this.keyCollectionChanged = false;
        if (this.playerControllerRepositoryService == null || this.playerControllerRepositoryService.ActivePlayerController == null)
        {
            return;
        }

        if (this.KeyCollectionUpdated != null)
        {
            this.KeyCollectionUpdated(this, new EventArgs());
        }

        Game.AssertNotNull(this.eventService);
        this.eventService.Notify(new EventTutorialKeysChanged());
    }

    /// <summary>
    /// Only records that something changed. The action and element are not kept, so Update reports
    /// the change without details.
    /// </summary>
    private void OnKeyCollectionChanged(CollectionChangeAction action, object element)
    {
        this.keyCollectionChanged = true;
    }

    /// <summary>
    /// Mirrors scan view mode into the "ScanView" key. This has an effect only if some tutorial
    /// definition requires that key.
    /// </summary>
    private void ViewService_ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
    {
        if (this.viewService.InScanViewMode)
        {
            this.AddKey("ScanView");
        }
        else
        {
            this.RemoveKey("ScanView");
        }
    }
}
