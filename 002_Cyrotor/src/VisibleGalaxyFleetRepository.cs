/*
 * Tracks the galaxy fleets currently shown in the galaxy view and publishes itself as
 * IVisibleGalaxyFleetRepositoryService while bound. Binding waits for the galaxy entity factory,
 * binds the game entity repository and subscribes to its changes; Load then registers every active
 * factory object that carries a GalaxyFleet. Register, Unregister and NotifyPositionChanged raise
 * GalaxyFleetCollectionChanged with Add, Remove or Refresh, and a game entity removed from the
 * repository unregisters the galaxy fleet whose fleet has the same GUID. Unload empties the list,
 * and UnbindServices drops the subscription and the service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using UnityEngine;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;

public class VisibleGalaxyFleetRepository : GalaxyViewTechniqueAncillary, IVisibleGalaxyFleetRepositoryService
{
    private List<GalaxyFleet> galaxyFleets = new List<GalaxyFleet>();

    private ReadOnlyCollection<GalaxyFleet> readOnlyGalaxyFleets;

    private IGameEntityRepositoryService gameEntityRepositoryService;

    public event CollectionChangeEventHandler GalaxyFleetCollectionChanged;

    public ReadOnlyCollection<GalaxyFleet> GalaxyFleets
    {
        get { return readOnlyGalaxyFleets ?? (readOnlyGalaxyFleets = galaxyFleets.AsReadOnly()); }
    }

    public override IEnumerator BindServices(Cyrotor.Unity.Framework.IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);

        Gui.WaitForService<IGalaxyEntityFactoryService>();

        // The callback stores the service before the subscription below, which dereferences it.
        yield return base.BindService<IGameEntityRepositoryService>(delegate(IGameEntityRepositoryService s)
        {
            this.gameEntityRepositoryService = s;
        });

        this.gameEntityRepositoryService.GameEntityRepositoryChange += new EventHandler<GameEntityRepositoryChangeEventArgs>(this.IGameEntityRepositoryService_GameEntityRepositoryChange);

        serviceContainer.AddService<IVisibleGalaxyFleetRepositoryService>(this);
    }

    public override IEnumerator Load()
    {
        yield return base.Load();

        IGalaxyEntityFactoryService galaxyEntityFactoryService = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityFactoryService>();
        Gui.AssertNotNull(galaxyEntityFactoryService);

        foreach (GameObject gameObject in galaxyEntityFactoryService.Enumerate())
        {
            GalaxyFleet galaxyFleet = gameObject.GetComponent<GalaxyFleet>();
            // Inactive game objects are skipped, so only fleets active at load time are registered
            // here.
            if (galaxyFleet != null && gameObject.activeSelf)
            {
                this.Register(galaxyFleet);
            }
        }
    }

    public override void Unload()
    {
        // Clearing raises no Remove events, so subscribers are not told about fleets dropped on
        // unload.
        this.galaxyFleets.Clear();

        base.Unload();
    }

    public override void UnbindServices(Cyrotor.Unity.Framework.IServiceContainer serviceContainer)
    {
        serviceContainer.RemoveService<IVisibleGalaxyFleetRepositoryService>();

        if (this.gameEntityRepositoryService != null)
        {
            // A new delegate for the same instance and method compares equal to the one added
            // during binding, so this removes that subscription.
            this.gameEntityRepositoryService.GameEntityRepositoryChange -= new EventHandler<GameEntityRepositoryChangeEventArgs>(this.IGameEntityRepositoryService_GameEntityRepositoryChange);
            this.gameEntityRepositoryService = null;
        }

        base.UnbindServices(serviceContainer);
    }

    public void Register(GalaxyFleet instance)
    {
        if (instance == null)
        {
            return;
        }

        // Fleets without an empire are not tracked; instance.Fleet is read here, so it must be
        // set.
        if (instance.Fleet.Empire == null)
        {
            return;
        }

        // A duplicate is refused with a warning so each fleet is listed and announced once.
        if (this.galaxyFleets.Contains(instance))
        {
            Gui.LogWarning("Trying to register a GalaxyFleet which was already registered.");
            return;
        }

        this.galaxyFleets.Add(instance);

        this.OnGalaxyFleetCollectionChanged(CollectionChangeAction.Add, instance);
    }

    public void Unregister(GalaxyFleet instance)
    {
        if (this.galaxyFleets.Contains(instance) == false)
        {
            // Unregistering an unknown fleet is silent under the god cursor, and warns only when
            // the current view is a galaxy view whose technique has finished loading; in every
            // case nothing is removed and no event is raised.
            if (Gui.GetCursor() is GodGalaxyCursor)
            {
                return;
            }

            IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
            GalaxyView view = viewService.CurrentView as GalaxyView;
            if (view != null && view.CurrentGalaxyViewTechnique.HasBeenLoaded == true)
            {
                Gui.LogWarning("Trying to unregister a GalaxyFleet which wasn't registered.");
            }
            return;
        }

        this.galaxyFleets.Remove(instance);

        this.OnGalaxyFleetCollectionChanged(CollectionChangeAction.Remove, instance);
    }

    /// <summary>
    /// Refresh is raised whether or not the fleet is registered, unlike the docking slot
    /// repository.
    /// </summary>
    public void NotifyPositionChanged(GalaxyFleet instance)
    {
        this.OnGalaxyFleetCollectionChanged(CollectionChangeAction.Refresh, instance);
    }

    #region IEnumerable<GalaxyFleet> Members

    IEnumerator<GalaxyFleet> IEnumerable<GalaxyFleet>.GetEnumerator()
    {
        return this.galaxyFleets.GetEnumerator();
    }
    #endregion

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.galaxyFleets.GetEnumerator();
    }

    #endregion

    private void OnGalaxyFleetCollectionChanged(CollectionChangeAction changeAction, object element)
    {
        if (this.GalaxyFleetCollectionChanged != null)
        {
            this.GalaxyFleetCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }

    private void IGameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
    {
        // Only removals matter here; other repository changes leave the list alone.
        if (e.Action == GameEntityRepositoryChangeAction.Remove)
        {
            GalaxyFleet galaxyFleet = null;
            // The scan runs from the end and stops at the first fleet whose GUID matches, so only
            // that one entry is unregistered.
            for (int i = this.galaxyFleets.Count - 1; i >= 0; i--)
            {
                if (this.galaxyFleets[i].Fleet.GUID == e.GameEntityGuid)
                {
                    galaxyFleet = this.galaxyFleets[i];
                    break;
                }
            }

            if (galaxyFleet != null)
            {
                this.Unregister(galaxyFleet);
            }
        }
    }
}
