/*
 * Keeps a colonized star system's fast-forwarded improvement in step with the first item of its
 * construction queue while the bubble sits on that system's node, and clears that improvement when
 * the bubble ends. When the bubble is created, it syncs every colonized system at the node and
 * sets to zero the assignment cooldown of heroes on those systems and on docked fleets. Load
 * subscribes to each system's Refreshed event, the repository collection handler keeps those
 * subscriptions current as systems arrive or leave, and Release removes them. The refresh handler
 * then re-syncs the improvement whenever a system refreshes.
 */
using System;
using System.ComponentModel;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class FastForwardTimeBubble : TimeBubble
{
    public FastForwardTimeBubble(GameEntityGUID guid, FastForwardTimeBubbleDefinition definition, Empire empire, GameNode node) : base(guid, definition, empire, node)
    {
    }

    public FastForwardTimeBubble()
    {
    }

    /// <summary>
    /// The base call applies the definition's descriptors to the node's targets before the
    /// improvements are synced here.
    /// </summary>
    public override void OnBubbleCreated()
    {
        base.OnBubbleCreated();
        var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        foreach (ColonizedStarSystem fastForwardedImprovement in colonizedStarSystemRepositoryService.GetValues(NodePosition))
        {
            UpdateFastForwardedImprovement(fastForwardedImprovement);
            if (fastForwardedImprovement.AssignedHero != null)
            {
                fastForwardedImprovement.AssignedHero.SetAssignmentCooldown(0f);
            }
        }

        for (int i = 0; i < GameNode.DockedEntities.Count; i++)
        {
            Fleet fleet = GameNode.DockedEntities[i];
            if (fleet.AssignedHero != null)
            {
                fleet.AssignedHero.SetAssignmentCooldown(0f);
            }
        }
    }

    /// <summary>
    /// Passing false means each system's current fast-forwarded improvement is destroyed and none
    /// is created, because the early return in UpdateFastForwardedImprovement needs allowCreation
    /// to be true.
    /// </summary>
    public override void OnBubbleDestroyed()
    {
        base.OnBubbleDestroyed();
        var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        using (var starSystemEnumerator = colonizedStarSystemRepositoryService.GetValues(NodePosition).GetEnumerator())
        {
            while (starSystemEnumerator.MoveNext())
            {
                ColonizedStarSystem colonizedStarSystem = starSystemEnumerator.Current;
                UpdateFastForwardedImprovement(colonizedStarSystem, false);
            }
        }
    }

    /// <summary>
    /// Base Load must run first, since it sets Empire and GameNode, which the subscriptions and
    /// later syncs depend on.
    /// </summary>
    public override void Load(Empire empire)
    {
        base.Load(empire);
        var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        using (var starSystemEnumerator = colonizedStarSystemRepositoryService.GetValues(NodePosition).GetEnumerator())
        {
            while (starSystemEnumerator.MoveNext())
            {
                ColonizedStarSystem colonizedStarSystem = starSystemEnumerator.Current;
                BindSystem(colonizedStarSystem, CollectionChangeAction.Add);
            }
        }
    }

    /// <summary>
    /// NodePosition survives base.Release, so the systems can still be found and unsubscribed after
    /// the base has cleared GameNode and Empire.
    /// </summary>
    public override void Release()
    {
        base.Release();
        var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        using (var starSystemEnumerator = colonizedStarSystemRepositoryService.GetValues(NodePosition).GetEnumerator())
        {
            while (starSystemEnumerator.MoveNext())
            {
                ColonizedStarSystem colonizedStarSystem = starSystemEnumerator.Current;
                BindSystem(colonizedStarSystem, CollectionChangeAction.Remove);
            }
        }
    }

    /// <summary>
    /// The base handler skips destroyed systems, but this one does not, so a destroyed system that
    /// is removed still gets unsubscribed.
    /// </summary>
    protected override void ColonizedStarSystemRepositoryService_OnColonizedStarSystemCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        base.ColonizedStarSystemRepositoryService_OnColonizedStarSystemCollectionChanged(sender, e);
        var colonizedStarSystem = e.Element as ColonizedStarSystem;
        if (colonizedStarSystem.NodePosition != NodePosition)
        {
            return;
        }
        BindSystem(colonizedStarSystem, e.Action);
    }

    /// <summary>
    /// Any action other than Add, including Refresh, is treated as an unsubscribe.
    /// </summary>
    private void BindSystem(ColonizedStarSystem colonizedStarSystem, CollectionChangeAction action)
    {
        if (action == CollectionChangeAction.Add)
        {
            colonizedStarSystem.Refreshed += ColonizedStarSystem_Refreshed;
            return;
        }
        colonizedStarSystem.Refreshed -= ColonizedStarSystem_Refreshed;
    }

    /// <summary>
    /// Compares the queue's first construction with the existing improvement and rebuilds only when
    /// they differ or creation is disallowed; the empire is refreshed whenever an existing
    /// improvement is destroyed or a new one is created.
    /// </summary>
    private void UpdateFastForwardedImprovement(ColonizedStarSystem colonizedStarSystem, bool allowCreation = true)
    {
        if (colonizedStarSystem.Destroyed)
        {
            return;
        }
        var departmentOfIndustry = colonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
        Game.AssertNotNull(departmentOfIndustry);
        var constructionQueue = departmentOfIndustry.GetConstructionQueue(colonizedStarSystem.GUID);
        if (constructionQueue == null)
        {
            return;
        }
        var construction = constructionQueue.Peek();
        if (construction != null && allowCreation)
        {
            // A first item whose prerequisites now fail is treated like an empty queue, so the
            // current improvement is destroyed and none is created.
            allowCreation &= Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(construction.ConstructionContext.SimulationObject, construction.ConstructibleElement, ConstructionFlags.Prerequisite);
        }
        // Nothing changes when the first construction's first additional GUID already matches the
        // current improvement.
        if (allowCreation && construction != null && construction.AdditionalGUIDs.Length >= 1 && construction.AdditionalGUIDs[0] == colonizedStarSystem.FastForwardedImprovementGUID)
        {
            return;
        }
        if (colonizedStarSystem.FastForwardedImprovementGUID.IsValid)
        {
            colonizedStarSystem.DestroyFastForwardedImprovement();
        }
        // With an empty queue or allowCreation false, the method only removes the old improvement.
        if (construction != null && allowCreation && construction.AdditionalGUIDs.Length > 0)
        {
            colonizedStarSystem.CreateFastForwardedImprovement(construction);
        }
        colonizedStarSystem.Empire.Refresh(false);
    }

    /// <summary>
    /// Guarded by alreadyRefreshing, because the empire refresh inside
    /// UpdateFastForwardedImprovement can raise Refreshed again while the first call is still
    /// running.
    /// </summary>
    private void ColonizedStarSystem_Refreshed(object sender)
    {
        if (alreadyRefreshing)
        {
            return;
        }
        var colonizedStarSystem = sender as ColonizedStarSystem;
        Game.AssertNotNull(colonizedStarSystem);
        alreadyRefreshing = true;
        UpdateFastForwardedImprovement(colonizedStarSystem);
        alreadyRefreshing = false;
    }

    /// <summary>
    /// One flag for the whole bubble, so it blocks re-entry from every system at the node, not just
    /// the one that started the refresh.
    /// </summary>
    private bool alreadyRefreshing;
}
