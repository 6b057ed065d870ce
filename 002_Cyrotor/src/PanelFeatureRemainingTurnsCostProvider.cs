/*
 * Computes the turns remaining for a cost-bearing item in a colonized star system or planet. It
 * delegates to DepartmentOfTheTreasury.GetRemainingTurns, with the target as cost and prerequisite
 * provider and the context as cost resolution context.
 */
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using UnityEngine;

public class PanelFeatureRemainingTurnsCostProvider : PanelFeatureRemainingTurns
{
    public PanelFeatureRemainingTurnsCostProvider()
    {
    }

    /// <summary>
    /// Returns 0 when the context is neither a ColonizedStarSystem nor a ColonizedPlanet, or when
    /// any provider is null. The base panel shows 0 rather than hiding, since only negatives hide.
    /// </summary>
    public static int ComputeTurns(object context, ICostProvider costProvider, ICostResolutionContext costResolutionContext, IPrerequisiteProvider prerequisiteProvider, IMetaPrerequisiteProvider metaPrerequisiteProvider)
    {
        if (!(context is ColonizedStarSystem) && !(context is ColonizedPlanet))
        {
            return 0;
        }
        if (costProvider == null)
        {
            return 0;
        }
        if (costResolutionContext == null)
        {
            return 0;
        }
        if (prerequisiteProvider == null)
        {
            return 0;
        }
        if (metaPrerequisiteProvider == null)
        {
            return 0;
        }
        int turns;
        float firstValue;
        float secondValue;
        bool flagValue;
        List<IStock> stocks = new List<IStock>();
        DepartmentOfTheTreasury.GetRemainingTurns(costResolutionContext.Empire, costResolutionContext, prerequisiteProvider, metaPrerequisiteProvider, costProvider, stocks, out turns, out firstValue, out secondValue, out flagValue, ConstructionFlags.PrerequisiteAsArray);
        // The result is at least 1: a computed 0 turns becomes 1.
        return Mathf.Max(1, turns);
    }

    protected override int GetRemainingTurns(string content, object target, object context)
    {
        // Uses the target and context fields set by base.Bind, casting the target to three
        // interfaces.
        return PanelFeatureRemainingTurnsCostProvider.ComputeTurns(context, this.target as ICostProvider, this.context as ICostResolutionContext, this.target as IPrerequisiteProvider, this.target as IMetaPrerequisiteProvider);
    }
}
