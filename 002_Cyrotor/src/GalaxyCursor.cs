/*
 * Drives the mouse cursor on the galaxy overview. It picks what is hovered from two physics
 * layers, limits multi-selection of fleets to a single empire, and turns clicks into view actions.
 * The service properties fetch their services lazily through weak references and fetch them again
 * once a target has gone. OnCursorClick tries the hovered targets in a fixed priority order and
 * stops at the first one that acts. The cursor keys it pushes to the mouse-cursor service are
 * tracked in a list, so deactivation removes exactly those keys.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using System.Collections.Generic;
using UnityEngine;
using MouseButton = Cyrotor.Unity.Input.Input.MouseButton;

public class GalaxyCursor : Cyrotor.Unity.View.Cursor
{
    /// <summary>
    /// Its layer index is one of the two bits OR-ed into LayerMask in the constructor.
    /// </summary>
    public static StaticString LayerName = "GalaxyOverviewCursorTarget";

    public static StaticString ScanLayerName = "ScanGalaxyOverviewCursorTarget";

    /// <summary>
    /// Built from GetType(), which gives the runtime type, so a subclass pushes its own type name
    /// as its cursor key.
    /// </summary>
    private StaticString worldCursorTypeAsStaticStringForCursorKey;

    /// <summary>
    /// Keys this instance has pushed to the mouse-cursor service. AddMouseCursorKey does not check
    /// for duplicates, so a key can appear more than once.
    /// </summary>
    private List<StaticString> addedMouseCursorKeys = new List<StaticString>();

    private WeakReference<ICursorService> privateCursorServiceWeakRef;

    private WeakReference<ICursorTargetService> privateCursorTargetService;

    private WeakReference<IMouseCursorService> privateMouseCursorService;

    protected ICursorService CursorService
    {
        get
        {
            // The service is fetched again when no reference is held yet, or when the weakly held
            // target has been collected. Otherwise the cached target is returned without a lookup.
            if (privateCursorServiceWeakRef == null || !privateCursorServiceWeakRef.IsAlive || privateCursorServiceWeakRef.Target == null)
            {
                privateCursorServiceWeakRef = Services.GetServiceWeakRef<ICursorService>();
                View.AssertNotNull(privateCursorServiceWeakRef);
                View.AssertNotNull(privateCursorServiceWeakRef.Target);
            }
            return privateCursorServiceWeakRef.Target;
        }
    }

    protected ICursorTargetService CursorTargetService
    {
        get
        {
            // Same lazy fetch as CursorService: resolve again whenever the weak reference is
            // missing or dead.
            if (privateCursorTargetService == null || !privateCursorTargetService.IsAlive || privateCursorTargetService.Target == null)
            {
                privateCursorTargetService = Services.GetServiceWeakRef<ICursorTargetService>();
                View.AssertNotNull(privateCursorTargetService);
                View.AssertNotNull(privateCursorTargetService.Target);
            }
            return privateCursorTargetService.Target;
        }
    }

    protected IMouseCursorService MouseCursorService
    {
        get
        {
            // Same lazy fetch as CursorService. The key methods below reach the service only
            // through this property.
            if (privateMouseCursorService == null || !privateMouseCursorService.IsAlive || privateMouseCursorService.Target == null)
            {
                privateMouseCursorService = Services.GetServiceWeakRef<IMouseCursorService>();
                View.AssertNotNull(privateMouseCursorService);
                View.AssertNotNull(privateMouseCursorService.Target);
            }
            return privateMouseCursorService.Target;
        }
    }

    public GalaxyCursor()
    {
        // Each layer name becomes one bit. For example, if the layers were 8 and 9, the mask would
        // be 256 | 512 = 768.
        base.LayerMask = (1 << UnityEngine.LayerMask.NameToLayer(GalaxyCursor.LayerName) | 1 << UnityEngine.LayerMask.NameToLayer(GalaxyCursor.ScanLayerName));
        base.TraverseAll = true;
        this.worldCursorTypeAsStaticStringForCursorKey = base.GetType().ToString();
    }

    /// <summary>
    /// A fleet target is refused when any already selected target that exposes an empire belongs to
    /// a different empire. Targets that are not fleets, and an empty selection list, are always
    /// accepted.
    /// </summary>
    public override bool ValidateSimultaneousSelection(Cyrotor.Unity.View.CursorTarget cursorTarget, List<Cyrotor.Unity.View.CursorTarget> alreadySelectedCursorTargets)
    {
        GalaxyFleetCursorTarget galaxyFleetCursorTarget = cursorTarget as GalaxyFleetCursorTarget;
        if (galaxyFleetCursorTarget != null)
        {
            for (int i = 0; i < alreadySelectedCursorTargets.Count; i++)
            {
                IEmpireProvider empireProvider = alreadySelectedCursorTargets[i] as IEmpireProvider;
                if (empireProvider != null && empireProvider.Empire != galaxyFleetCursorTarget.Empire)
                {
                    return false;
                }
            }
        }
        return true;
    }

    public override void ChangeCursorForTarget(Cyrotor.Unity.View.CursorTarget cursorTarget)
    {
        // Only garrison targets switch the cursor here; every other target type returns without a
        // change.
        GalaxyGarrisonCursorTarget galaxyGarrisonCursorTarget = cursorTarget as GalaxyGarrisonCursorTarget;
        if (galaxyGarrisonCursorTarget != null)
        {
            GalaxyFleet galaxyFleet = galaxyGarrisonCursorTarget.GalaxyGarrison as GalaxyFleet;
            // Automated fleets never get the garrison cursor. A garrison that is not a GalaxyFleet
            // passes this test with galaxyFleet null, and null is then handed on as the cursor
            // parameter.
            if (galaxyFleet != null && galaxyFleet.Fleet.IsAutomated)
            {
                return;
            }
            this.CursorService.ChangeCursor(typeof(GalaxyGarrisonCursor), new object[]
            {
                galaxyFleet
            });
        }
    }

    protected override void OnCursorActivate(bool activate, params object[] parameters)
    {
        // Activation pushes this cursor's type key. Deactivation removes every key this instance
        // added, not just the type key.
        base.OnCursorActivate(activate, parameters);
        if (activate)
        {
            this.AddMouseCursorKey(this.worldCursorTypeAsStaticStringForCursorKey);
            return;
        }
        this.ClearMouseCursorKey();
    }

    protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        base.OnCursorClick(mouseButton, cursorTargets);
        // A right click undoes a forced zoom on the overview level. It then goes on to the
        // selection check, so if SelectionButton is also Right, the same click both restores zoom
        // and selects.
        if (mouseButton == MouseButton.Right)
        {
            IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
            if (viewService != null)
            {
                GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
                if (galaxyView != null)
                {
                    GalaxyViewLevel_GalaxyOverview galaxyViewLevel_GalaxyOverview = galaxyView.GalaxyViewLevelCurrent as GalaxyViewLevel_GalaxyOverview;
                    if (galaxyViewLevel_GalaxyOverview != null && galaxyViewLevel_GalaxyOverview.HasZoomBeenForced)
                    {
                        galaxyViewLevel_GalaxyOverview.RestoreZoom();
                    }
                }
            }
        }
        if (mouseButton != base.SelectionButton)
        {
            return;
        }
        // Targets are tried in priority order: star system, special node, wrecked mothership,
        // garrison, docking slot, probe bay. The first one that acts ends the method.
        GalaxyStarSystemCursorTarget starSystemTarget = this.GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
        if (starSystemTarget != null)
        {
            IPlayerControllerRepositoryService playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
            View.AssertNotNull(playerControllerRepositoryService);
            // Exploration is indexed by the active player's empire index. The >= test accepts
            // Explored and any later state in the enum. An unexplored system falls through to the
            // special-node check.
            if (starSystemTarget.GalaxyStarSystem.Node.Exploration[playerControllerRepositoryService.ActivePlayerController.Empire.Index] >= EntityExploration.State.Explored)
            {
                IViewService systemViewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
                if (systemViewService != null)
                {
                    GalaxyView systemGalaxyView = systemViewService.CurrentView as GalaxyView;
                    if (systemGalaxyView != null)
                    {
                        systemGalaxyView.SelectGameNode(starSystemTarget.GalaxyStarSystem);
                        return;
                    }
                }
            }
        }
        GalaxySpecialNodeCursorTarget specialNodeTarget = this.GetFirstHoveredCursorTarget<GalaxySpecialNodeCursorTarget>(cursorTargets);
        if (specialNodeTarget != null)
        {
            IPlayerControllerRepositoryService playerControllerService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
            View.AssertNotNull(playerControllerService);
            // Same explored-only rule as for star systems, checked for the active player's empire.
            if (specialNodeTarget.GalaxySpecialNode.Node.Exploration[playerControllerService.ActivePlayerController.Empire.Index] >= EntityExploration.State.Explored)
            {
                IViewService nodeViewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
                if (nodeViewService != null)
                {
                    GalaxyView nodeGalaxyView = nodeViewService.CurrentView as GalaxyView;
                    if (nodeGalaxyView != null)
                    {
                        nodeGalaxyView.SelectGameNode(specialNodeTarget.GalaxySpecialNode);
                        return;
                    }
                }
            }
        }
        // Unlike star systems and special nodes, a wrecked mothership has no exploration check;
        // the view simply zooms in on its node.
        WreckedMothershipCursorTarget wreckedMothershipTarget = this.GetFirstHoveredCursorTarget<WreckedMothershipCursorTarget>(cursorTargets);
        if (wreckedMothershipTarget != null)
        {
            IViewService mothershipViewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
            if (mothershipViewService != null)
            {
                GalaxyView mothershipGalaxyView = mothershipViewService.CurrentView as GalaxyView;
                if (mothershipGalaxyView != null)
                {
                    mothershipGalaxyView.ZoomInOnNode(wreckedMothershipTarget.GalaxyNode);
                    return;
                }
            }
        }
        GalaxyGarrisonCursorTarget garrisonTarget = this.GetFirstHoveredCursorTarget<GalaxyGarrisonCursorTarget>(cursorTargets);
        if (garrisonTarget != null)
        {
            // Hands off to ChangeCursorForTarget, which may return without switching, for example
            // when the fleet is automated.
            this.ChangeCursorForTarget(garrisonTarget);
            return;
        }
        // A hovered docking slot ends processing without any action, so a probe bay hovered by the
        // same click is never reached.
        DockingSlotCursorTarget dockingSlotTarget = this.GetFirstHoveredCursorTarget<DockingSlotCursorTarget>(cursorTargets);
        if (dockingSlotTarget != null)
        {
            return;
        }
        ProbeBayCursorTarget probeBayTarget = this.GetFirstHoveredCursorTarget<ProbeBayCursorTarget>(cursorTargets);
        if (probeBayTarget != null)
        {
            // ChangeCursorForTarget acts only if this target is a GalaxyGarrisonCursorTarget.
            this.ChangeCursorForTarget(probeBayTarget);
            return;
        }
    }

    /// <summary>
    /// Returns the star system of the first star-system target in array order, or null if there is
    /// none.
    /// </summary>
    protected GalaxyStarSystem GetFirstHoveredGalaxyStarSystem(Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        for (int i = 0; i < cursorTargets.Length; i++)
        {
            if (cursorTargets[i] is GalaxyStarSystemCursorTarget)
            {
                return (cursorTargets[i] as GalaxyStarSystemCursorTarget).GalaxyStarSystem;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns whichever star system or special node comes first in the array. The check order only
    /// matters within a single element.
    /// </summary>
    protected GalaxyNode GetFirstHoveredGalaxyNode(Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        for (int i = 0; i < cursorTargets.Length; i++)
        {
            if (cursorTargets[i] is GalaxyStarSystemCursorTarget)
            {
                return (cursorTargets[i] as GalaxyStarSystemCursorTarget).GalaxyStarSystem;
            }
            if (cursorTargets[i] is GalaxySpecialNodeCursorTarget)
            {
                return (cursorTargets[i] as GalaxySpecialNodeCursorTarget).GalaxySpecialNode;
            }
        }
        return null;
    }

    /// <summary>
    /// Matches T or any subclass of T. With no match, including an empty array, it returns null.
    /// </summary>
    protected T GetFirstHoveredCursorTarget<T>(Cyrotor.Unity.View.CursorTarget[] cursorTargets) where T : CursorTarget
    {
        for (int i = 0; i < cursorTargets.Length; i++)
        {
            if (cursorTargets[i] is T)
            {
                return cursorTargets[i] as T;
            }
        }
        return null;
    }

    /// <summary>
    /// Tracks the key before pushing it, so a later ClearMouseCursorKey removes it. Adding the same
    /// key twice records it twice.
    /// </summary>
    protected void AddMouseCursorKey(StaticString key)
    {
        this.addedMouseCursorKeys.Add(key);
        this.MouseCursorService.AddKey(key);
    }

    /// <summary>
    /// Ignores keys this instance never added. When a key was added twice, it removes only one
    /// occurrence and one service entry.
    /// </summary>
    protected void RemoveMouseCursorKeyIFN(StaticString key)
    {
        int index = this.addedMouseCursorKeys.IndexOf(key);
        if (index >= 0)
        {
            this.addedMouseCursorKeys.RemoveAt(index);
            this.MouseCursorService.RemoveKey(key);
        }
    }

    /// <summary>
    /// Changes state only when the requested status differs from the tracked one. For example,
    /// asking to add a key that is already tracked does nothing.
    /// </summary>
    protected void SetMouseCursorKeyStatus(StaticString key, bool added)
    {
        bool isAdded = this.addedMouseCursorKeys.IndexOf(key) >= 0;
        if (added != isAdded)
        {
            if (added)
            {
                this.AddMouseCursorKey(key);
                return;
            }
            this.RemoveMouseCursorKeyIFN(key);
        }
    }

    protected bool ContainsCursorKey(StaticString key)
    {
        return this.addedMouseCursorKeys.IndexOf(key) >= 0;
    }

    /// <summary>
    /// Removes every tracked entry from the service, duplicates included, and then empties the list
    /// so the same keys are not removed twice.
    /// </summary>
    protected void ClearMouseCursorKey()
    {
        if (this.addedMouseCursorKeys.Count > 0)
        {
            for (int i = 0; i < this.addedMouseCursorKeys.Count; i++)
            {
                this.MouseCursorService.RemoveKey(this.addedMouseCursorKeys[i]);
            }
            this.addedMouseCursorKeys.Clear();
        }
    }
}
