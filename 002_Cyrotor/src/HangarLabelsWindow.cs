/*
 * Keeps one hangar label for each visible galaxy hangar in step with the running game. Two
 * services arrive asynchronously as weak references: the end-turn service, bound during Load and
 * dropped in Unload, and the visible-hangar repository, bound after a game is created and dropped
 * when it is released. The property setters move event subscriptions from the old target to the
 * new one. Repository collection changes then add, remove or refresh single labels, and each turn
 * begin marks the window dirty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

using UnityEngine;

public class HangarLabelsWindow : BaseGarrisonsLabelsWindow<HangarLabel>
{
    private Cyrotor.WeakReference<IVisibleGalaxyHangarRepositoryService> privateVisibleGalaxyHangarRepository;
    private Cyrotor.WeakReference<IEndTurnService> privateEndTurnService;
    
    /// <summary>
    /// Assigning this property moves the GameClientStateChange subscription: the handler leaves the
    /// old target, if it is still alive, before the new reference is stored and subscribed. Setting
    /// null detaches the window, which is how Unload releases it.
    /// </summary>
    private Cyrotor.WeakReference<IEndTurnService> EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }
        set
        {
            if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
            {
                this.privateEndTurnService.Target.GameClientStateChange -= this.IEndTurnService_GameClientStateChange;
            }

            this.privateEndTurnService = value;
            if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
            {
                this.privateEndTurnService.Target.GameClientStateChange += this.IEndTurnService_GameClientStateChange;
            }
        }
    }

    /// <summary>
    /// Works like EndTurnService, moving the GalaxyHangarCollectionChanged handler between
    /// repositories. Assign through the property, not the field, so the handler follows the
    /// reference.
    /// </summary>
    private Cyrotor.WeakReference<IVisibleGalaxyHangarRepositoryService> VisibleGalaxyHangarRepository
    {
        get
        {
            return this.privateVisibleGalaxyHangarRepository;
        }
        set
        {
            if (this.privateVisibleGalaxyHangarRepository != null && this.privateVisibleGalaxyHangarRepository.Target != null)
            {
                this.privateVisibleGalaxyHangarRepository.Target.GalaxyHangarCollectionChanged -= this.VisibleGalaxyHangarRepository_GalaxyHangarCollectionChanged;
            }

            this.privateVisibleGalaxyHangarRepository = value;
            if (this.privateVisibleGalaxyHangarRepository != null && this.privateVisibleGalaxyHangarRepository.Target != null)
            {
                this.privateVisibleGalaxyHangarRepository.Target.GalaxyHangarCollectionChanged += this.VisibleGalaxyHangarRepository_GalaxyHangarCollectionChanged;
            }
        }
    }

    protected override System.Collections.IEnumerator Load()
    {
        yield return base.Load();
        // The callback assigns through the property, so the handler is attached once the service
        // exists.
        yield return Gui.WaitForServiceThenAssignWeakRef<IEndTurnService>(delegate(Cyrotor.WeakReference<IEndTurnService> serviceWeakRef)
        {
            this.EndTurnService = serviceWeakRef;
        });
    }

    protected override void Unload()
    {
        this.EndTurnService = null;
        base.Unload();
    }

    protected override System.Collections.IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();
        yield return Gui.WaitForServiceThenAssignWeakRef<IVisibleGalaxyHangarRepositoryService>(delegate(Cyrotor.WeakReference<IVisibleGalaxyHangarRepositoryService> serviceWeakRef)
        {
            this.VisibleGalaxyHangarRepository = serviceWeakRef;
        });
    }

    protected override void OnGameReleasing()
    {
        // Labels are hidden while the repository is still reachable. Then it is dropped, which
        // unsubscribes its handler, and any pending dirty flag is cleared before the base releases
        // the game.
        this.HideAllLabels();
        this.VisibleGalaxyHangarRepository = null;
        this.Dirty = false;
        base.OnGameReleasing();
    }

    protected override void ShowAllLabels()
    {
        // Each hangar's own transform is the label anchor. With no live repository, nothing is
        // shown.
        if (this.VisibleGalaxyHangarRepository != null && this.VisibleGalaxyHangarRepository.Target != null)
        {
            for (int i = 0; i < this.VisibleGalaxyHangarRepository.Target.GalaxyHangars.Count; i++)
            {
                GalaxyHangar galaxyHangar = this.VisibleGalaxyHangarRepository.Target.GalaxyHangars[i];
                this.ShowLabel(galaxyHangar, galaxyHangar.transform);
            }
        }
    }

    private void ShowLabel(GalaxyHangar galaxyHangar, Transform labelAnchor)
    {
        // hasShip is computed once, when this method runs, and captured by the delegate, so a
        // later change in ship count is not seen by it.
        bool hasShip = galaxyHangar.Hangar.ShipsCount > 0;
        this.ShowLabel(delegate (HangarLabel label)
        {
            label.Bind(this, galaxyHangar, labelAnchor);
            return hasShip;
        });
    }

    private void HideLabel(GalaxyGarrison galaxyHangar)
    {
        this.HideLabel(delegate(HangarLabel label)
        {
            return label.GalaxyHangar == galaxyHangar;
        });
    }

    private Hangar GetHangarFromDockingSlot(DockingSlotCursorTarget dockingSlot)
    {
        // Returns the hangar at the slot's node from the slot empire's DepartmentOfDefense agency,
        // or null when the empire has no such agency.
        DepartmentOfDefense departmentOfDefense = dockingSlot.Empire.GetAgency<DepartmentOfDefense>();
        if (departmentOfDefense != null)
        {
            return departmentOfDefense.GetHangar(dockingSlot.GameNode.NodePosition);
        }

        return null;
    }

    private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Only the turn-begin state sets Dirty; other client state changes are ignored.
        if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
        {
            this.Dirty = true;
        }
    }

    private void VisibleGalaxyHangarRepository_GalaxyHangarCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        GalaxyHangar galaxyHangar = e.Element as GalaxyHangar;
        // An element that is not a GalaxyHangar, including null, rebuilds every label. Otherwise
        // Add shows, Remove hides, and any other action refreshes only labels bound to that
        // hangar. Dirty is set in every case.
        if (galaxyHangar == null)
        {
            this.ResetAllLabels();
        }
        else if (e.Action == CollectionChangeAction.Add)
        {
            this.ShowLabel(galaxyHangar, galaxyHangar.transform);
        }
        else if (e.Action == CollectionChangeAction.Remove)
        {
            this.HideLabel(galaxyHangar);
        }
        else
        {
            this.RefreshLabelPositionAndSize(delegate (HangarLabel label) { return label.GalaxyHangar == galaxyHangar; });
        }
        this.Dirty = true;
    }
}
