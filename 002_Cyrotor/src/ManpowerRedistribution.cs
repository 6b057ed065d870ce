/*
 * Represents a change to the empire's troop-type weights, stored as one float delta per troop type
 * and indexed by enum value. CheckValidity keeps every resulting weight within the defense
 * department's bounds. ComputeCost charges manpower for positive deltas only, and ApplyEffect
 * hands the deltas to the department. Pack writes only the nonzero deltas plus a single manpower
 * cost, and Unpack reads them into the all-zero array built by the constructor.
 */
#region Using Directives

using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System.IO;

#endregion

public class ManpowerRedistribution : ManpowerOperation
{
    public static readonly int Id = 0;

    #region Members

    /// <summary>
    /// Entry i always holds troop type i; GetDelta and SetDelta rely on this and assert it.
    /// </summary>
    Pair<GroundBattleTroopType, float>[] distributionDeltas;

    /// <summary>
    /// Null until ComputeCost or Unpack sets it; once set it has one EmpireManpower entry.
    /// </summary>
    ConstructionResourceStock[] cost;
    
    public ManpowerRedistribution()
    {
        // One pair per troop type, each starting with a zero delta.
        distributionDeltas = new Pair<GroundBattleTroopType, float>[GroundBattle.TroopTypeCount];
        for (int i = 0; i < distributionDeltas.Length; i++)
        {
            distributionDeltas[i] = new Pair<GroundBattleTroopType, float>((GroundBattleTroopType)i, 0f);
        }
    }

    /// <summary>
    /// Copies the deltas value by value into the new pairs made by this(); cost is not copied and
    /// stays null.
    /// </summary>
    public ManpowerRedistribution(ManpowerRedistribution other) : this()
    {
        for (int i = 0; i < other.distributionDeltas.Length; i++)
        {
            SetDelta(other.distributionDeltas[i].First, other.distributionDeltas[i].Second);
        }
    }

    public override int OperationId
    {
        get
        {
            return Id;
        }
    }
    public override ConstructionResourceStock[] Cost
    {
        get
        {
            return cost;
        }
    }

    /// <summary>
    /// True as soon as any troop type has a nonzero delta.
    /// </summary>
    public bool HasModification
    {
        get
        {
            for (int i = 0; i < GroundBattle.TroopTypeCount; i++)
            {
                if (distributionDeltas[i].Second != 0)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Sum of all deltas; for example, +2 on one type and -2 on another gives 0.
    /// </summary>
    public float GlobalDelta
    {
        get
        {
            float totalDelta = 0;
            if (distributionDeltas != null)
            {
                foreach (var item in distributionDeltas)
                {
                    if (item != null)
                    {
                        totalDelta += item.Second;
                    }
                }
            }
            return totalDelta;
        }
    }

    public float GetDelta(GroundBattleTroopType troopType)
    {
        var currentWork = distributionDeltas[(int)troopType];
        Game.Assert(currentWork.First == troopType);
        return distributionDeltas[(int)troopType].Second;
    }

    public void SetDelta(GroundBattleTroopType troopType, float delta)
    {
        var currentWork = distributionDeltas[(int)troopType];
        Game.Assert(currentWork.First == troopType);
        distributionDeltas[(int)troopType].Second = delta;
    }

    public void ResetDeltas()
    {
        for (int i = 0; i < distributionDeltas.Length; i++)
        {
            this.distributionDeltas[i].First = (GroundBattleTroopType)i;
            this.distributionDeltas[i].Second = 0;
        }
    }

    #endregion

    #region ManpowerOperation contract
    
    /// <summary>
    /// Format: a count, then (troop type as int, delta) for each nonzero entry, then the cost
    /// length and, when that length is exactly 1, its stock. The resource name is not written;
    /// Unpack assumes EmpireManpower.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        List<Pair<GroundBattleTroopType, float>> modifications = new List<Pair<GroundBattleTroopType, float>>();
        for (int i = 0; i < distributionDeltas.Length; i++)
        {
            if (distributionDeltas[i].Second != 0)
            {
                modifications.Add(distributionDeltas[i]);
            }
        }

        writer.Write(modifications.Count);
        for (int i = 0; i < modifications.Count; i++)
        {
            writer.Write((int)modifications[i].First);
            writer.Write(modifications[i].Second);
        }

        writer.Write(cost != null ? cost.Length : 0);
        if (cost != null && cost.Length == 1)
        {
            writer.Write(cost[0].Stock);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        int modificationCount = reader.ReadInt32();
        for (int i = 0; i < modificationCount; i++)
        {
            // Arguments are evaluated left to right, so the type is read before the delta; types
            // not listed keep zero.
            SetDelta((GroundBattleTroopType)reader.ReadInt32(), reader.ReadSingle());
        }

        int costLength = reader.ReadInt32();
        // Any positive length rebuilds a one-entry EmpireManpower cost from the next float.
        if (costLength > 0)
        {
            cost = new ConstructionResourceStock[1];
            cost[0] = new ConstructionResourceStock(DepartmentOfTheTreasury.Resources.EmpireManpower, reader.ReadSingle());
        }
    }

    /// <summary>
    /// Fails on the first troop type whose current custom weight plus delta falls outside the
    /// inclusive min..max range. Example: with max 10, a weight of 9 and a delta of +2 gives 11 and
    /// fails.
    /// </summary>
    public override bool CheckValidity(Empire empire)
    {
        var errorTag = string.Format("[{0}] OrderManageManpower preprocessor failed: ", empire);

        DepartmentOfDefense department = empire.GetAgency<DepartmentOfDefense>();
        if (distributionDeltas == null || distributionDeltas.Length == 0)
        {
            Game.LogWarning(errorTag + "no troop type to re-distribute");
            return false;
        }

        for (int i = 0; i < distributionDeltas.Length; i++)
        {
            Pair<GroundBattleTroopType, float> entry = distributionDeltas[i];
            GroundBattleTroopType troopType = entry.First;
            float delta = entry.Second;

            float newWeight = department.GetTroopCustomWeight(troopType) + delta;
            if (DepartmentOfDefense.TroopTypeMinimalWeight > newWeight)
            {
                Game.LogWarning(errorTag + "{0} weight is too low (min={1})", newWeight, DepartmentOfDefense.TroopTypeMinimalWeight);
                return false;
            }
            else if (DepartmentOfDefense.TroopTypeMaximalWeight < newWeight)
            {
                Game.LogWarning(errorTag + "{0} weight is too high (max={1})", newWeight, DepartmentOfDefense.TroopTypeMaximalWeight);
                return false;
            }
        }

        return true;
    }

    public override void ApplyEffect(Empire empire)
    {
        DepartmentOfDefense department = empire.GetAgency<DepartmentOfDefense>();
        department.DistributeManpowerCreation(this.distributionDeltas);
    }

    /// <summary>
    /// Keeps a cost that was already computed or unpacked unless overwrite is set.
    /// </summary>
    public override void ComputeCost(Empire empire, bool overwrite = false)
    {
        if (overwrite || cost == null)
        {
            float redistributionManpowerCost = ComputeRedistributionManpowerCost(empire);
            cost = new ConstructionResourceStock[1];
            cost[0] = new ConstructionResourceStock(DepartmentOfTheTreasury.Resources.EmpireManpower, redistributionManpowerCost);
        }
    }

    /// <summary>
    /// Gets the operation cost.
    /// </summary>
    /// <returns>Manpower cost</returns>
    float ComputeRedistributionManpowerCost(Empire empire)
    {
        DepartmentOfDefense department = empire.GetAgency<DepartmentOfDefense>();

        float cost = 0;
        // Removing weights does not cost anything
        for (int i = 0; i < this.distributionDeltas.Length; ++i)
        {
            Pair<GroundBattleTroopType, float> deltaPair = this.distributionDeltas[i];

            float delta = deltaPair.Second;
            // Example: a delta of +3 at unit cost 2 and a delta of -4 give a cost of 6.
            if (delta > 0)
            {
                cost += delta * department.ComputeWeightUnitaryManpowerCost(deltaPair.First);
            }
        }

        return cost;
    }


    #endregion
}
