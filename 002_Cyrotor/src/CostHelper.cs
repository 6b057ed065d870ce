/*
 * Accumulates costs into one list. AddCosts feeds each array element to AddCost. AddCost either
 * folds the cost into an existing compatible entry or appends a clone, so the caller's own cost
 * objects are never placed in finalCosts.
 */
using Cyrotor;
using System;
using System.Collections.Generic;

public static class CostHelper
{
    public static void AddCosts(ICost[] costs, ref List<ICost> finalCosts)
    {
        if (costs == null)
        {
            // A null array throws, while an empty array returns with finalCosts unchanged.
            throw new NullReferenceException("costs");
        }
        if (costs.Length == 0)
        {
            return;
        }
        for (int i = 0; i < costs.Length; i++)
        {
            CostHelper.AddCost(costs[i], ref finalCosts);
        }
    }

    public static void AddCost(ICost cost, ref List<ICost> finalCosts)
    {
        if (cost == null)
        {
            throw new NullReferenceException("cost");
        }

        // Custom costs are always appended as their own clone and are never merged with anything.
        if(cost is CustomConstructionCost)
        {
            finalCosts.Add(cost.Clone());
            return;
        }

        // Entries count as compatible only when runtime type, resource name, Instant and
        // InstantOnCompletion all match.
        ICost matchingCost = finalCosts.Find((ICost match) => match.GetType() == cost.GetType() && match.ResourceName == cost.ResourceName && match.Instant == cost.Instant && match.InstantOnCompletion == cost.InstantOnCompletion);
        if (matchingCost == null)
        {
            finalCosts.Add(cost.Clone());
            return;
        }
        ConstructionCost constructionCost = cost as ConstructionCost;
        if (constructionCost != null)
        {
            ConstructionCost matchingConstructionCost = matchingCost as ConstructionCost;
            Game.AssertNotNull(matchingConstructionCost);
            // Merging mutates the entry already in finalCosts: a ConstructionCost of 10 followed
            // by a matching one of 5 leaves a single entry of 15.
            matchingConstructionCost.Value += constructionCost.Value;
            return;
        }
        // Matched costs of other types are not summed; the clone is appended as a separate entry.
        Game.LogWarning("Unknown cost! Will be merged.", new object[0]);
        finalCosts.Add(cost.Clone());
    }
}
