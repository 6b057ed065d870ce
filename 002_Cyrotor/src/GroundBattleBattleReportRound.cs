/*
 * Holds one round of a ground battle report: troop counts at the start and end of the round,
 * damage dealt between troop types, and any improvement or populations destroyed. The public
 * fields hold the data. The many getters are shortcuts into them: opponent index 0 is the attacker
 * and 1 is the defender, and troop type index 0 is infantry, 1 is tank and 2 is plane. The data
 * moves two ways. SerializeAttributes and SerializeElements exchange it with the Cyrotor
 * serializer. Pack and Unpack write and read a fixed binary layout, so they must keep the same
 * field order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.Serialization;
using Cyrotor;

[Serializable]
public class GroundBattleBattleReportRound : ISerializable
{
	/// <summary>
	/// Attacker shortcuts read the opponent 0 rows at troop index 0 (infantry). They throw if the
	/// Opponent arrays have not been filled by deserialization or Unpack.
	/// </summary>
	public int AttackerInfantryFinalCount
	{
		get
		{
			return this.AttackerTroopTypeFinalCounts[0];
		}
	}

	/// <summary>
	/// Returns the stored array itself, not a copy, so writing into it changes the report. Its
	/// target indices are 0 infantry, 1 tank, 2 plane.
	/// </summary>
	public float[] AttackerInfantryInflictedDamages
	{
		get
		{
			return this.AttackerTroopTypeInflictedDamages[0].Array;
		}
	}

	public int AttackerInfantryInitCount
	{
		get
		{
			return this.AttackerTroopTypeInitCounts[0];
		}
	}

	/// <summary>
	/// Equals OpponentTroopTypeInflictedDamages[0].Array[0].Array[0]: opponent, then source troop
	/// type, then target troop type.
	/// </summary>
	public float AttackerInfantryToInfantryInflictedDamages
	{
		get
		{
			return this.AttackerInfantryInflictedDamages[0];
		}
	}

	public float AttackerInfantryToPlaneInflictedDamages
	{
		get
		{
			return this.AttackerInfantryInflictedDamages[2];
		}
	}

	public float AttackerInfantryToTankInflictedDamages
	{
		get
		{
			return this.AttackerInfantryInflictedDamages[1];
		}
	}

	/// <summary>
	/// Planes sit at troop index 2 and tanks at index 1, not in the order the properties are
	/// listed.
	/// </summary>
	public int AttackerPlaneFinalCount
	{
		get
		{
			return this.AttackerTroopTypeFinalCounts[2];
		}
	}

	public float[] AttackerPlaneInflictedDamages
	{
		get
		{
			return this.AttackerTroopTypeInflictedDamages[2].Array;
		}
	}

	public int AttackerPlaneInitCount
	{
		get
		{
			return this.AttackerTroopTypeInitCounts[2];
		}
	}

	public float AttackerPlaneToInfantryInflictedDamages
	{
		get
		{
			return this.AttackerPlaneInflictedDamages[0];
		}
	}

	public float AttackerPlaneToPlaneInflictedDamages
	{
		get
		{
			return this.AttackerPlaneInflictedDamages[2];
		}
	}

	public float AttackerPlaneToTankInflictedDamages
	{
		get
		{
			return this.AttackerPlaneInflictedDamages[1];
		}
	}

	public int AttackerTankFinalCount
	{
		get
		{
			return this.AttackerTroopTypeFinalCounts[1];
		}
	}

	public float[] AttackerTankInflictedDamages
	{
		get
		{
			return this.AttackerTroopTypeInflictedDamages[1].Array;
		}
	}

	public int AttackerTankInitCount
	{
		get
		{
			return this.AttackerTroopTypeInitCounts[1];
		}
	}

	public float AttackerTankToInfantryInflictedDamages
	{
		get
		{
			return this.AttackerTankInflictedDamages[0];
		}
	}

	public float AttackerTankToPlaneInflictedDamages
	{
		get
		{
			return this.AttackerTankInflictedDamages[2];
		}
	}

	public float AttackerTankToTankInflictedDamages
	{
		get
		{
			return this.AttackerTankInflictedDamages[1];
		}
	}

	/// <summary>
	/// Every attacker shortcut resolves through these three getters on opponent index 0.
	/// </summary>
	public int[] AttackerTroopTypeFinalCounts
	{
		get
		{
			return this.OpponentTroopTypeFinalCounts[0].Array;
		}
	}

	public GroundBattleBattleReportUnitDamages[] AttackerTroopTypeInflictedDamages
	{
		get
		{
			return this.OpponentTroopTypeInflictedDamages[0].Array;
		}
	}

	public int[] AttackerTroopTypeInitCounts
	{
		get
		{
			return this.OpponentTroopTypeInitCounts[0].Array;
		}
	}

	/// <summary>
	/// Defender shortcuts mirror the attacker ones, but go through opponent index 1.
	/// </summary>
	public int DefenderInfantryFinalCount
	{
		get
		{
			return this.DefenderTroopTypeFinalCounts[0];
		}
	}

	public float[] DefenderInfantryInflictedDamages
	{
		get
		{
			return this.DefenderTroopTypeInflictedDamages[0].Array;
		}
	}

	public int DefenderInfantryInitCount
	{
		get
		{
			return this.DefenderTroopTypeInitCounts[0];
		}
	}

	public float DefenderInfantryToInfantryInflictedDamages
	{
		get
		{
			return this.DefenderInfantryInflictedDamages[0];
		}
	}

	public float DefenderInfantryToPlaneInflictedDamages
	{
		get
		{
			return this.DefenderInfantryInflictedDamages[2];
		}
	}

	public float DefenderInfantryToTankInflictedDamages
	{
		get
		{
			return this.DefenderInfantryInflictedDamages[1];
		}
	}

	public int DefenderPlaneFinalCount
	{
		get
		{
			return this.DefenderTroopTypeFinalCounts[2];
		}
	}

	public float[] DefenderPlaneInflictedDamages
	{
		get
		{
			return this.DefenderTroopTypeInflictedDamages[2].Array;
		}
	}

	public int DefenderPlaneInitCount
	{
		get
		{
			return this.DefenderTroopTypeInitCounts[2];
		}
	}

	public float DefenderPlaneToInfantryInflictedDamages
	{
		get
		{
			return this.DefenderPlaneInflictedDamages[0];
		}
	}

	public float DefenderPlaneToPlaneInflictedDamages
	{
		get
		{
			return this.DefenderPlaneInflictedDamages[2];
		}
	}

	public float DefenderPlaneToTankInflictedDamages
	{
		get
		{
			return this.DefenderPlaneInflictedDamages[1];
		}
	}

	public int DefenderTankFinalCount
	{
		get
		{
			return this.DefenderTroopTypeFinalCounts[1];
		}
	}

	public float[] DefenderTankInflictedDamages
	{
		get
		{
			return this.DefenderTroopTypeInflictedDamages[1].Array;
		}
	}

	public int DefenderTankInitCount
	{
		get
		{
			return this.DefenderTroopTypeInitCounts[1];
		}
	}

	public float DefenderTankToInfantryInflictedDamages
	{
		get
		{
			return this.DefenderTankInflictedDamages[0];
		}
	}

	public float DefenderTankToPlaneInflictedDamages
	{
		get
		{
			return this.DefenderTankInflictedDamages[2];
		}
	}

	public float DefenderTankToTankInflictedDamages
	{
		get
		{
			return this.DefenderTankInflictedDamages[1];
		}
	}

	/// <summary>
	/// Defender rows are opponent index 1 in each Opponent array.
	/// </summary>
	public int[] DefenderTroopTypeFinalCounts
	{
		get
		{
			return this.OpponentTroopTypeFinalCounts[1].Array;
		}
	}

	public GroundBattleBattleReportUnitDamages[] DefenderTroopTypeInflictedDamages
	{
		get
		{
			return this.OpponentTroopTypeInflictedDamages[1].Array;
		}
	}

	public int[] DefenderTroopTypeInitCounts
	{
		get
		{
			return this.OpponentTroopTypeInitCounts[1].Array;
		}
	}

	/// <summary>
	/// Indexed by opponent, then by troop type through Array.
	/// </summary>
	public GroundBattleBattleReportUnitCounts[] OpponentTroopTypeInitCounts;

	/// <summary>
	/// Indexed by opponent, then by source troop type, then by target troop type, giving the damage
	/// that source type dealt to that target.
	/// </summary>
	public GroundBattleBattleReportUnitToUnitDamages[] OpponentTroopTypeInflictedDamages;

	public GroundBattleBattleReportUnitCounts[] OpponentTroopTypeFinalCounts;

    /// <summary>
    /// Zero GUID and an empty name are the starting values, for a round where no improvement was
    /// recorded as destroyed.
    /// </summary>
    public GameEntityGUID DestroyedImprovementGUID = GameEntityGUID.Zero;

    public StaticString DestroyedImprovementName = StaticString.Empty;

    public List<GroundBattleBattleReportPopulationCount> DestroyedPopulations = new List<GroundBattleBattleReportPopulationCount>();

	/// <summary>
	/// Only the destroyed improvement's GUID and name go out as attributes. The counts, damages and
	/// populations are handled in SerializeElements.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
        DestroyedImprovementGUID = serializer.SerializeAttribute<GameEntityGUID>("DestroyedImprovementGUID", DestroyedImprovementGUID);
        DestroyedImprovementName = serializer.SerializeAttribute<StaticString>("DestroyedImprovementName", DestroyedImprovementName);
	}

	/// <summary>
	/// Each field is reassigned from the call's result, so whatever the serializer returns replaces
	/// the current value.
	/// </summary>
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.OpponentTroopTypeInitCounts = serializer.SerializeElement<GroundBattleBattleReportUnitCounts>("OpponentTroopTypeInitCounts", this.OpponentTroopTypeInitCounts);
		this.OpponentTroopTypeInflictedDamages = serializer.SerializeElement<GroundBattleBattleReportUnitToUnitDamages>("OpponentTroopTypeInflictedDamages", this.OpponentTroopTypeInflictedDamages);
		this.OpponentTroopTypeFinalCounts = serializer.SerializeElement<GroundBattleBattleReportUnitCounts>("OpponentTroopTypeFinalCounts", this.OpponentTroopTypeFinalCounts);
        this.DestroyedPopulations = serializer.SerializeElement<GroundBattleBattleReportPopulationCount>("DestroyedPopulations", this.DestroyedPopulations);
	}

	/// <summary>
	/// Pack relies on every Opponent array having at least OpponentCount rows of TroopTypeCount
	/// entries. For example, with 2 opponents and 3 troop types it writes 6 Int32 start counts, 18
	/// doubles of damage and 6 Int32 final counts (192 bytes) before the improvement and population
	/// data.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
			{
				writer.Write(this.OpponentTroopTypeInitCounts[i].Array[j]);
			}
		}
		// Damage is widened from float to double for writing; Unpack narrows it back.
		for (int k = 0; k < GroundBattle.OpponentCount; k++)
		{
			for (int l = 0; l < GroundBattle.TroopTypeCount; l++)
			{
				for (int m = 0; m < GroundBattle.TroopTypeCount; m++)
				{
					writer.Write((double)this.OpponentTroopTypeInflictedDamages[k].Array[l].Array[m]);
				}
			}
		}
		for (int n = 0; n < GroundBattle.OpponentCount; n++)
		{
			for (int o = 0; o < GroundBattle.TroopTypeCount; o++)
			{
				writer.Write(this.OpponentTroopTypeFinalCounts[n].Array[o]);
			}
		}

        // The GUID goes out through its explicit conversion to ulong and the name as a
        // length-prefixed string.
        writer.Write((ulong)this.DestroyedImprovementGUID);
        writer.Write((string)this.DestroyedImprovementName);

        // The entry count comes first so that Unpack knows how many affinity and count pairs
        // follow.
        writer.Write(this.DestroyedPopulations.Count);
        for(int i = 0; i < this.DestroyedPopulations.Count; ++i)
        {
            var destroyedPopulation = this.DestroyedPopulations[i];
            writer.Write(destroyedPopulation.Affinity);
            writer.Write(destroyedPopulation.Count);
        }
	}

	/// <summary>
	/// Reads must follow Pack's exact order and types, or every later value is read from the wrong
	/// bytes.
	/// </summary>
	public void Unpack(BinaryReader reader)
	{
		this.OpponentTroopTypeInitCounts = new GroundBattleBattleReportUnitCounts[GroundBattle.OpponentCount];
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			// Elements of a struct array are variables, so setting Array through the indexer
			// changes the stored element in place rather than a copy.
			this.OpponentTroopTypeInitCounts[i].Array = new int[GroundBattle.TroopTypeCount];
			for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
			{
				this.OpponentTroopTypeInitCounts[i].Array[j] = reader.ReadInt32();
			}
		}
		this.OpponentTroopTypeInflictedDamages = new GroundBattleBattleReportUnitToUnitDamages[GroundBattle.OpponentCount];
		for (int k = 0; k < GroundBattle.OpponentCount; k++)
		{
			this.OpponentTroopTypeInflictedDamages[k].Array = new GroundBattleBattleReportUnitDamages[GroundBattle.TroopTypeCount];
			for (int l = 0; l < GroundBattle.TroopTypeCount; l++)
			{
				this.OpponentTroopTypeInflictedDamages[k].Array[l].Array = new float[GroundBattle.TroopTypeCount];
				for (int m = 0; m < GroundBattle.TroopTypeCount; m++)
				{
					// Each stored double is narrowed back to float, which may drop precision it
					// had gained only from the widening.
					this.OpponentTroopTypeInflictedDamages[k].Array[l].Array[m] = (float)reader.ReadDouble();
				}
			}
		}
		this.OpponentTroopTypeFinalCounts = new GroundBattleBattleReportUnitCounts[GroundBattle.OpponentCount];
		for (int n = 0; n < GroundBattle.OpponentCount; n++)
		{
			this.OpponentTroopTypeFinalCounts[n].Array = new int[GroundBattle.TroopTypeCount];
			for (int troopTypeIndex = 0; troopTypeIndex < GroundBattle.TroopTypeCount; troopTypeIndex++)
			{
				this.OpponentTroopTypeFinalCounts[n].Array[troopTypeIndex] = reader.ReadInt32();
			}
		}

        // The GUID and name are rebuilt through their explicit conversions from ulong and string.
        this.DestroyedImprovementGUID = (GameEntityGUID)reader.ReadUInt64();
        this.DestroyedImprovementName = (StaticString)reader.ReadString();

        // The Int32 prefix written by Pack gives the number of population entries to read.
        int count = reader.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            // The object initializer runs left to right, so Affinity is read before Count, which
            // matches the write order.
            this.DestroyedPopulations.Add(new GroundBattleBattleReportPopulationCount {Affinity = reader.ReadString(), Count = reader.ReadInt32()});
        }
	}
}
