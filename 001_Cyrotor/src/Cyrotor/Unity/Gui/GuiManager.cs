/*
 * Central GUI service: after service binding it loads the interface, keeps every window in lookup
 * tables and drives per-frame refresh of the panels currently on screen. BindServices must run
 * first, because it stores the game service that Releasing and the game-change handler depend on.
 * Load registers window stacks, instantiates their windows, sets up AgeManager and the modifier
 * templates, waits two frames, then loads the windows themselves. Panels report their own show and
 * hide transitions back through OnGuiPanelBeginShow and OnGuiPanelEndHide, and Update walks that
 * shown list each frame. Game creation and release events fan out to every window in back-to-front
 * order.
 */
#define ENABLE_DIAGNOSTICS

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Proxies;
using Cyrotor.Unity.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
    public class GuiManager : Manager, IGuiService, IGuiTooltipDelayProvider
    {
        /// <summary>
        /// Seconds before a tooltip appears.
        /// </summary>
        private const float TooltipShowingDelay = 0.3f;

        private IGameService gameService;

        /// <summary>
        /// Keyed by asset name and created in Load, so FindModifierSetTemplate needs Load to have
        /// run first.
        /// </summary>
        private Dictionary<StaticString, AgeModifierSetTemplate> modifierSetTemplates;

        /// <summary>
        /// Holds every instantiated window, grouped by stack in the order stacks were registered
        /// and back-to-front within each stack. It can include windows that are missing from the
        /// name or type tables.
        /// </summary>
        protected List<GuiWindow> guiWindowsFromBackToFront = new List<GuiWindow>();

        /// <summary>
        /// The first window registered with a given name wins. Later windows with the same name are
        /// logged as errors and can only be reached through the ordered list.
        /// </summary>
        protected Dictionary<StaticString, GuiWindow> guiWindowsByName = new Dictionary<StaticString, GuiWindow>();

        /// <summary>
        /// Keyed by exact runtime type, with the first window of that type winning. A base-type
        /// query does not match a derived window.
        /// </summary>
        protected Dictionary<Type, GuiWindow> guiWindowsByType = new Dictionary<Type, GuiWindow>();

        private List<GuiWindowsStack> guiWindowStacks = new List<GuiWindowsStack>();

        /// <summary>
        /// Panels that have begun showing. Update refreshes the visible ones each frame.
        /// </summary>
        private List<GuiPanel> shownGuiPanels = new List<GuiPanel>();

        /// <summary>
        /// Panels that finished hiding during the frame. They are queued here so that Update can
        /// remove them from the shown list after its loop, instead of changing the list while it
        /// iterates.
        /// </summary>
        private List<GuiPanel> hiddenGuiPanels = new List<GuiPanel>();

        /// <summary>
        /// Serialized default for UseDirtyFlag, which GuiPanel.Dirty reads to choose between
        /// deferred and immediate refresh.
        /// </summary>
        [SerializeField]
        private bool privateUseDirtyFlag = true;

        public bool Loaded
        {
            get;
            private set;
        }

        public bool GuiWindowsLoaded
        {
            get;
            private set;
        }

        public bool DebugMode
        {
            get;
            set;
        }

        public bool DebugFullControlEnabled
        {
            get;
            set;
        }

        public bool UseDirtyFlag
        {
            get
            {
                return this.privateUseDirtyFlag;
            }
            set
            {
                this.privateUseDirtyFlag = value;
            }
        }

        public GameObject GuiRoot
        {
            get;
            private set;
        }

        public AgeManager AgeManager
        {
            get;
            private set;
        }

        public virtual float TooltipDelay
        {
            get
            {
                return 0.3f;
            }
        }

        public List<GuiPanel> ShownGuiPanels
        {
            get
            {
                return this.shownGuiPanels;
            }
        }

        protected GuiTooltipController GuiTooltipController
        {
            get;
            set;
        }

        /// <summary>
        /// Waits for the runtime service and the game service before subscribing to game changes,
        /// and only then registers itself as IGuiService.
        /// </summary>
        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            base.SetLastError(0, "Waiting for service dependencies...");
            yield return Gui.WaitForService<IRuntimeService>();
            yield return this.BindService<IGameService>(delegate(IGameService service)
            {
                this.gameService = service;
            });
            this.gameService.GameChange += new EventHandler<GameChangeEventArgs>(this.GameService_GameChange);
            Services.AddService<IGuiService>(this);
        }

        /// <summary>
        /// The steps run in a fixed order. Stacks are registered before windows are instantiated,
        /// because InstantiateWindows walks the registered stacks. Each of the four progress steps
        /// adds 0.2, advancing the bar by 0.8 in total. Loaded becomes true before the windows
        /// themselves are loaded, so Loaded can be true while GuiWindowsLoaded is still false.
        /// </summary>
        public virtual IEnumerator Load()
        {
            Gui.StartProfiling("GuiManager.Load()", true);
            this.RegisterWindowsStacks();
            Diagnostics.Progress.SetProgress(Diagnostics.Progress.Current + 0.2f);
            this.InstantiateWindows();
            Diagnostics.Progress.SetProgress(Diagnostics.Progress.Current + 0.2f);
            AgeLocalizer.Instance = new GuiLocalizationProxy();
            this.AgeManager = base.GetComponentInChildren<AgeManager>();
            Gui.AssertNotNull(this.AgeManager);
            // Initialised by hand here because Awake turned AgeManager.AutoInit off.
            this.AgeManager.Init();
            Diagnostics.Progress.SetProgress(Diagnostics.Progress.Current + 0.2f);
            this.modifierSetTemplates = new Dictionary<StaticString, AgeModifierSetTemplate>();
            UnityEngine.Object[] array = UnityEngine.Resources.LoadAll<UnityEngine.Object>("GuiTemplates");
            if (array != null)
            {
                // The foreach casts each loaded object, so every asset under GuiTemplates must be
                // an AgeModifierSetTemplate. Its name must also be unique, because Dictionary.Add
                // throws on a duplicate key.
                foreach (AgeModifierSetTemplate ageModifierSetTemplate in array)
                {
                    this.modifierSetTemplates.Add(ageModifierSetTemplate.name, ageModifierSetTemplate);
                }
                Gui.Log("Loaded " + this.modifierSetTemplates.Count + " modifier templates", new object[0]);
            }
            else
            {
                Gui.Log("No modifier templates found", new object[0]);
            }
            AgeAudio.AgeAudioInterface = new GuiAudioProxy();
            if (this.GuiTooltipController != null)
            {
                this.GuiTooltipController.Initialize(this);
            }
            Diagnostics.Progress.SetProgress(Diagnostics.Progress.Current + 0.2f);
            yield return Coroutine.WaitForNumberOfFrames(2u);
            this.Loaded = true;
            Gui.StopProfiling("GuiManager.Load()");
            // Windows load after Loaded is set, in the two passes described in LoadGuiWindows.
            yield return this.LoadGuiWindows();
        }

        /// <summary>
        /// Reverses Load: it unloads each window, then has each stack destroy its windows, then
        /// clears the lookups and resets AgeManager. A later Load rebuilds everything from scratch.
        /// </summary>
        public virtual void Unload()
        {
            for (int i = 0; i < this.guiWindowsFromBackToFront.Count; i++)
            {
                this.guiWindowsFromBackToFront[i].Unload();
                this.guiWindowsFromBackToFront[i].Loaded = false;
            }
            this.guiWindowsFromBackToFront.Clear();
            this.GuiWindowsLoaded = false;
            for (int j = 0; j < this.guiWindowStacks.Count; j++)
            {
                this.guiWindowStacks[j].DestroyWindows();
            }
            this.guiWindowStacks.Clear();
            this.guiWindowsByName.Clear();
            this.guiWindowsByType.Clear();
            this.AgeManager.Reset();
            this.Loaded = false;
        }

        /// <summary>
        /// Returns null on a miss, and also when the registered window is not a T.
        /// </summary>
        public T GetWindow<T>(bool reportError = true) where T : GuiWindow
        {
            GuiWindow window = this.GetWindow(typeof(T), reportError);
            return window as T;
        }

        /// <summary>
        /// Looks up by exact type only. The error log can be suppressed for optional lookups by
        /// passing reportError false.
        /// </summary>
        public GuiWindow GetWindow(Type guiWindowType, bool reportError = true)
        {
            GuiWindow result;
            if (this.guiWindowsByType.TryGetValue(guiWindowType, out result))
            {
                return result;
            }
            if (reportError)
            {
                Diagnostics.LogError("Could not find GuiWindow of type '{0}'", new object[]
                {
                    guiWindowType
                });
            }
            return null;
        }

        public GuiWindow GetWindow(StaticString guiWindowName)
        {
            GuiWindow result;
            if (this.guiWindowsByName.TryGetValue(guiWindowName, out result))
            {
                return result;
            }
            Diagnostics.LogError("Could not find GuiWindow named '{0}'", new object[]
            {
                guiWindowName
            });
            return null;
        }

        /// <summary>
        /// Showing and hiding always go through the window's own stack, which decides how the
        /// window relates to the other windows in it.
        /// </summary>
        public virtual void ShowWindow(GuiWindow guiWindow, bool instant = false)
        {
            Gui.AssertNotNull(guiWindow);
            guiWindow.GuiWindowsStack.ShowWindow(guiWindow, instant);
        }

        public void ShowWindow<T>(bool instant = false) where T : GuiWindow
        {
            GuiWindow window = this.GetWindow<T>(true);
            if (window != null)
            {
                this.ShowWindow(window, instant);
            }
        }

        public void ShowWindow(Type type, bool instant = false)
        {
            GuiWindow window = this.GetWindow(type, true);
            if (window != null)
            {
                this.ShowWindow(window, instant);
            }
        }

        public void ShowWindow(StaticString guiWindowName, bool instant = false)
        {
            GuiWindow window = this.GetWindow(guiWindowName);
            if (window != null)
            {
                this.ShowWindow(window, instant);
            }
        }

        public void HideWindow<T>(bool instant = false) where T : GuiWindow
        {
            GuiWindow window = this.GetWindow<T>(true);
            if (window != null)
            {
                this.HideWindow(window, instant);
            }
        }

        public void HideWindow(Type type, bool instant = false)
        {
            GuiWindow window = this.GetWindow(type, true);
            if (window != null)
            {
                this.HideWindow(window, instant);
            }
        }

        public void HideWindow(StaticString guiWindowName, bool instant = false)
        {
            GuiWindow window = this.GetWindow(guiWindowName);
            if (window != null)
            {
                this.HideWindow(window, instant);
            }
        }

        public virtual void HideWindow(GuiWindow guiWindow, bool instant = false)
        {
            Gui.AssertNotNull(guiWindow);
            guiWindow.GuiWindowsStack.HideWindow(guiWindow, instant);
        }

        /// <summary>
        /// Walks every instantiated window, including those missing from the name or type tables,
        /// and asks its stack to hide it.
        /// </summary>
        public void HideAllWindows(bool instant = false)
        {
            for (int i = 0; i < this.guiWindowsFromBackToFront.Count; i++)
            {
                this.guiWindowsFromBackToFront[i].GuiWindowsStack.HideWindow(this.guiWindowsFromBackToFront[i], instant);
            }
        }

        /// <summary>
        /// Called by GuiPanel when a show begins, so that Update starts refreshing the panel.
        /// </summary>
        public void OnGuiPanelBeginShow(GuiPanel guiPanel)
        {
            this.shownGuiPanels.Add(guiPanel);
        }

        /// <summary>
        /// Called by GuiPanel when a hide ends. Removal from the shown list is deferred to the end
        /// of Update.
        /// </summary>
        public void OnGuiPanelEndHide(GuiPanel guiPanel)
        {
            this.hiddenGuiPanels.Add(guiPanel);
        }

        /// <summary>
        /// Returns null and logs an error when no template has that asset name.
        /// </summary>
        public AgeModifierSetTemplate FindModifierSetTemplate(StaticString styleName)
        {
            if (this.modifierSetTemplates.ContainsKey(styleName))
            {
                return this.modifierSetTemplates[styleName];
            }
            Gui.LogError("Trying to find unknown AgeModifierSetTemplate <" + styleName + ">", new object[0]);
            return null;
        }

        /// <summary>
        /// Scans from the end of the back-to-front list, so the frontmost visible window wins.
        /// Windows are skipped when their exact type, or the GameObject name of their stack,
        /// appears in the ignore lists. For example, with [A, B, C] where C is ignored and B is
        /// visible, the result is B. It returns null when nothing qualifies.
        /// </summary>
        public GuiWindow GetFirstVisibleGuiWindowFromFront(Type[] ignoredTypes = null, string[] ignoredStacks = null)
        {
            for (int i = this.guiWindowsFromBackToFront.Count - 1; i >= 0; i--)
            {
                GuiWindow guiWindow = this.guiWindowsFromBackToFront[i];
                bool isIgnored = false;
                if (ignoredTypes != null && ignoredTypes.Length > 0)
                {
                    for (int j = 0; j < ignoredTypes.Length; j++)
                    {
                        if (guiWindow.GetType() == ignoredTypes[j])
                        {
                            isIgnored = true;
                        }
                    }
                }
                if (ignoredStacks != null && ignoredStacks.Length > 0)
                {
                    for (int k = 0; k < ignoredStacks.Length; k++)
                    {
                        if (guiWindow.GuiWindowsStack.name == ignoredStacks[k])
                        {
                            isIgnored = true;
                        }
                    }
                }
                if (!isIgnored && guiWindow.Visible)
                {
                    return guiWindow;
                }
            }
            return null;
        }

        /// <summary>
        /// Turning AgeManager.AutoInit off makes GuiPanel.Awake hide its transform. It also means
        /// Load must call AgeManager.Init itself.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.Loaded = false;
            this.DebugMode = false;
            this.GuiRoot = base.gameObject;
            this.GuiTooltipController = base.GetComponentInChildren<GuiTooltipController>();
            AgeManager.AutoInit = false;
        }

        /// <summary>
        /// Needs gameService from BindServices. Any live game is released from the windows before
        /// the handler is detached.
        /// </summary>
        protected override void Releasing()
        {
            base.Releasing();
            if (this.gameService.Game != null)
            {
                this.OnGameReleasing();
            }
            this.gameService.GameChange -= new EventHandler<GameChangeEventArgs>(this.GameService_GameChange);
        }

        /// <summary>
        /// The dirty flags are cleared before Refresh, so a Refresh that marks the panel dirty
        /// again causes one more refresh on the next frame rather than being lost. The loop
        /// re-reads Count on each pass, so a panel that starts showing during the loop is updated
        /// in the same frame.
        /// </summary>
        protected virtual void Update()
        {
            for (int i = 0; i < this.shownGuiPanels.Count; i++)
            {
                if (this.shownGuiPanels[i].Visible)
                {
                    GuiPanel guiPanel = this.shownGuiPanels[i];
                    if (guiPanel.Dirty || guiPanel.DirtyFromAI)
                    {
                        guiPanel.Dirty = false;
                        guiPanel.DirtyFromAI = false;
                        guiPanel.Refresh();
                    }
                    guiPanel.SpecificUpdate();
                }
            }
            // Drains the panels that finished hiding this frame, including ones whose hide ended
            // inside SpecificUpdate in the loop above. Each queued entry removes one matching
            // entry from the shown list.
            for (int j = this.hiddenGuiPanels.Count - 1; j >= 0; j--)
            {
                this.shownGuiPanels.Remove(this.hiddenGuiPanels[j]);
                this.hiddenGuiPanels.RemoveAt(j);
            }
        }

        /// <summary>
        /// Runs each in-game window's OnGameCreated coroutine one after another, skipping windows
        /// already marked GameReady. Out-of-game windows are skipped too, but every window ends up
        /// marked GameReady. Profiling is resumed and paused around each window's coroutine.
        /// </summary>
        protected virtual IEnumerator OnGameCreated()
        {
            Gui.StartProfiling("GuiManager.OnGameCreated()", false);
            for (int i = 0; i < this.guiWindowsFromBackToFront.Count; i++)
            {
                if (!this.guiWindowsFromBackToFront[i].OutGame && !this.guiWindowsFromBackToFront[i].GameReady)
                {
                    Gui.ResumeProfiling("GuiManager.OnGameCreated()");
                    yield return this.guiWindowsFromBackToFront[i].OnGameCreated();
                    Gui.PauseProfiling("GuiManager.OnGameCreated()");
                }
                this.guiWindowsFromBackToFront[i].GameReady = true;
            }
            this.AgeManager.FocusedControl = null;
            Gui.StopProfiling("GuiManager.OnGameCreated()");
            yield break;
        }

        /// <summary>
        /// Every window, including out-of-game ones, is told the game is going away. Clearing
        /// GameReady lets the next game creation run OnGameCreated on them again.
        /// </summary>
        protected virtual void OnGameReleasing()
        {
            for (int i = 0; i < this.guiWindowsFromBackToFront.Count; i++)
            {
                this.guiWindowsFromBackToFront[i].OnGameReleasing();
                this.guiWindowsFromBackToFront[i].GameReady = false;
            }
        }

        /// <summary>
        /// Only stacks whose GameObject name matches a database definition are kept, and they are
        /// kept in database order, which fixes the stack order of the window list. Inactive
        /// children are searched too. A definition with no matching stack is logged and skipped.
        /// </summary>
        private void RegisterWindowsStacks()
        {
            this.guiWindowStacks.Clear();
            List<GuiWindowsStack> allWindows = base.GetComponentsInChildren<GuiWindowsStack>(true).ToList<GuiWindowsStack>();
            GuiWindowsStackDefinition[] values = Databases.GetDatabase<GuiWindowsStackDefinition>(true).GetValues();
            for (int i = 0; i < values.Length; i++)
            {
                GuiWindowsStack guiWindowsStack = allWindows.Find((GuiWindowsStack guiWindowStack) => (StaticString)guiWindowStack.name == values[i].Name);
                if (guiWindowsStack == null)
                {
                    Diagnostics.LogError("Could not find GuiWindowsStack named '{0}'", new object[]
                    {
                        values[i].Name
                    });
                }
                else
                {
                    guiWindowsStack.GuiWindowsStackDefinition = values[i];
                    this.guiWindowStacks.Add(guiWindowsStack);
                }
            }
        }

        /// <summary>
        /// Each stack instantiates its windows. They are then appended to the ordered list and
        /// added to the name and type tables on a first-come basis.
        /// </summary>
        private void InstantiateWindows()
        {
            Gui.StartProfiling("GuiManager.InstantiateWindows()", false);
            for (int i = 0; i < this.guiWindowStacks.Count; i++)
            {
                Gui.ResumeProfiling("GuiManager.InstantiateWindows()");
                this.guiWindowStacks[i].InstantiateWindows();
                foreach (GuiWindow guiWindow in this.guiWindowStacks[i].GetWindowsFromBackToFront())
                {
                    this.guiWindowsFromBackToFront.Add(guiWindow);
                    if (!this.guiWindowsByName.ContainsKey(guiWindow.Name))
                    {
                        this.guiWindowsByName.Add(guiWindow.Name, guiWindow);
                    }
                    else
                    {
                        Gui.LogError("The windows '{0}' and '{1}' have the same name.", new object[]
                        {
                            this.guiWindowsByName[guiWindow.Name].gameObject.GetPath(string.Empty),
                            guiWindow.gameObject.GetPath(string.Empty)
                        });
                    }
                    if (!this.guiWindowsByType.ContainsKey(guiWindow.GetType()))
                    {
                        this.guiWindowsByType.Add(guiWindow.GetType(), guiWindow);
                    }
                    else
                    {
                        // Only logged, not an error: a second window of the same type stays
                        // reachable by name.
                        Gui.Log("The windows '{0}' and '{1}' have the same type and should be used by name only.", new object[]
                        {
                            this.guiWindowsByType[guiWindow.GetType()].gameObject.GetPath(string.Empty),
                            guiWindow.gameObject.GetPath(string.Empty)
                        });
                    }
                }
                Gui.PauseProfiling("GuiManager.InstantiateWindows()");
            }
            Gui.StopProfiling("GuiManager.InstantiateWindows()");
        }

        /// <summary>
        /// Out-of-game windows load first, then the in-game ones, each awaited in turn. For windows
        /// [A(out), B(in), C(out)] the load order is A, C, B. GuiWindowsLoaded is set only after
        /// both passes finish.
        /// </summary>
        private IEnumerator LoadGuiWindows()
        {
            Gui.StartProfiling("GuiManager.LoadGuiWindows()", false);
            for (int i = 0; i < this.guiWindowsFromBackToFront.Count; i++)
            {
                if (this.guiWindowsFromBackToFront[i].OutGame)
                {
                    Gui.ResumeProfiling("GuiManager.LoadGuiWindows()");
                    yield return this.guiWindowsFromBackToFront[i].Load();
                    this.guiWindowsFromBackToFront[i].Loaded = true;
                    Gui.PauseProfiling("GuiManager.LoadGuiWindows()");
                }
            }
            for (int j = 0; j < this.guiWindowsFromBackToFront.Count; j++)
            {
                if (!this.guiWindowsFromBackToFront[j].OutGame)
                {
                    Gui.ResumeProfiling("GuiManager.LoadGuiWindows()");
                    yield return this.guiWindowsFromBackToFront[j].Load();
                    this.guiWindowsFromBackToFront[j].Loaded = true;
                    Gui.PauseProfiling("GuiManager.LoadGuiWindows()");
                }
            }
            this.GuiWindowsLoaded = true;
            Gui.StopProfiling("GuiManager.LoadGuiWindows()");
            yield break;
        }

        /// <summary>
        /// Creation starts the window setup as a coroutine on this component, with exceptions
        /// routed to Gui.CoroutineExceptionCb. Releasing is handled synchronously, and other
        /// actions are ignored.
        /// </summary>
        private void GameService_GameChange(object sender, GameChangeEventArgs e)
        {
            if (e.Action == GameChangeAction.Creation)
            {
                UnityCoroutine.StartCoroutine(this, this.OnGameCreated(), new EventHandler<CoroutineExceptionEventArgs>(Gui.CoroutineExceptionCb));
                return;
            }
            if (e.Action == GameChangeAction.Releasing)
            {
                this.OnGameReleasing();
            }
        }
    }
}
