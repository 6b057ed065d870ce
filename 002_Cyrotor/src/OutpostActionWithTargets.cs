/*
 * Extends an outpost action to the other outposts at this system's node position. RefreshTargets
 * picks targets from the repository, either every other outpost there or the single one with the
 * best growth score. It diffs them against the current Targets, applies the definition's target
 * descriptors to each newly added target and strips them from dropped ones. Self descriptors go on
 * this system either once for the whole action or once per target. Targets are recomputed on Load,
 * on any repository collection change and on any target's state change, and ClientFinalize
 * detaches and removes everything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class OutpostActionWithTargets : OutpostAction
{
    public OutpostActionWithTargetsDefinition OutpostActionWithTargetsDefinition
    {
        get
        {
            return this.Definition as OutpostActionWithTargetsDefinition;
        }
    }

    /// <summary>
    /// Null until RefreshTargets first runs; that call starts from an empty array, so every outpost
    /// found then counts as a new target.
    /// </summary>
    public ColonizedStarSystem[] Targets { get; private set; }

    public OutpostActionWithTargets(ulong entityActionID, OutpostActionWithTargetsDefinition definition, ColonizedStarSystem initiator, EntityActionContext context)
        : base(entityActionID, definition, initiator, context)
    {
    }

    protected OutpostActionWithTargets()
        : base()
    {
    }

    public override bool Load()
    {
        if (!base.Load())
        {
            return false;
        }
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        colonizedStarSystemRepositoryService.OnColonizedStarSystemCollectionChanged += this.ColonizedStarSystemRepositoryService_OnColonizedStarSystemCollectionChanged;
        // Targets are computed before the per-action self descriptors are added, so in
        // once-per-target mode the self descriptors come from RefreshTargets instead.
        this.RefreshTargets();
        // In once-for-the-action mode, one set of self descriptors is added here no matter how
        // many targets exist, and ClientFinalize removes that set.
        if (this.OutpostActionWithTargetsDefinition.SelfDescriptors != null && !this.OutpostActionWithTargetsDefinition.ApplySelfDescriptorsOncePerTarget)
        {
            for (int i = 0; i < this.OutpostActionWithTargetsDefinition.SelfDescriptors.Length; i++)
            {
                this.ColonizedStarSystem.AddDescriptor(this.OutpostActionWithTargetsDefinition.SelfDescriptors[i], false);
            }
        }
        return true;
    }

    protected override void ClientFinalize()
    {
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        // Detached before clearing, so a later collection change no longer calls RefreshTargets.
        colonizedStarSystemRepositoryService.OnColonizedStarSystemCollectionChanged -= this.ColonizedStarSystemRepositoryService_OnColonizedStarSystemCollectionChanged;
        this.ClearTargets();
        if (this.OutpostActionWithTargetsDefinition.SelfDescriptors != null && !this.OutpostActionWithTargetsDefinition.ApplySelfDescriptorsOncePerTarget)
        {
            for (int i = 0; i < this.OutpostActionWithTargetsDefinition.SelfDescriptors.Length; i++)
            {
                this.ColonizedStarSystem.RemoveDescriptor(this.OutpostActionWithTargetsDefinition.SelfDescriptors[i]);
            }
        }
        base.ClientFinalize();
    }

    private void ClearTargets()
    {
        if (this.Targets != null)
        {
            for (int i = 0; i < this.Targets.Length; i++)
            {
                ColonizedStarSystem colonizedStarSystem = this.Targets[i];
                colonizedStarSystem.OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
                for (int j = 0; j < this.OutpostActionWithTargetsDefinition.TargetDescriptors.Length; j++)
                {
                    colonizedStarSystem.RemoveDescriptor(this.OutpostActionWithTargetsDefinition.TargetDescriptors[j]);
                }
                colonizedStarSystem.Refresh(false);
                // One set of self descriptors is removed per target, matching the one set
                // RefreshTargets added per target.
                if (this.OutpostActionWithTargetsDefinition.SelfDescriptors != null && this.OutpostActionWithTargetsDefinition.ApplySelfDescriptorsOncePerTarget)
                {
                    for (int k = 0; k < this.OutpostActionWithTargetsDefinition.SelfDescriptors.Length; k++)
                    {
                        this.ColonizedStarSystem.RemoveDescriptor(this.OutpostActionWithTargetsDefinition.SelfDescriptors[k]);
                    }
                }
            }
            // This system is refreshed once, after all targets are processed.
            this.ColonizedStarSystem.Refresh(false);
        }
    }

    private void RefreshTargets()
    {
        if (this.Targets == null)
        {
            this.Targets = new ColonizedStarSystem[0];
        }
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        List<ColonizedStarSystem> outposts = new List<ColonizedStarSystem>();
        // Candidates are the repository's systems at this node position, minus this system and any
        // system not in the Outpost state.
        foreach (ColonizedStarSystem value in colonizedStarSystemRepositoryService.GetValues(this.ColonizedStarSystem.NodePosition)) 
        {
            if (value == this.ColonizedStarSystem || value.State != StarSystemState.Outpost)
            {
                continue;
            }
            outposts.Add(value);
        }
        // Stays null only if the switch throws; every handled case assigns an array.
        ColonizedStarSystem[] newTargets = null;
        switch (this.OutpostActionWithTargetsDefinition.Target)
        {
        case OutpostActionWithTargetsDefinition.TargetType.AllOutposts:
            newTargets = outposts.ToArray();
            break;
        case OutpostActionWithTargetsDefinition.TargetType.MostAdvancedOutpost:
            {
                // Starting at -1 means a candidate wins only with a score above -1: net growth 0
                // scores 0 and can win, while net growth -2 scores -2 and never does.
                float bestScore = -1f;
                ColonizedStarSystem colonizedStarSystem = null;
                for (int i = 0; i < outposts.Count; i++)
                {
                    ColonizedStarSystem candidate = outposts[i];
                    float minGrowth = 0f;
                    float maxGrowth = 0f;
                    float score = 0f;
                    candidate.GetGrowthLimits(out minGrowth, out maxGrowth);
                    float netSystemGrowth = candidate.NetSystemGrowth;
                    float systemGrowthStock = candidate.SystemGrowthStock;
                    if (netSystemGrowth <= 0f)
                    {
                        score = netSystemGrowth;
                    }
                    else
                    {
                        float growthToLimit = maxGrowth - systemGrowthStock;
                        // With positive growth, the score is the remaining room divided by net
                        // growth. Example: limit 100, stock 40 and net growth 20 give 3; a stock
                        // above the limit gives a negative score.
                        score = growthToLimit / netSystemGrowth;
                    }
                    // The strict comparison keeps the earliest candidate on ties; the highest
                    // score wins.
                    if (bestScore < score)
                    {
                        bestScore = score;
                        colonizedStarSystem = candidate;
                    }
                }
                // The best outpost becomes the target. A different old target is dropped and
                // the new one is taken in the same refresh.
                if (colonizedStarSystem != null)
                {
                    newTargets = new ColonizedStarSystem[]
					{
						colonizedStarSystem
					};
                }
                else
                {
                    newTargets = new ColonizedStarSystem[0];
                }
                break;
            }
        default:
            throw new NotImplementedException();
        }
        // Old targets are processed first, so dropped ones lose their descriptors before new ones
        // receive theirs.
        for (int j = 0; j < this.Targets.Length; j++)
        {
            ColonizedStarSystem oldTarget = this.Targets[j];
            // Kept old targets are skipped entirely. Destroyed old targets are not unsubscribed and
            // keep their target descriptors.
            if (!oldTarget.Destroyed)
            {
                // Membership is tested with ==, comparing each old target against the new array.
                if (Array.Exists<ColonizedStarSystem>(newTargets, delegate (ColonizedStarSystem target)
                {
                    return target == oldTarget;
                }))
                {
                    continue;
                }
                oldTarget.OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
                for (int k = 0; k < this.OutpostActionWithTargetsDefinition.TargetDescriptors.Length; k++)
                {
                    oldTarget.RemoveDescriptor(this.OutpostActionWithTargetsDefinition.TargetDescriptors[k]);
                }
                oldTarget.Refresh(false);
            }
            // In once-per-target mode, one set of self descriptors is removed per dropped or
            // destroyed target, unless this system is destroyed.
            if (this.OutpostActionWithTargetsDefinition.SelfDescriptors != null && this.OutpostActionWithTargetsDefinition.ApplySelfDescriptorsOncePerTarget && !this.ColonizedStarSystem.Destroyed)
            {
                for (int l = 0; l < this.OutpostActionWithTargetsDefinition.SelfDescriptors.Length; l++)
                {
                    this.ColonizedStarSystem.RemoveDescriptor(this.OutpostActionWithTargetsDefinition.SelfDescriptors[l]);
                }
            }
        }
        for (int m = 0; m < newTargets.Length; m++)
        {
            ColonizedStarSystem newTarget = newTargets[m];
            // A destroyed new target gets nothing, but it still ends up in Targets because
            // newTargets is stored as is.
            if (newTarget.Destroyed)
            {
                continue;
            }
            // A target that is already present still carries its descriptors and subscription, so
            // it is skipped rather than given them twice.
            if (Array.Exists<ColonizedStarSystem>(this.Targets, delegate (ColonizedStarSystem target)
            {
                return target == newTarget;
            }))
            {
                continue;
            }
            newTarget.OnStarSystemStateChanged += this.ColonizedStarSystem_OnStarSystemStateChanged;
            for (int n = 0; n < this.OutpostActionWithTargetsDefinition.TargetDescriptors.Length; n++)
            {
                newTarget.AddDescriptor(this.OutpostActionWithTargetsDefinition.TargetDescriptors[n], false);
            }
            newTarget.Refresh(false);
            // Once-per-target mode adds one set of self descriptors per newly added target, so
            // with two new targets each self descriptor is added twice.
            if (this.OutpostActionWithTargetsDefinition.SelfDescriptors != null && this.OutpostActionWithTargetsDefinition.ApplySelfDescriptorsOncePerTarget && !this.ColonizedStarSystem.Destroyed)
            {
                for (int selfDescriptorIndex = 0; selfDescriptorIndex < this.OutpostActionWithTargetsDefinition.SelfDescriptors.Length; selfDescriptorIndex++)
                {
                    this.ColonizedStarSystem.AddDescriptor(this.OutpostActionWithTargetsDefinition.SelfDescriptors[selfDescriptorIndex], false);
                }
            }
        }
        // Targets is replaced only after both loops, because the second loop checks the old array
        // to tell new targets from kept ones.
        this.ColonizedStarSystem.Refresh(false);
        this.Targets = newTargets;
    }

    private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        // Any state change of a target recomputes the whole target set; for example, a target that
        // leaves the Outpost state stops being a candidate and is dropped.
        this.RefreshTargets();
    }

    private void ColonizedStarSystemRepositoryService_OnColonizedStarSystemCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        // Any change to the repository's collection recomputes the targets, which picks up new
        // outposts at this node.
        this.RefreshTargets();
    }
}
