/*
 * Keeps the GUI's list of currently selected garrisons and publishes itself as the
 * selected-garrisons service while bound. Register and Unregister add or remove one garrison, warn
 * on duplicates or unknown entries, and raise GarrisonCollectionChanged after each real change.
 * When a fleet is added, a tutorial event listing the selected fleets is sent before the change
 * event. Unload empties the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Event;
using UnityEngine;

/// <summary>
/// This class holds a list of Garrisons.
/// </summary>
public class GuiSelectedGarrisonsRepository : GalaxyViewTechniqueAncillary, IGuiSelectedGarrisonsRepositoryService
{
    /// <summary>
    /// Collection of objects being part of the repository.
    /// </summary>
    private List<Garrison> garrisons = new List<Garrison>();

    /// <summary>
    /// Created on the first read of Garrisons; it wraps the live list, so later registrations show
    /// through the same instance.
    /// </summary>
    private ReadOnlyCollection<Garrison> readOnlyGarrisons;

    #region public events

    /// <summary>
    /// This is invoked when the repository content changes.
    /// </summary>
    public event CollectionChangeEventHandler GarrisonCollectionChanged;

    #endregion

    public ReadOnlyCollection<Garrison> Garrisons
    {
        get
        {
            return readOnlyGarrisons ?? (readOnlyGarrisons = this.garrisons.AsReadOnly());
        }
    }

    #region public methods

    /// <summary>
    /// Binds the base services, then registers this repository to the service container.
    /// </summary>
    /// <param name="serviceContainer"></param>
    public override System.Collections.IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        // Load all inner services
        yield return base.BindServices(serviceContainer);

        serviceContainer.AddService<IGuiSelectedGarrisonsRepositoryService>(this);
    }

    /// <summary>
    /// Clears all the Garrisons.
    /// </summary>
    public override void Unload()
    {
        // Clearing here raises no GarrisonCollectionChanged, so subscribers are not told the
        // selection emptied.
        this.garrisons.Clear();
        base.Unload();
    }

    /// <summary>
    /// Removes this repository from the service container.
    /// </summary>
    /// <param name="serviceContainer"></param>
    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        // Removal happens before the base unbinding, the reverse of the order used in
        // BindServices.
        serviceContainer.RemoveService<IGuiSelectedGarrisonsRepositoryService>();
        base.UnbindServices(serviceContainer);
    }

    #endregion

    #region IRepositoryService<Garrison> Members

    public void Register(Garrison instance)
    {
        // Null garrisons and garrisons without an empire are dropped silently, with no warning.
        if (instance == null || instance.Empire == null)
        {
            return;
        }

        if (this.garrisons.Contains(instance))
        {
            Gui.LogWarning("Trying to register a Garrison which was already registered.");
            return;
        }

        this.garrisons.Add(instance);

        // The event carries all selected fleets, not only the new one: with fleets A and B
        // selected, registering fleet C sends A, B and C in selection order, leaving out non-fleet
        // garrisons.
        if (instance is Fleet)
        {
            IEventService eventService = Services.GetService<IEventService>();
            if (eventService != null)
            {
                List<Fleet> fleets = new List<Fleet>();
                for (int i = 0; i < garrisons.Count; i++)
                {
                    Fleet fleet = garrisons[i] as Fleet;
                    if (fleet != null)
                    {
                        fleets.Add(fleet);
                    }
                }

                eventService.Notify(new EventTutorial_FleetsSelected(instance.Empire, fleets.ToArray()));
            }
        }

        // Raised even when no event service was found, so listeners still see the addition.
        this.OnGarrisonCollectionChanged(CollectionChangeAction.Add, instance);
    }

    public void Unregister(Garrison instance)
    {
        // Register never stores null, so passing null here always takes this warning path.
        if (!this.garrisons.Contains(instance))
        {
            Gui.LogWarning("Trying to unregister a Garrison which wasn't registered.");
            return;
        }

        this.garrisons.Remove(instance);
        this.OnGarrisonCollectionChanged(CollectionChangeAction.Remove, instance);
    }

    #endregion

    #region IEnumerable Members

    #region Explicit implementation

    IEnumerator<Garrison> IEnumerable<Garrison>.GetEnumerator()
    {
        return this.garrisons.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return this.garrisons.GetEnumerator();
    }
    #endregion

    #endregion
        

    #region events handling

    private void OnGarrisonCollectionChanged(CollectionChangeAction changeAction, object element)
    {
        if (this.GarrisonCollectionChanged != null)
        {
            this.GarrisonCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }

    #endregion
}
