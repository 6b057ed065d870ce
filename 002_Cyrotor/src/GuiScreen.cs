/*
 * Base for full-screen windows that close on right-click or Exit input and coordinate with the
 * galaxy view, blur backgrounds and the end-turn service. Load resolves the window's GUI element
 * by type name, the side panels window and the child blur backgrounds. OnGameCreated waits for
 * IEndTurnService and subscribes to its state changes; OnGameReleasing unsubscribes. Showing
 * reveals the blurs and, once fully shown, hides the galaxy; hiding shows the galaxy again and
 * hides the blurs. DeferredDirty delays refreshing a visible screen until the game client reaches
 * its main turn state.
 */
using System;
using System.Collections;
using UnityEngine;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Session;

public class GuiScreen : GuiWindow, IInputHandler
{
    protected SidePanelsWindow sidePanelsWindow;
    protected GuiBlurBackground[] blurs;

    private Cyrotor.WeakReference<IEndTurnService> privateEndTurnService;
    private bool deferredDirty;

    public WindowGuiElement WindowGuiElement { get; private set; }

    public virtual bool HasVideoBackground
    {
        get { return true; }
    }

    private Cyrotor.WeakReference<IEndTurnService> EndTurnService
    {
        get { return this.privateEndTurnService; }
        // The setter moves the GameClientStateChange subscription from the old service to the new
        // one. Assigning null, as OnGameReleasing does, therefore leaves no handler attached.
        set
        {
            if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
                this.privateEndTurnService.Target.GameClientStateChange -= this.IEndTurnService_GameClientStateChange;

            this.privateEndTurnService = value;

            if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
                this.privateEndTurnService.Target.GameClientStateChange += this.IEndTurnService_GameClientStateChange;
        }
    }

    public virtual bool HandleInput(Cyrotor.StaticString inputAction)
    {
        if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
        {
            Gui.GuiService.HideWindow(this, false);
            return true;
        }

        return false;
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();

        // Looks up the GUI element whose name is this screen's full type name.
        this.WindowGuiElement = Gui.GetGuiElement((Cyrotor.StaticString)this.GetType().ToString()) as WindowGuiElement;
        Gui.AssertNotNull(this.WindowGuiElement);

        this.sidePanelsWindow = Gui.GuiService.GetWindow<SidePanelsWindow>(true);
        Gui.AssertNotNull(this.sidePanelsWindow);

        // Collected on each Load; show and hide iterate this array, so they rely on Load having
        // run.
        this.blurs = GetComponentsInChildren<GuiBlurBackground>();
    }

    protected override void Unload()
    {
        this.sidePanelsWindow = null;
        this.WindowGuiElement = null;
        base.Unload();
    }

    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();

        yield return Gui.WaitForServiceThenAssignWeakRef<IEndTurnService>(delegate(Cyrotor.WeakReference<IEndTurnService> serviceWeakRef) { this.EndTurnService = serviceWeakRef; });
    }

    protected override void OnGameReleasing()
    {
        this.EndTurnService = null;
        base.OnGameReleasing();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        for (int i = 0; i < this.blurs.Length; i++)
        {
            this.blurs[i].AgeTransform.Visible = true;
        }
    }

    protected override void OnEndShow()
    {
        base.OnEndShow();
        Gui.HideGalaxyForOptimization();
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        Gui.ShowGalaxyForOptimization();
        for (int i = 0; i < this.blurs.Length; i++)
        {
            this.blurs[i].AgeTransform.Visible = false;
        }
    }

    protected void DeferredDirty()
    {
        // A hidden screen is simply marked dirty, while a visible one waits for the main turn
        // state before refreshing.
        if (this.Visible)
            this.StartCoroutine(this.DeferredDirtyCoroutine());
        else
            this.Dirty = true;
    }

    protected IEnumerator DeferredDirtyCoroutine()
    {
        // This flag stops repeated calls from stacking coroutines: while one is waiting, later
        // ones end at once.
        if (!this.deferredDirty)
        {
            this.deferredDirty = true;

            ISessionService sessionService = Cyrotor.Unity.Framework.Services.GetService<ISessionService>();

            IGameClient gameClient = ((Session)sessionService.Session).GameClient;

            while (!(gameClient.CurrentState is GameClientState_Turn_Main))
            {
                yield return null;
            }

            this.Dirty = true;
            this.deferredDirty = false;
        }
    }

    protected virtual void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
    }

    /// <summary>
    /// Both close callbacks go through HandleInput, so a subclass override of it also governs
    /// closing.
    /// </summary>
    private void OnCloseScreenCb(GameObject obj = null)
    {
        this.HandleInput(InputAction.Exit);
    }

    private void OnTitleCloseCb(GameObject obj = null)
    {
        this.HandleInput(InputAction.Exit);
    }
}
