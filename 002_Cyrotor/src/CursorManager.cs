/*
 * Chooses the mouse cursor and feeds extra pick hits to the base cursor manager. String keys are
 * added and removed by game code, and the current cursor targets add their own through AddKey and
 * RemoveKey. Each change marks the manager dirty, and on the next Update the highest-priority
 * database rule that is valid for the current keys is pushed to the GUI service. The manager also
 * swaps cursor types between normal and scan variants, depending on the scan-view flag it receives
 * from the view service. When the pointer hits nothing else, it offers the line the pointer is
 * over as a target. Game start and end events connect it to the layer service and reset all cursor
 * state.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

using UnityEngine;

using CursorManagerBase = Cyrotor.Unity.View.CursorManager;
using CursorTargetBase = Cyrotor.Unity.View.CursorTarget;

#endregion

public class CursorManager : CursorManagerBase, IMouseCursorService
{
    #region Constants

    /// <summary>
    /// Layer name looked up in FillHits; the current cursor must include this layer in its mask
    /// before line picking is tried.
    /// </summary>
    public static StaticString LineLayerName = new StaticString("LineRendererLayer");

    #endregion

    #region Fields

    /// <summary>
    /// Active cursor keys, with no duplicates because AddKey checks first. A single RemoveKey drops
    /// a key however many callers added it.
    /// </summary>
    private List<StaticString> keys;
    private IDatabase<MouseCursorRule> mouseCursorRuleDatabase;
    private MouseCursorRule[] mouseCursorRules;
    /// <summary>
    /// Last rule accepted by the GUI service; ResolveMouseCursor compares against it so the GUI
    /// cursor is only changed when the winning rule differs.
    /// </summary>
    private MouseCursorRule currentMouseCursorRule;
    private IGuiService guiService;
    private IGameService gameService;
    private ILayerService layerService;
    /// <summary>
    /// Set when the keys change or at the end of binding. It stays set until a resolve succeeds, so
    /// Update keeps retrying rule loading or the cursor change on later frames.
    /// </summary>
    private bool dirty;
    /// <summary>
    /// The mouse-covered value from the previous Update, kept so the MouseCovered key is only added
    /// or removed when the value flips.
    /// </summary>
    private bool lastTurnAgeManagerIsMouseCovered;
    private bool verbose = false;
    /// <summary>
    /// Written by the scan-view event and read only in ChangeCursor, so switching views affects the
    /// next cursor change and not the current cursor.
    /// </summary>
    private bool scanViewEnabled;

    #endregion

    #region Methods

    /// <summary>
    /// Binds the services associated with the cursor manager.
    /// </summary>
    /// <returns>An enumeration of <see cref="IEnumerator"/> To drive the coroutine process.</returns>
    public override IEnumerator BindServices()
    {
        // The key list exists from the start of binding; AddKey, RemoveKey and rule resolution
        // all read it.
        this.keys = new List<StaticString>();
        // NOTE: Call the base method first. The instance initialize itself after that, assuming all services are loaded.
        yield return base.BindServices();
        // The game service must be bound here, before its GameChange event is subscribed to on the
        // next statement.
        yield return this.BindService<IGameService>((IGameService service) =>
        {
            this.gameService = service;
        });
        this.gameService.GameChange += this.GameService_GameChange;

        yield return this.BindService<IGuiService>((IGuiService service) =>
        {
            this.guiService = service;
        });

        // Add self as service
        Services.AddService<IMouseCursorService>(this);

        IViewService viewService = null;
        yield return this.BindService<IViewService>((IViewService service) =>
        {
            viewService = service;
        });
        // The view service is only kept in a local, so this subscription is the only link to it.
        viewService.ScanViewSwitched += ViewService_ScanViewSwitched;

        // Force the first dirty in order to update the mouse cursor
        this.dirty = true;
    }

    public void AddKey(StaticString key)
    {
        // Only a key that is new sets dirty; adding an existing key changes nothing.
        if (this.keys.Contains(key) == false)
        {
            this.keys.Add(key);
            this.dirty = true;
        }
    }

    public void RemoveKey(StaticString key)
    {
        // Removes the first match only, which is the single entry AddKey allows; an absent key
        // leaves dirty untouched.
        for (int i = 0; i < this.keys.Count; i++)
        {
            if (this.keys[i] == key)
            {
                this.keys.RemoveAt(i);
                this.dirty = true;
                return;
            }
        }
    }

    /// <summary>
    /// Switches the cursor.
    /// </summary>
    /// <param name="cursorType">Type of the cursor.</param>
    /// <param name="parameters">The parameters.</param>
    public override void ChangeCursor(Type cursorType, params object[] parameters)
    {
        // In scan view, star-system and encounter cursors become their scan variants, and every
        // other requested type, including null, becomes ScanGalaxyCursor.
        if (this.scanViewEnabled)
        {
            if (cursorType == typeof(StarSystemCursor))
            {
                cursorType = typeof(ScanStarSystemCursor);
            }
            else if (cursorType == typeof(EncounterCursor))
            {
                cursorType = typeof(ScanEncounterCursor);
            }
            else
            {
                cursorType = typeof(ScanGalaxyCursor);
            }
        }
        else
        {
            // Outside scan view, each scan variant is mapped back to its normal type, and any
            // other type passes through unchanged.
            if (cursorType == typeof(ScanStarSystemCursor))
            {
                cursorType = typeof(StarSystemCursor);
            }
            else if (cursorType == typeof(ScanEncounterCursor))
            {
                cursorType = typeof(EncounterCursor);
            }
            else if (cursorType == typeof(ScanGalaxyCursor))
            {
                cursorType = typeof(GalaxyCursor);
            }
        }
        base.ChangeCursor(cursorType, parameters);
    }

    /// <summary>
    /// Raises the component's update event.
    /// </summary>
    protected override void Update()
    {
        // Call the base update method.
        base.Update();

        // Update the manager.
        bool isMouseCovered = AgeManager.IsMouseCovered;
        // Edge detection: for example, covered going false to true adds MouseCovered once, and the
        // key stays until a frame sees it uncovered.
        if (this.lastTurnAgeManagerIsMouseCovered != isMouseCovered)
        {
            if (isMouseCovered)
            {
                this.AddKey(@"MouseCovered");
            }
            else
            {
                this.RemoveKey(@"MouseCovered");
            }

            this.lastTurnAgeManagerIsMouseCovered = isMouseCovered;
        }
        if (this.dirty)
        {
            // The first dirty frame only loads the rules and leaves dirty set, so resolution
            // happens on the following frame. If the database is absent, loading is retried on
            // each dirty frame.
            if (this.mouseCursorRules == null)
            {
                this.LoadMouseRules();
            }
            else
            {
                this.ResolveMouseCursor();
            }
        }
    }

    protected override void Releasing()
    {
        // Stop listening to the game service. 
        if (this.gameService != null)
        {
            // Only the game-service handler is removed here; the instance is also dropped so a
            // second release does nothing.
            this.gameService.GameChange -= this.GameService_GameChange;
            this.gameService = null;
        }

        base.Releasing();
    }

    protected override void FillHits(Camera unityCamera, Vector3 mousePosition, List<CursorManager.CursorTargetRaycastHit> hits)
    {
        base.FillHits(unityCamera, mousePosition, hits);

        // If hits contain raycast hits, don't add the lines.
        if (hits.Count > 0)
        {
            return;
        }

        // Bit for the line layer. The check below skips line picking for cursors whose layer mask
        // does not include that layer.
        int lineRendererLayerMask = 1 << LayerMask.NameToLayer(LineLayerName);
        if ((this.CurrentCursor.LayerMask & lineRendererLayerMask) == 0)
        {
            return; // not interested
        }

        ILineRendererService lineRendererService = Services.GetService<ILineRendererService>();
        if (lineRendererService == null)
        {
            return;
        }

        // The path to test against comes from the first selected target that is a docking slot or
        // a galaxy garrison; both stay Invalid if no such target is selected.
        NodePosition start = NodePosition.Invalid;
        NodePosition goal = NodePosition.Invalid;
        for (int i = 0; i < this.SelectedCursorTargets.Count; i++)
        {
            DockingSlotCursorTarget dockingSlot = this.SelectedCursorTargets[i] as DockingSlotCursorTarget;
            if (dockingSlot != null)
            {
                // For a docking slot, only the node of the first garrison it enumerates is used,
                // and only as start; goal stays Invalid.
                foreach (GalaxyGarrison galaxyGarrison in dockingSlot.GalaxyGarrisons)
                {
                    start = galaxyGarrison.Garrison.NodePosition;
                    break;
                }

                break;
            }

            GalaxyGarrisonCursorTarget garrison = this.SelectedCursorTargets[i] as GalaxyGarrisonCursorTarget;
            if (garrison != null)
            {
                // A garrison that is not a fleet still ends the search, with start and goal left
                // Invalid.
                Fleet fleet = garrison.GalaxyGarrison.Garrison as Fleet;
                if (fleet != null)
                {
                    if (fleet.Position.IsInMovement)
                    {
                        start = fleet.Position.Movement.Start;
                        goal = fleet.Position.Movement.Goal;
                    }
                    else
                    {
                        // A stationary fleet only gives a start; a moving fleet gives both ends of
                        // its movement.
                        start = fleet.NodePosition;
                    }
                }

                break;
            }
        }

        // The service decides which line lies under the pointer. A null result, or a line with no
        // pick helper, adds no hit.
        LineToRender pickedLineToRender = lineRendererService.GetCurrentPickedLineToRender(unityCamera, mousePosition, start, goal);
        if (pickedLineToRender == null || pickedLineToRender.LineToRenderPickUtility == null)
        {
            return;
        }

        // Hit point along the segment: for example, ends (0,0,0) and (10,0,0) with factor 0.3 give
        // (3,0,0). Its distance from the camera is what the hit reports.
        Vector3 hit = Vector3.Lerp(pickedLineToRender.Position0, pickedLineToRender.Position1, pickedLineToRender.LastHighlightLerpFactor);
        float distance = (unityCamera.transform.position - hit).magnitude;

        CursorTargetBase pickedCursorTarget = pickedLineToRender.LineToRenderPickUtility.GetCursorTarget(pickedLineToRender.LastHighlightLerpFactor);
        if (pickedCursorTarget != null)
        {
            hits.Add(new CursorManager.CursorTargetRaycastHit(pickedCursorTarget, hit, distance));
        }
    }

    /// <summary>
    /// Gets called by the game service when game list changed.
    /// </summary>
    /// <param name="sender">
    /// The object sending the event.
    /// </param>
    /// <param name="e">
    /// The event data.
    /// </param>
    private void GameService_GameChange(object sender, GameChangeEventArgs e)
    {
        switch (e.Action)
        {
            case GameChangeAction.Began:
                {
                    // Started by name so that the Ended and Cancelled branch can stop it by the
                    // same name if the layer service never appeared.
                    this.StartCoroutine("WaitForLayerService");
                    break;
                }
            case GameChangeAction.Ended:
            case GameChangeAction.Cancelled:
                {
                    // Unhooks from the layer service and sets it to null, so the next game start
                    // polls for it again and subscribes afresh.
                    this.StopCoroutine("WaitForLayerService");
                    if (this.layerService != null)
                    {
                        this.layerService.LayerDescriptorChanged -= this.LayerService_LayerDescriptorChanged;
                        this.layerService = null;
                    }
                    // Clears the cursor, the selection and all three target lists, so no target
                    // from the ended game stays referenced.
                    this.ResetCursorToNull();
                    this.Select(null);
                    this.HighlightedCursorTargets.Clear();
                    this.HoveredCursorTargets.Clear();
                    this.SelectedCursorTargets.Clear();
                    break;
                }
        }
    }

    private void LoadMouseRules()
    {
        // The database is fetched without the flag set, and a null result is handled by leaving
        // the rules unloaded.
        this.mouseCursorRuleDatabase = Databases.GetDatabase<MouseCursorRule>(false);
        if (this.mouseCursorRuleDatabase != null)
        {
            // Load rules set.
            Diagnostics.Log("CursorManager.LoadMouseRules");
            this.mouseCursorRules = this.mouseCursorRuleDatabase.GetValues();
            for (int i = 0; i < this.mouseCursorRules.Length; i++)
            {
                MouseCursorRule mouseCursorRule = this.mouseCursorRules[i];
                // Each rule is loaded once here, before any ResolveMouseCursor call uses it.
                mouseCursorRule.Load();
            }
            Diagnostics.Log("CursorManager.LoadMouseRules success with {0} rules", this.mouseCursorRules.Length);
        }
    }

    private void ResolveMouseCursor()
    {
        // Starting at int.MinValue lets a valid rule of any priority win.
        int priority = int.MinValue;
        MouseCursorRule res = null;
        if (this.mouseCursorRules != null)
        {
            for (int i = 0; i < this.mouseCursorRules.Length; i++)
            {
                // Strict comparison keeps the earliest rule on ties: with valid priorities 5, 10,
                // 10, the first 10 wins.
                if (this.mouseCursorRules[i].Priority > priority && this.mouseCursorRules[i].Valid(keys))
                {
                    res = this.mouseCursorRules[i];
                    priority = res.Priority;
                }
            }
            if (this.currentMouseCursorRule != res)
            {
                // A null winner is sent as a null cursor name. The rule is only recorded if the
                // GUI accepts the change; otherwise dirty stays set and the change is retried next
                // frame.
                bool changing = this.guiService.ChangeMouseCursor(res != null ? res.GuiCursorNameStaticString : null);
                if (changing)
                {
                    this.currentMouseCursorRule = res;
                    if (this.verbose)
                    {
                        Diagnostics.Log("MouseCursorManager.Changing currentMouseCursorRule : {0}", res != null ? res.Name.ToString() : "null");
                    }

                    this.dirty = false;
                }
            }
            else
            {
                this.dirty = false;
            }
        }
    }
    private bool ContainsKey(StaticString key)
    {
        return this.keys.Contains(key);
    }
    private int IndexOfKey(StaticString key)
    {
        return this.keys.IndexOf(key);
    }

    private IEnumerator WaitForLayerService()
    {
        // Polls once per frame, starting one frame after the game begins, until the layer service
        // exists; then it subscribes once and the coroutine ends.
        while (this.layerService == null)
        {
            yield return null;
            this.layerService = Services.GetService<ILayerService>();
        }
        this.layerService.LayerDescriptorChanged += this.LayerService_LayerDescriptorChanged;
    }
    
    private void ViewService_ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
    {
        // Only the flag is stored; the cursor type is remapped at the next ChangeCursor.
        this.scanViewEnabled = e.InScanViewMode;
    }
    
    /// <summary>
    /// Invoked every time the active layer changes.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">The event data.</param>
    private void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
    {
        if (this.CurrentCursor == null)
        {
            return;
        }
        // Calls Highlight(null) and then Highlight for each entry of HighlightedCursorTargets, so
        // the highlight is reapplied after the active layer changes.
        if (this.HighlightedCursorTargets.Count > 0)
        {
            this.Highlight(null);
            for (int i = 0; i < this.HighlightedCursorTargets.Count; i++)
            {
                this.Highlight(this.HighlightedCursorTargets[i]);
            }
        }
    }
    #endregion
}
