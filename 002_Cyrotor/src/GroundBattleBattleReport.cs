/*
 * Records the outcome of a ground battle between two sides and derives summaries from it; in every
 * per-opponent array, index 0 is the attacker and index 1 the defender. Accessor properties pick
 * single entries out of these arrays, while DestroyedPopulations and DestroyedImprovements fold
 * bombardment and per-round data into lazily built cached lists. GetStateFromReport and
 * GetOpponentResult classify the outcome from the surrender flag and the man power figures. The
 * report is persisted two ways: the attribute/element serializer pair, which fills defaults for
 * data older than version 1 and reads loot only from version 2, and the Pack/Unpack binary pair,
 * whose write and read order must match exactly. GroundBattleBattleReportPopulationCount is the
 * affinity-and-count pair stored in every population list.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Version 2 is the newest layout SerializeElements knows: version 1 added the population man
/// powers, limits and totals, and version 2 added AttackerLoot.
/// </summary>
[SerializationVersion(2u)]
[Serializable]
public class GroundBattleBattleReport : ISerializable
{
    /// <summary>
    /// Man power of each side at battle start; GetOpponentResult compares these with
    /// OpponentFinalManPowers, and V0 data copies them into OpponentManPowerLimits and
    /// OpponentTotalManPowers.
    /// </summary>
    public float[] OpponentInitManPowers;
    /// <summary>
    /// GetStateFromReport treats a value of zero or less here as that side being defeated.
    /// </summary>
    public float[] OpponentTotalManPowers;

    public float[] OpponentManPowerLimits;

    public float[] OpponentInitFleetManPowers;

    public float[] OpponentInitPopulationManPowers;
    /// <summary>
    /// One entry per side, each wrapping an int array indexed by troop type, where the accessors
    /// read 0 as infantry, 1 as tank and 2 as plane.
    /// </summary>
    public GroundBattleBattleReportUnitCounts[] OpponentTroopTypeInitCounts;
    /// <summary>
    /// Same per-side, per-troop-type layout as OpponentTroopTypeInitCounts; the accessors below
    /// allow this field to be null.
    /// </summary>
    public GroundBattleBattleReportUnitCounts[] OpponentTroopTypeBombardmentCasualties;
	/// <summary>
	/// Each population list holds affinity/count pairs; Unpack appends to these lists rather than
	/// replacing them, so they are expected to be empty before it runs.
	/// </summary>
	public List<GroundBattleBattleReportPopulationCount> AttackerPopulations = new List<GroundBattleBattleReportPopulationCount>();
	public List<GroundBattleBattleReportPopulationCount> DefenderPopulations = new List<GroundBattleBattleReportPopulationCount>();

    public List<GroundBattleBattleReportPopulationCount> PermanentlyConvertedPopulations = new List<GroundBattleBattleReportPopulationCount>();

    public List<GroundBattleBattleReportPopulationCount> TemporaryConvertedPopulations = new List<GroundBattleBattleReportPopulationCount>();

    /// <summary>
    /// DestroyedImprovements includes BombardmentDestroyedImprovementName only while this GUID is
    /// valid, so leaving it at Zero means no improvement was lost to bombardment.
    /// </summary>
    public GameEntityGUID BombardmentDestroyedImprovementGUID = GameEntityGUID.Zero;

	public StaticString BombardmentDestroyedImprovementName = StaticString.Empty;

	public List<GroundBattleBattleReportPopulationCount> BombardmentDestroyedPopulations = new List<GroundBattleBattleReportPopulationCount>();

	/// <summary>
	/// Number of entries in Rounds that are read; the loops here and in Pack use this count, not
	/// Rounds.Length.
	/// </summary>
	public int RoundsCount;

	/// <summary>
	/// Per-round data; the final troop counts come from the round at RoundsCount - 1.
	/// </summary>
	public GroundBattleBattleReportRound[] Rounds;

    public float[] OpponentFinalManPowers;

    public float[] OpponentFinalFleetManPowers;

    public float[] OpponentFinalPopulationManPowers;

    /// <summary>
    /// Written and read by both persistence paths, but no logic here uses it.
    /// </summary>
    public bool IsFinished;

    public bool DefenderSurrendered;

    /// <summary>
    /// Keyed by StaticString; in the serializer path it is only read from version 2 data, and
    /// Unpack always replaces it with a new dictionary.
    /// </summary>
    public Dictionary<StaticString, float> AttackerLoot = new Dictionary<StaticString, float>();

    public float AttackerWarPointReward;

    public float DefenderWarPointReward;

    /// <summary>
    /// Both caches are excluded from serialization and are built on first access; once built they
    /// are not rebuilt, so later changes to the source lists or rounds do not show up in them.
    /// </summary>
    [NonSerialized]
	private List<GroundBattleBattleReportPopulationCount> cachedDestroyedPopulations;

	[NonSerialized]
	private List<StaticString> cachedDestroyedImprovements;

	/// <summary>
	/// The per-troop-type getters index the arrays below directly: 0 is infantry, 1 is tank and 2
	/// is plane, for both sides.
	/// </summary>
	public int AttackerInfantryInitCount
	{
		get
		{
			return AttackerTroopTypeInitCounts[0];
		}
	}

    public float AttackerInitManPower
    {
        get
        {
            return OpponentInitManPowers[0];
        }
    }

    public int AttackerPlaneInitCount
	{
		get
		{
			return AttackerTroopTypeInitCounts[2];
		}
	}

	public int AttackerTankInitCount
	{
		get
		{
			return AttackerTroopTypeInitCounts[1];
		}
	}

	/// <summary>
	/// Returns the attacker's wrapped array itself, so writes through it change the report.
	/// </summary>
	public int[] AttackerTroopTypeInitCounts
	{
		get
		{
			return OpponentTroopTypeInitCounts[0].Array;
		}
	}

	public int DefenderInfantryInitCount
	{
		get
		{
			return DefenderTroopTypeInitCounts[0];
		}
	}

    public float DefenderInitManPower
    {
        get
        {
            return OpponentInitManPowers[1];
        }
    }

    public int DefenderPlaneInitCount
	{
		get
		{
			return DefenderTroopTypeInitCounts[2];
		}
	}

	public int DefenderTankInitCount
	{
		get
		{
			return DefenderTroopTypeInitCounts[1];
		}
	}

	public int[] DefenderTroopTypeInitCounts
	{
		get
		{
			return OpponentTroopTypeInitCounts[1].Array;
		}
	}

    public float AttackerFinalManPower
    {
        get
        {
            return OpponentFinalManPowers[0];
        }
    }

    public int AttackerInfantryBombardmentCasualties
	{
		get
		{
			return AttackerTroopTypeBombardmentCasualties[0];
		}
	}

	public int AttackerPlaneBombardmentCasualties
	{
		get
		{
			return AttackerTroopTypeBombardmentCasualties[2];
		}
	}

	public int AttackerTankBombardmentCasualties
	{
		get
		{
			return AttackerTroopTypeBombardmentCasualties[1];
		}
	}

	/// <summary>
	/// Returns null when no bombardment casualties were recorded; the infantry, tank and plane
	/// getters that use it then throw NullReferenceException.
	/// </summary>
	public int[] AttackerTroopTypeBombardmentCasualties
	{
		get
		{
			if (OpponentTroopTypeBombardmentCasualties == null)
			{
				return null;
			}
			return OpponentTroopTypeBombardmentCasualties[0].Array;
		}
	}

	/// <summary>
	/// Reads the attacker's counts from the last recorded round (index RoundsCount - 1); returns
	/// null when Rounds is null.
	/// </summary>
	public int[] AttackerTroopTypeFinalCounts
	{
		get
		{
			if (Rounds == null)
			{
				return null;
			}
			return Rounds[RoundsCount - 1].OpponentTroopTypeFinalCounts[0].Array;
		}
	}

    public float DefenderFinalManPower
    {
        get
        {
            return OpponentFinalManPowers[1];
        }
    }

    public int DefenderInfantryBombardmentCasualties
	{
		get
		{
			return DefenderTroopTypeBombardmentCasualties[0];
		}
	}

	public int DefenderPlaneBombardmentCasualties
	{
		get
		{
			return DefenderTroopTypeBombardmentCasualties[2];
		}
	}

	public int DefenderTankBombardmentCasualties
	{
		get
		{
			return DefenderTroopTypeBombardmentCasualties[1];
		}
	}

	public int[] DefenderTroopTypeBombardmentCasualties
	{
		get
		{
			if (OpponentTroopTypeBombardmentCasualties == null)
			{
				return null;
			}
			return OpponentTroopTypeBombardmentCasualties[1].Array;
		}
	}

	public int[] DefenderTroopTypeFinalCounts
	{
		get
		{
			if (Rounds == null)
			{
				return null;
			}
			return Rounds[RoundsCount - 1].OpponentTroopTypeFinalCounts[1].Array;
		}
	}

	/// <summary>
	/// Merges, by affinity, the permanently converted populations, the bombardment losses and each
	/// round's destroyed populations; temporarily converted populations are not counted. With
	/// PermanentlyConverted [A:3] and bombardment [A:2, B:1], the result is [A:5, B:1] before any
	/// rounds are added.
	/// </summary>
	public List<GroundBattleBattleReportPopulationCount> DestroyedPopulations
	{
		get
		{
			if (cachedDestroyedPopulations == null)
			{
				cachedDestroyedPopulations = new List<GroundBattleBattleReportPopulationCount>();
				AddDestroyedPopulation(ref cachedDestroyedPopulations, PermanentlyConvertedPopulations);
				AddDestroyedPopulation(ref cachedDestroyedPopulations, BombardmentDestroyedPopulations);
				for (int i = 0; i < RoundsCount; i++)
				{
					GroundBattleBattleReportRound groundBattleBattleReportRound = Rounds[i];
					AddDestroyedPopulation(ref cachedDestroyedPopulations, groundBattleBattleReportRound.DestroyedPopulations);
				}
			}
			return cachedDestroyedPopulations;
		}
	}

	/// <summary>
	/// Unlike DestroyedPopulations, names are not merged, so the same improvement name can appear
	/// once per round that recorded it; entries only count when their GUID is valid.
	/// </summary>
	public List<StaticString> DestroyedImprovements
	{
		get
		{
			if (cachedDestroyedImprovements == null)
			{
				cachedDestroyedImprovements = new List<StaticString>();
				if (BombardmentDestroyedImprovementGUID.IsValid)
				{
					cachedDestroyedImprovements.Add(BombardmentDestroyedImprovementName);
				}
				for (int i = 0; i < RoundsCount; i++)
				{
					GroundBattleBattleReportRound groundBattleBattleReportRound = Rounds[i];
					if (groundBattleBattleReportRound.DestroyedImprovementGUID.IsValid)
					{
						cachedDestroyedImprovements.Add(groundBattleBattleReportRound.DestroyedImprovementName);
					}
				}
			}
			return cachedDestroyedImprovements;
		}
	}

    // Minimum required man power difference (by total initial man power percentage).
    private const float MinorVictoryRelativeManPowerDifferenceThreshold = 0.05f;

    // Minimum required man power difference (by total initial man power percentage).
    private const float MajorVictoryRelativeManPowerDifferenceThreshold = 0.2f;

    /// <summary>
    /// Classifies the battle from final totals alone; Ongoing is returned while both sides still
    /// have total man power and the defender has not surrendered.
    /// </summary>
    public GroundBattleState GetStateFromReport()
	{
		GroundBattleState result = GroundBattleState.Ongoing;
		// Surrender is checked first, so it wins even when the attacker has no man power left; the
		// attacker check comes before the defender check, so if both totals are zero the result is
		// DefenderVictory.
		if (DefenderSurrendered)
		{
			result = GroundBattleState.AttackerVictory;
		}
		else if (OpponentTotalManPowers[0] <= 0f)
		{
			result = GroundBattleState.DefenderVictory;
		}
		else if (OpponentTotalManPowers[1] <= 0f)
		{
			result = GroundBattleState.AttackerVictory;
		}
		return result;
	}

	/// <summary>
	/// Adds each entry's count to the first existing entry with the same affinity, or appends the
	/// entry when none matches; comparison goes through StaticString.
	/// </summary>
	private void AddDestroyedPopulation(ref List<GroundBattleBattleReportPopulationCount> populations, List<GroundBattleBattleReportPopulationCount> additionalPopulations)
	{
		for (int i = 0; i < additionalPopulations.Count; i++)
		{
			GroundBattleBattleReportPopulationCount item = additionalPopulations[i];
			StaticString staticString = (StaticString)item.Affinity;
			int count = item.Count;
			bool isNewAffinity = true;
			// Linear search per entry, so merging n entries into m costs about n times m
			// comparisons; fine for the small per-battle lists used here.
			for (int j = 0; j < populations.Count; j++)
			{
				GroundBattleBattleReportPopulationCount existingEntry = populations[j];
				if ((StaticString)existingEntry.Affinity == staticString)
				{
					existingEntry.Count += count;
					// The entry is a struct copy, so the updated count must be written back into
					// the list or the addition would be lost.
					populations[j] = existingEntry;
					isNewAffinity = false;
					break;
				}
			}
			if (isNewAffinity)
			{
				populations.Add(item);
			}
		}
	}

    /// <summary>
    /// The same method both writes and reads: each call returns the value to store, so every field
    /// is assigned from its own call.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		BombardmentDestroyedImprovementGUID = serializer.SerializeAttribute("BombardmentDestroyedImprovementGUID", BombardmentDestroyedImprovementGUID);
		BombardmentDestroyedImprovementName = serializer.SerializeAttribute("BombardmentDestroyedImprovementName", BombardmentDestroyedImprovementName);
		RoundsCount = serializer.SerializeAttribute("RoundsCount", RoundsCount);
		IsFinished = serializer.SerializeAttribute("IsFinished", IsFinished);
		DefenderSurrendered = serializer.SerializeAttribute("DefenderSurrendered", DefenderSurrendered);
        AttackerWarPointReward = serializer.SerializeAttribute("AttackerWarPointReward", AttackerWarPointReward);
        DefenderWarPointReward = serializer.SerializeAttribute("DefenderWarPointReward", DefenderWarPointReward);
    }

	/// <summary>
	/// Element order matters here: OpponentInitManPowers is handled before the version branch
	/// because the V0 path below copies from it.
	/// </summary>
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		AttackerPopulations = serializer.SerializeElement("AttackerPopulations", AttackerPopulations);
		DefenderPopulations = serializer.SerializeElement("DefenderPopulations", DefenderPopulations);
		PermanentlyConvertedPopulations = serializer.SerializeElement("PermanentlyConvertedPopulations", PermanentlyConvertedPopulations);
		TemporaryConvertedPopulations = serializer.SerializeElement("TemporaryConvertedPopulations", TemporaryConvertedPopulations);
        OpponentInitManPowers = serializer.SerializeElement("OpponentInitManPowers", OpponentInitManPowers);
		OpponentTroopTypeInitCounts = serializer.SerializeElement("OpponentTroopTypeInitCounts", OpponentTroopTypeInitCounts);
		OpponentTroopTypeBombardmentCasualties = serializer.SerializeElement("OpponentTroopTypeBombardmentCasualties", OpponentTroopTypeBombardmentCasualties);
		BombardmentDestroyedPopulations = serializer.SerializeElement("BombardmentDestroyedPopulations", BombardmentDestroyedPopulations);
		Rounds = serializer.SerializeElement("Rounds", Rounds);
        OpponentFinalManPowers = serializer.SerializeElement("OpponentFinalManPowers", OpponentFinalManPowers);
        OpponentInitFleetManPowers = serializer.SerializeElement("OpponentInitFleetManPowers", OpponentInitFleetManPowers);
        OpponentFinalFleetManPowers = serializer.SerializeElement("OpponentFinalFleetManPowers", OpponentFinalFleetManPowers);

        // Data from before version 1 lacks the population man powers, limits and totals, so they
        // are rebuilt with one entry per opponent.
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1)
        {
            OpponentInitPopulationManPowers = serializer.SerializeElement("OpponentInitPopulationManPowers", OpponentInitPopulationManPowers);
            OpponentFinalPopulationManPowers = serializer.SerializeElement("OpponentFinalPopulationManPowers", OpponentFinalPopulationManPowers);
            OpponentManPowerLimits = serializer.SerializeElement("OpponentManPowerLimits", OpponentManPowerLimits);
            OpponentTotalManPowers = serializer.SerializeElement("OpponentTotalManPowers", OpponentTotalManPowers);
        }
        else
        {
            // V0

            OpponentInitPopulationManPowers = new float[GroundBattle.OpponentCount];
            // A new float array already holds 0, so these loops only make the zero default
            // explicit.
            for (int o = 0; o < GroundBattle.OpponentCount; o++)
            {
                OpponentInitPopulationManPowers[o] = 0.0f;
            }

            OpponentFinalPopulationManPowers = new float[GroundBattle.OpponentCount];
            for (int o = 0; o < GroundBattle.OpponentCount; o++)
            {
                OpponentFinalPopulationManPowers[o] = 0.0f;
            }
            OpponentManPowerLimits = new float[GroundBattle.OpponentCount];
            for (int o = 0; o < OpponentManPowerLimits.Length; o++)
            {
                // For V0 data both the limit and the total start out equal to the initial man
                // power, e.g. init [100, 80] gives limits [100, 80] and totals [100, 80].
                OpponentManPowerLimits[o] = OpponentInitManPowers[o];
            }

            OpponentTotalManPowers = new float[GroundBattle.OpponentCount];
            for (int o = 0; o < OpponentTotalManPowers.Length; o++)
            {
                OpponentTotalManPowers[o] = OpponentInitManPowers[o];
            }
        }

        // Before version 2 AttackerLoot is not read and keeps whatever value it already holds.
        if (versionNumber >= 2)
        {
            AttackerLoot = serializer.SerializeElement("AttackerLoot", AttackerLoot);
        }
    }

    /// <summary>
    /// Checks only that each array field is non-null; it does not check array lengths or the
    /// population lists and loot dictionary.
    /// </summary>
    public bool IsValid
    {
        get
        {
            return OpponentInitManPowers != null && OpponentTotalManPowers != null && OpponentManPowerLimits != null && OpponentInitFleetManPowers != null && OpponentInitPopulationManPowers != null && OpponentTroopTypeInitCounts != null && OpponentTroopTypeBombardmentCasualties != null && Rounds != null && OpponentFinalManPowers != null && OpponentFinalFleetManPowers != null && OpponentFinalPopulationManPowers != null;
        }
    }

    /// <summary>
    /// Grades the result for one side by how its share of total man power changed during the
    /// battle, after surrender and knockout cases are settled.
    /// </summary>
    public GroundBattleResult GetOpponentResult(GroundBattleOpponent opponent)
    {
        // Surrender overrides all man power figures: the attacker always gets MajorVictory and the
        // defender MajorDefeat.
        if (DefenderSurrendered)
            return (opponent == GroundBattleOpponent.Attacker) ? GroundBattleResult.MajorVictory : GroundBattleResult.MajorDefeat;

        float opponentFinalManPower =  (opponent == GroundBattleOpponent.Attacker) ? AttackerFinalManPower : DefenderFinalManPower;
        float otherOpponentFinalManPower = (opponent == GroundBattleOpponent.Attacker) ? DefenderFinalManPower : AttackerFinalManPower;

        // Only when the defender's total man power is zero or less do the final man powers alone
        // decide the knockout cases below; otherwise the share comparison is used directly.
        bool atLeastOneMultiplayerHumanOpponent = OpponentTotalManPowers[1] > 0.0f;

        // if the defender has no total man power left, the final man powers alone decide the outcome:
        // - draw if we both have few manpower
        // - if one opponent has no remaining manpower then the result is decisive
        if (!atLeastOneMultiplayerHumanOpponent)
        {
            if (opponentFinalManPower <= 0.0f && otherOpponentFinalManPower <= 0.0f)
                return GroundBattleResult.Draw;

            // Decisive defeat: the opponent went down to 0% man power.
            if (opponentFinalManPower <= 0.0f)
                return GroundBattleResult.DecisiveDefeat;

            // Decisive victory: the opponent brought all its enemy to 0% man power.
            if (otherOpponentFinalManPower <= 0.0f)
                return GroundBattleResult.DecisiveVictory;
        }

        // If the knockout checks above did not return, both sides are compared by share of
        // combined man power at start and at end.
        float opponentInitManPower = (opponent == GroundBattleOpponent.Attacker) ? AttackerInitManPower : DefenderInitManPower;
        float otherOpponentInitManPower = (opponent == GroundBattleOpponent.Attacker) ? DefenderInitManPower : AttackerInitManPower;

        // Example: attacker init 60 and defender 40 give the attacker a starting share of 0.6;
        // finals 30 and 10 give an end share of 0.75.
        float rawRelativeInitManpower = opponentInitManPower / (opponentInitManPower + otherOpponentInitManPower);
        float rawFinalRelativeManPower = opponentFinalManPower / (opponentFinalManPower + otherOpponentFinalManPower);
        // Continuing the example, 0.75 - 0.6 = 0.15 for the attacker, which is at least 0.05 but
        // under 0.2, so MinorVictory; the defender gets 0.25 - 0.4 = -0.15 and so MinorDefeat.
        float relativeFinalInitialRelativeManPower = rawFinalRelativeManPower - rawRelativeInitManpower;

        // Major loss if the opponent's relative man power dropped by 20% or more.
        if (relativeFinalInitialRelativeManPower <= (-MajorVictoryRelativeManPowerDifferenceThreshold))
            return GroundBattleResult.MajorDefeat;

        // Minor loss if the opponent's relative man power dropped by 5% or more.
        if (relativeFinalInitialRelativeManPower <= -MinorVictoryRelativeManPowerDifferenceThreshold)
            return GroundBattleResult.MinorDefeat;

        // Major vicotry is the opponent has 20% more than the enemy.
        if (relativeFinalInitialRelativeManPower >= MajorVictoryRelativeManPowerDifferenceThreshold)
            return GroundBattleResult.MajorVictory;

        // Minor victory is the opponent has 05% more than the enemy.
        if (relativeFinalInitialRelativeManPower >= MinorVictoryRelativeManPowerDifferenceThreshold)
            return GroundBattleResult.MinorVictory;

        return GroundBattleResult.Draw;
    }

    /// <summary>
    /// Writes the report in a fixed binary order that Unpack reads back field by field; adding or
    /// reordering a write here needs the same change there.
    /// </summary>
    public void Pack(BinaryWriter writer)
    {
        writer.Write(DefenderSurrendered);

        writer.Write(AttackerPopulations.Count);

        for (int i = 0; i < AttackerPopulations.Count; ++i)
        {
            GroundBattleBattleReportPopulationCount attackerPopulation = AttackerPopulations[i];

            writer.Write(attackerPopulation.Affinity);
            writer.Write(attackerPopulation.Count);
        }

        writer.Write(DefenderPopulations.Count);

        for (int i = 0; i < DefenderPopulations.Count; ++i)
        {
            GroundBattleBattleReportPopulationCount defenderPopulation = DefenderPopulations[i];

            writer.Write(defenderPopulation.Affinity);
            writer.Write(defenderPopulation.Count);
        }

        writer.Write(PermanentlyConvertedPopulations.Count);

        for (int i = 0; i < PermanentlyConvertedPopulations.Count; ++i)
        {
            GroundBattleBattleReportPopulationCount destroyedPopulationAttacker = PermanentlyConvertedPopulations[i];

            writer.Write(destroyedPopulationAttacker.Affinity);
            writer.Write(destroyedPopulationAttacker.Count);
        }

        writer.Write(TemporaryConvertedPopulations.Count);

        for (int i = 0; i < TemporaryConvertedPopulations.Count; ++i)
        {
            GroundBattleBattleReportPopulationCount temporaryConvertedPopulation = TemporaryConvertedPopulations[i];

            writer.Write(temporaryConvertedPopulation.Affinity);
            writer.Write(temporaryConvertedPopulation.Count);
        }

        // Per-opponent float arrays are written as doubles, and Unpack reads them as doubles
        // before narrowing back to float.
        for (int i = 0; i < GroundBattle.OpponentCount; ++i)
        {
            writer.Write((double)OpponentInitManPowers[i]);
        }

        for (int i = 0; i < GroundBattle.OpponentCount; ++i)
        {
            writer.Write((double)OpponentTotalManPowers[i]);
        }

        for (int i = 0; i < GroundBattle.OpponentCount; ++i)
        {
            writer.Write((double)OpponentManPowerLimits[i]);
        }

        for (int i = 0; i < GroundBattle.OpponentCount; ++i)
        {
            writer.Write((double)OpponentInitFleetManPowers[i]);
        }

        for (int i = 0; i < GroundBattle.OpponentCount; ++i)
        {
            writer.Write((double)OpponentInitPopulationManPowers[i]);
        }

        for (int i = 0; i < GroundBattle.OpponentCount; ++i)
        {
            for (int j = 0; j < GroundBattle.TroopTypeCount; ++j)
            {
                writer.Write(OpponentTroopTypeInitCounts[i].Array[j]);
            }
        }

        for (int i = 0; i < GroundBattle.OpponentCount; ++i)
        {
            for (int j = 0; j < GroundBattle.TroopTypeCount; ++j)
            {
                writer.Write(OpponentTroopTypeBombardmentCasualties[i].Array[j]);
            }
        }

        // The GUID goes out as its ulong value and comes back through ReadUInt64.
        writer.Write((ulong)BombardmentDestroyedImprovementGUID);
        writer.Write(BombardmentDestroyedImprovementName);

        writer.Write(BombardmentDestroyedPopulations.Count);

        for (int i = 0; i < BombardmentDestroyedPopulations.Count; ++i)
        {
            GroundBattleBattleReportPopulationCount destroyedPopulationAttacker = BombardmentDestroyedPopulations[i];

            writer.Write(destroyedPopulationAttacker.Affinity);
            writer.Write(destroyedPopulationAttacker.Count);
        }

        // Only the first RoundsCount rounds are written, each packing itself, and Unpack rebuilds
        // exactly that many.
        writer.Write(RoundsCount);

        for (int i = 0; i < RoundsCount; ++i)
        {
            Rounds[i].Pack(writer);
        }

        for (int i = 0; i < GroundBattle.OpponentCount; ++i)
        {
            writer.Write((double)OpponentFinalManPowers[i]);
        }

        for (int i = 0; i < GroundBattle.OpponentCount; ++i)
        {
            writer.Write((double)OpponentFinalFleetManPowers[i]);
        }

        for (int i = 0; i < GroundBattle.OpponentCount; ++i)
        {
            writer.Write((double)OpponentFinalPopulationManPowers[i]);
        }

        writer.Write(IsFinished);

        // Loot values and the war point rewards are written as single-precision floats, unlike the
        // man power arrays, so Unpack reads them with ReadSingle.
        writer.Write(AttackerLoot.Count);    
        foreach (KeyValuePair<StaticString, float> pair in AttackerLoot)
        {
            writer.Write(pair.Key);
            writer.Write(pair.Value);
        }

        writer.Write(AttackerWarPointReward);
        writer.Write(DefenderWarPointReward);
    }

    /// <summary>
    /// Mirrors Pack exactly; lists are filled with Add and arrays are newly allocated with
    /// GroundBattle.OpponentCount and GroundBattle.TroopTypeCount entries.
    /// </summary>
    public void Unpack(BinaryReader reader)
    {
        DefenderSurrendered = reader.ReadBoolean();

        // Each list is read as a count then that many affinity string and Int32 pairs; a count of
        // zero leaves the list unchanged.
        int attackerPopulationCount = ReadCount(reader);
        for (int i = 0; i < attackerPopulationCount; i++)
        {
            StaticString affinity = reader.ReadString();
            int count = reader.ReadInt32();

            AttackerPopulations.Add(new GroundBattleBattleReportPopulationCount 
            { 
                Affinity = affinity, 
                Count = count 
            });
        }

        int defenderPopulationCount = ReadCount(reader);
        for (int i = 0; i < defenderPopulationCount; i++)
        {
            StaticString affinity = reader.ReadString();
            int count = reader.ReadInt32();

            DefenderPopulations.Add(new GroundBattleBattleReportPopulationCount
            {
                 Affinity= affinity,
                Count = count
            });
        }

        int permanentlyConvertedPopulationCount = ReadCount(reader);
        for (int i = 0; i < permanentlyConvertedPopulationCount; i++)
        {
            StaticString affinity = reader.ReadString();
            int count = reader.ReadInt32();

            PermanentlyConvertedPopulations.Add(new GroundBattleBattleReportPopulationCount
            {
                Affinity = affinity,
                Count = count
            });
        }

        int temporaryConvertedPopulationCount = ReadCount(reader);
        for (int i = 0; i < temporaryConvertedPopulationCount; i++)
        {
            StaticString affinity = reader.ReadString();
            int count = reader.ReadInt32();

            TemporaryConvertedPopulations.Add(new GroundBattleBattleReportPopulationCount
            {
                Affinity = affinity,
                Count = count
            });
        }

        // Fixed-size sections carry no count in the stream, so both sides must agree on
        // GroundBattle.OpponentCount and GroundBattle.TroopTypeCount.
        OpponentInitManPowers = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            OpponentInitManPowers[i] = (float)reader.ReadDouble();
        }

        OpponentTotalManPowers = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            OpponentTotalManPowers[i] = (float)reader.ReadDouble();
        }

        OpponentManPowerLimits = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            OpponentManPowerLimits[i] = (float)reader.ReadDouble();
        }

        OpponentInitFleetManPowers = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            OpponentInitFleetManPowers[i] = (float)reader.ReadDouble();
        }

        OpponentInitPopulationManPowers = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            OpponentInitPopulationManPowers[i] = (float)reader.ReadDouble();
        }

        // Each side gets a fresh troop-type array before its counts are read, in the side-major
        // order Pack used.
        OpponentTroopTypeInitCounts = new GroundBattleBattleReportUnitCounts[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            OpponentTroopTypeInitCounts[i].Array = new int[GroundBattle.TroopTypeCount];
            for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
            {
                OpponentTroopTypeInitCounts[i].Array[j] = reader.ReadInt32();
            }
        }

        OpponentTroopTypeBombardmentCasualties = new GroundBattleBattleReportUnitCounts[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            OpponentTroopTypeBombardmentCasualties[i].Array = new int[GroundBattle.TroopTypeCount];
            for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
            {
                OpponentTroopTypeBombardmentCasualties[i].Array[j] = reader.ReadInt32();
            }
        }

        BombardmentDestroyedImprovementGUID = reader.ReadUInt64();
        BombardmentDestroyedImprovementName = reader.ReadString();

        int bombardmentDestructionPopulationCountCount = ReadCount(reader);
        for (int i = 0; i < bombardmentDestructionPopulationCountCount; i++)
        {
            StaticString affinity = reader.ReadString();
            int count = reader.ReadInt32();

            BombardmentDestroyedPopulations.Add(new GroundBattleBattleReportPopulationCount
            {
                Affinity = affinity,
                Count = count
            });
        }

        // The count from the stream becomes RoundsCount, and Rounds is sized to match it.
        RoundsCount = ReadCount(reader);

        List<GroundBattleBattleReportRound> rounds = new List<GroundBattleBattleReportRound>();
        for (int i = 0; i < RoundsCount; i++)
        {
            GroundBattleBattleReportRound round = new GroundBattleBattleReportRound();
            round.Unpack(reader);
            rounds.Add(round);
        }
        Rounds = rounds.ToArray();

        OpponentFinalManPowers = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            OpponentFinalManPowers[i] = (float)reader.ReadDouble();
        }

        OpponentFinalFleetManPowers = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            OpponentFinalFleetManPowers[i] = (float)reader.ReadDouble();
        }

        OpponentFinalPopulationManPowers = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            OpponentFinalPopulationManPowers[i] = (float)reader.ReadDouble();
        }

        IsFinished = reader.ReadBoolean();

        int attackerLootCount = ReadCount(reader);
        // Dictionary.Add throws ArgumentException if the stream holds the same loot key twice.
        AttackerLoot = new Dictionary<StaticString, float>();
        for (int i = 0; i < attackerLootCount; i++)
        {
            AttackerLoot.Add(reader.ReadString(), reader.ReadSingle());
        }

        AttackerWarPointReward = reader.ReadSingle();
        DefenderWarPointReward = reader.ReadSingle();
    }

    /// <summary>
    /// Reads an Int32 element count and throws InvalidDataException when it is negative, so loops
    /// never run on a negative bound.
    /// </summary>
    private static int ReadCount(BinaryReader reader)
    {
        int count = reader.ReadInt32();
        if (count < 0)
        {
            throw new InvalidDataException("Negative element count.");
        }
        return count;
    }
}

/// <summary>
/// Affinity is a plain string here; the report compares and writes it through StaticString.
/// </summary>
[Serializable]
public struct GroundBattleBattleReportPopulationCount : ISerializable
{
    public string Affinity;
    public int Count;

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
        Affinity = serializer.SerializeAttribute("Affinity", Affinity);
		Count = serializer.SerializeAttribute("Count", Count);
	}

	/// <summary>
	/// Both fields are stored as attributes, so there are no child elements to handle.
	/// </summary>
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
