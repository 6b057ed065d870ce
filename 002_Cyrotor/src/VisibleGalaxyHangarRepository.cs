/*
 * Tracks the galaxy hangars currently shown in the galaxy view and publishes itself as
 * IVisibleGalaxyHangarRepositoryService while bound. Binding waits for the galaxy entity factory,
 * binds the game entity repository and subscribes to its changes; Load then registers every active
 * factory object that carries a GalaxyHangar. Register, Unregister and NotifyPositionChanged raise
 * GalaxyHangarCollectionChanged with Add, Remove or Refresh, and a game entity removed from the
 * repository unregisters the galaxy hangar whose hangar has the same GUID. Unload empties the
 * list, and UnbindServices drops the subscription and the service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using UnityEngine;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;

public class VisibleGalaxyHangarRepository : GalaxyViewTechniqueAncillary, IVisibleGalaxyHangarRepositoryService
{
    private List<GalaxyHangar> galaxyHangars = new List<GalaxyHangar>();

    /// <summary>
    /// Created on first access; it wraps the list rather than copying it, so it follows later
    /// changes.
    /// </summary>
    private ReadOnlyCollection<GalaxyHangar> readOnlyGalaxyHangars;

    private IGameEntityRepositoryService gameEntityRepositoryService;

    public event CollectionChangeEventHandler GalaxyHangarCollectionChanged;

    public ReadOnlyCollection<GalaxyHangar> GalaxyHangars
    {
        get { return readOnlyGalaxyHangars ?? (readOnlyGalaxyHangars = galaxyHangars.AsReadOnly()); }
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

        serviceContainer.AddService<IVisibleGalaxyHangarRepositoryService>(this);
    }

    public override IEnumerator Load()
    {
        yield return base.Load();

        IGalaxyEntityFactoryService galaxyEntityFactoryService = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityFactoryService>();
        Gui.AssertNotNull(galaxyEntityFactoryService);

        foreach (GameObject gameObject in galaxyEntityFactoryService.Enumerate())
        {
            GalaxyHangar galaxyHangar = gameObject.GetComponent<GalaxyHangar>();
            // Inactive game objects are skipped, so only hangars active at load time are
            // registered here.
            if (galaxyHangar != null && gameObject.activeSelf)
            {
                this.Register(galaxyHangar);
            }
        }
    }

    public override void Unload()
    {
        // Clearing raises no Remove events, so subscribers are not told about hangars dropped on
        // unload.
        this.galaxyHangars.Clear();

        base.Unload();
    }

    public override void UnbindServices(Cyrotor.Unity.Framework.IServiceContainer serviceContainer)
    {
        serviceContainer.RemoveService<IVisibleGalaxyHangarRepositoryService>();

        if (this.gameEntityRepositoryService != null)
        {
            // A new delegate for the same instance and method compares equal to the one added
            // during binding, so this removes that subscription.
            this.gameEntityRepositoryService.GameEntityRepositoryChange -= new EventHandler<GameEntityRepositoryChangeEventArgs>(this.IGameEntityRepositoryService_GameEntityRepositoryChange);
            this.gameEntityRepositoryService = null;
        }

        base.UnbindServices(serviceContainer);
    }

    public void Register(GalaxyHangar instance)
    {
        if (instance == null)
        {
            return;
        }

        // Hangars without an empire are not tracked; instance.Hangar is read here, so it must be
        // set.
        if (instance.Hangar.Empire == null)
        {
            return;
        }

        // A duplicate is refused with a warning so each hangar is listed and announced once.
        if (this.galaxyHangars.Contains(instance))
        {
            Gui.LogWarning("Trying to register a GalaxyHangar which was already registered.");
            return;
        }

        this.galaxyHangars.Add(instance);

        this.OnGalaxyHangarCollectionChanged(CollectionChangeAction.Add, instance);
    }

    public void Unregister(GalaxyHangar instance)
    {
        if (this.galaxyHangars.Contains(instance) == false)
        {
            // An unknown hangar is ignored silently under the god cursor; otherwise a plain log
            // message, not a warning, is written only when a loaded galaxy view is current, and no
            // event is raised either way.
            if (Gui.GetCursor() is GodGalaxyCursor)
            {
                return;
            }


            IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
            GalaxyView view = viewService.CurrentView as GalaxyView;
            if (view != null && view.CurrentGalaxyViewTechnique.HasBeenLoaded == true)
            {
                Gui.Log("Trying to unregister a GalaxyHangar which wasn't registered.");
            }
            return;
        }

        this.galaxyHangars.Remove(instance);

        this.OnGalaxyHangarCollectionChanged(CollectionChangeAction.Remove, instance);
    }

    /// <summary>
    /// Refresh is raised whether or not the hangar is registered.
    /// </summary>
    public void NotifyPositionChanged(GalaxyHangar instance)
    {
        this.OnGalaxyHangarCollectionChanged(CollectionChangeAction.Refresh, instance);
    }

    #region IEnumerable<GalaxyHangar> Members

    IEnumerator<GalaxyHangar> IEnumerable<GalaxyHangar>.GetEnumerator()
    {
        return this.galaxyHangars.GetEnumerator();
    }
    #endregion

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.galaxyHangars.GetEnumerator();
    }

    #endregion

    private void OnGalaxyHangarCollectionChanged(CollectionChangeAction changeAction, object element)
    {
        if (this.GalaxyHangarCollectionChanged != null)
        {
            this.GalaxyHangarCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }

    private void IGameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
    {
        // Only removals matter here; other repository changes leave the list alone.
        if (e.Action == GameEntityRepositoryChangeAction.Remove)
        {
            GalaxyHangar galaxyHangar = null;
            // The scan runs from the end and stops at the first hangar whose GUID matches, so only
            // that one entry is unregistered.
            for (int i = this.galaxyHangars.Count - 1; i >= 0; i--)
            {
                if (this.galaxyHangars[i].Hangar.GUID == e.GameEntityGuid)
                {
                    galaxyHangar = this.galaxyHangars[i];
                    break;
                }
            }

            if (galaxyHangar != null)
            {
                this.Unregister(galaxyHangar);
            }
        }
    }
}
