/*
 * Base cursor target for a garrison entity, which also acts as a container holding at most that
 * one garrison. Awake takes the garrison from the entity and raises
 * GalaxyGarrisonsCollectionChanged with Add. Release raises Remove before clearing it, so
 * listeners see the same element in both events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using UnityEngine;


public class GalaxyGarrisonCursorTarget : GalaxyEntityCursorTarget<GalaxyGarrison>, IGalaxyGarrisonContainer, IEmpireProvider
{
    // Events
    public event CollectionChangeEventHandler GalaxyGarrisonsCollectionChanged;
    
    // Properties
    public virtual IGalaxyGarrisonContainer LinkedContainer
    {
        // Null here; subclasses override it to expose a related container.
        get
        {
            return null;
        }
    }
    
    public Empire Empire
    {
        get
        {
            if (this.GalaxyGarrison != null && this.GalaxyGarrison.Garrison != null)
            {
                return this.GalaxyGarrison.Garrison.Empire;
            }
            return null;
        }
    }
    
    /// <summary>
    /// Yields one element, or none before Awake or after Release.
    /// </summary>
    public IEnumerable<GalaxyGarrison> GalaxyGarrisons
    {
        get
        {
            if (this.GalaxyGarrison != null)
            {
                yield return this.GalaxyGarrison;
            }
            yield break;
        }
    }
    
    public GalaxyGarrison GalaxyGarrison
    {
        get;
        private set;
    }
    
    // Methods
    public override int CompareTo(object other)
    {
        GalaxyGarrisonCursorTarget galaxyGarrisonCursorTarget = other as GalaxyGarrisonCursorTarget;
        if (galaxyGarrisonCursorTarget == null)
        {
            return -1;
        }
        if (galaxyGarrisonCursorTarget.Empire != null && this.Empire != null && galaxyGarrisonCursorTarget.Empire != this.Empire)
        {
            return -this.Empire.CompareTo(galaxyGarrisonCursorTarget.Empire);
        }
        return 0;
    }
    
    public override void Release()
    {
        this.OnGalaxyGarrisonsCollectionChanged(CollectionChangeAction.Remove, this.GalaxyGarrison);
        this.GalaxyGarrison = null;
        base.Release();
    }
    
    protected override void Awake()
    {
        base.Awake();
        this.GalaxyGarrison = base.Entity;
        this.OnGalaxyGarrisonsCollectionChanged(CollectionChangeAction.Add, this.GalaxyGarrison);
    }
    
    /// <summary>
    /// Raises the event only if there are subscribers.
    /// </summary>
    private void OnGalaxyGarrisonsCollectionChanged(CollectionChangeAction changeAction, object element)
    {
        if (this.GalaxyGarrisonsCollectionChanged != null)
        {
            this.GalaxyGarrisonsCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }
}
