/*
 * Keeps the docking slot cursor targets currently registered in the galaxy view and publishes
 * itself as IVisibleDockingSlotRepositoryService while bound. Register and Unregister change the
 * list and raise DockingSlotCollectionChanged with Add or Remove, and NotifyPositionChanged raises
 * Refresh for slots already in the list. Lookups by fleet or by hangar scan the list in order and
 * return the first match or null. Enumeration and the DockingSlots view both read the same list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using UnityEngine;
using Cyrotor.Unity.Gui;

public class VisibleDockingSlotRepository : GalaxyViewTechniqueAncillary, IVisibleDockingSlotRepositoryService
{
    private List<DockingSlotCursorTarget> dockingSlotCursorTargets = new List<DockingSlotCursorTarget>();

    /// <summary>
    /// Built once on first access; it wraps the list instead of copying it, so it shows later
    /// registrations and removals.
    /// </summary>
    private ReadOnlyCollection<DockingSlotCursorTarget> readOnlyDockingSlots;

    public event CollectionChangeEventHandler DockingSlotCollectionChanged;

    public ReadOnlyCollection<DockingSlotCursorTarget> DockingSlots
    {
        get { return readOnlyDockingSlots ?? (readOnlyDockingSlots = dockingSlotCursorTargets.AsReadOnly()); }
    }

    public override IEnumerator BindServices(Cyrotor.Unity.Framework.IServiceContainer serviceContainer)
    {
        // Base binding finishes before this repository is offered as a service, and unbinding
        // below removes the service before the base unbinds.
        yield return base.BindServices(serviceContainer);

        serviceContainer.AddService<IVisibleDockingSlotRepositoryService>(this);
    }

    public override void UnbindServices(Cyrotor.Unity.Framework.IServiceContainer serviceContainer)
    {
        serviceContainer.RemoveService<IVisibleDockingSlotRepositoryService>();

        base.UnbindServices(serviceContainer);
    }

    /// <summary>
    /// A null instance is ignored silently, while a duplicate is refused with a warning so each
    /// slot is listed and announced once.
    /// </summary>
    public void Register(DockingSlotCursorTarget instance)
    {
        if (instance == null)
        {
            return;
        }

        if (this.dockingSlotCursorTargets.Contains(instance))
        {
            Gui.LogWarning("Trying to register a DockingSlot which was already registered.");
            return;
        }

        this.dockingSlotCursorTargets.Add(instance);

        this.OnDockingSlotCollectionChanged(CollectionChangeAction.Add, instance);
    }

    /// <summary>
    /// Removing a slot that is not in the list only logs a warning and raises no event.
    /// </summary>
    public void Unregister(DockingSlotCursorTarget instance)
    {
        if (this.dockingSlotCursorTargets.Contains(instance) == false)
        {
            Gui.LogWarning("Trying to unregister a DockingSlot which wasn't registered.");
            return;
        }

        this.dockingSlotCursorTargets.Remove(instance);

        this.OnDockingSlotCollectionChanged(CollectionChangeAction.Remove, instance);
    }

    /// <summary>
    /// Returns the first registered slot holding a galaxy fleet whose Fleet equals the argument
    /// under ==, or null when no slot holds it.
    /// </summary>
    public DockingSlotCursorTarget GetDockingSlotWithFleet(Fleet fleet)
    {
        for (int i = 0; i < this.dockingSlotCursorTargets.Count; i++)
        {
            DockingSlotCursorTarget space = this.dockingSlotCursorTargets[i];

            for (int j = 0; j < space.GalaxyFleets.Count; j++)
            {
                if (space.GalaxyFleets[j].Fleet == fleet)
                {
                    return space;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Matches on the garrison's GUID rather than on the reference; slots with no galaxy hangar or
    /// no garrison are passed over.
    /// </summary>
    public DockingSlotCursorTarget GetDockingSlotWithHangar(Hangar hangar)
    {
        for (int i = 0; i < this.dockingSlotCursorTargets.Count; i++)
        {
            DockingSlotCursorTarget space = this.dockingSlotCursorTargets[i];
            if (space.GalaxyHangar != null && space.GalaxyHangar.Garrison != null && space.GalaxyHangar.Garrison.GUID == hangar.GUID)
            {
                return space;
            }
        }

        return null;
    }

    /// <summary>
    /// Only registered slots raise Refresh; unknown ones are ignored without a warning.
    /// </summary>
    public void NotifyPositionChanged(DockingSlotCursorTarget instance)
    {
        if (this.dockingSlotCursorTargets.Contains(instance))
        {
            this.OnDockingSlotCollectionChanged(CollectionChangeAction.Refresh, instance);
        }
    }

    #region IEnumerable<DockingSlotCursorTarget> Members

    IEnumerator<DockingSlotCursorTarget> IEnumerable<DockingSlotCursorTarget>.GetEnumerator()
    {
        return this.dockingSlotCursorTargets.GetEnumerator();
    }
    #endregion

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.dockingSlotCursorTargets.GetEnumerator();
    }

    #endregion

    /// <summary>
    /// Does nothing when no handler is subscribed; otherwise passes this repository as sender.
    /// </summary>
    private void OnDockingSlotCollectionChanged(CollectionChangeAction changeAction, object element)
    {
        if (this.DockingSlotCollectionChanged != null)
        {
            this.DockingSlotCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }
}
