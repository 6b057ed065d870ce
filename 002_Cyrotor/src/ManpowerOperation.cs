/*
 * Base for manpower orders an empire can issue. Each subclass supplies an id, a cost, binary
 * Pack/Unpack, a validity check, cost computation and the effect itself. AggregateCosts totals
 * several operations' costs per resource, and ApplyCost withdraws one operation's cost from the
 * empire's treasury.
 */
#region Using Directives

using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System.IO;

#endregion

public abstract class ManpowerOperation
{
    #region Abstracts and Virtuals

    /// <summary>
    /// Tells which subclass this is; ManpowerRedistribution uses 0 and ManpowerUpgrade uses 1.
    /// </summary>
    public abstract int OperationId { get; }

    public abstract ConstructionResourceStock[] Cost { get; }

    public abstract void Pack(BinaryWriter writer);

    public abstract void Unpack(BinaryReader reader);

    public abstract bool CheckValidity(Empire empire);

    /// <summary>
    /// Setting overwrite forces a new cost; otherwise the shown implementations keep a cost that is
    /// already set.
    /// </summary>
    public abstract void ComputeCost(Empire empire, bool overwrite = false);

    public abstract void ApplyEffect(Empire empire);
    #endregion end: Abstracts and Virtuals

    protected ManpowerOperation()
    {
    }
    
    #region Statics

    /// <summary>
    /// Example: costs {A 5} and {A 3, B 2} give {A 8, B 2}. Output order follows dictionary
    /// enumeration rather than input order, and an empty input gives an empty array.
    /// </summary>
    public static ConstructionResourceStock[] AggregateCosts(IEnumerable<ManpowerOperation> operations)
    {
        Dictionary<StaticString, float> modification = new Dictionary<StaticString, float>();
        foreach (var operation in operations)
        {
            var cost = operation.Cost;
            for (int resIndex = 0; resIndex < cost.Length; resIndex++)
            {
                StaticString propertyName = cost[resIndex].PropertyName;

                if (!modification.ContainsKey(propertyName))
                {
                    modification.Add(propertyName, 0);
                }

                modification[propertyName] += cost[resIndex].Stock;
            }
        }

        var aggregatedCost = new ConstructionResourceStock[modification.Count];
        int index = 0;

        foreach (var pair in modification)
        {
            aggregatedCost[index] = new ConstructionResourceStock(pair.Key, pair.Value);
            index++;
        }

        return aggregatedCost;
    }

    #endregion

    public void ApplyCost(Empire empire)
    {
        var treasury = empire.GetAgency<DepartmentOfTheTreasury>();
        bool costFullyApplied = true;
        for (int index = 0; index < this.Cost.Length; ++index)
        {
            var res = this.Cost[index];
            // Each stock is withdrawn as a negative transfer. The loop continues past a failed
            // transfer and combines the results, so one assertion reports whether every transfer
            // succeeded.
            costFullyApplied &= treasury.TryTransferResources(empire.SimulationObject, res.PropertyName, -res.Stock);
        }
        Game.Assert(costFullyApplied, "Could not afford paying for {0}", this.GetType().ToString());
    }

    public virtual void PrintMe() { }
}
