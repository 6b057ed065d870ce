/*
 * Report instruction describing a weapon getting ready to attack: when preparation starts, how
 * long it lasts, when the hit lands, the target and estimated sub-target it aims at, and a
 * line-of-sight index. The sibling instructions pass 0 to the base constructor, but this one
 * forwards an associated action id. Pack and Unpack mirror each other field by field after the
 * base data.
 */
using System;
using System.IO;
using UnityEngine;

public class EncounterReportInstruction_PrepareAttack : EncounterReportInstruction
{
    #region Constructors

    public EncounterReportInstruction_PrepareAttack()
    {
    }
    public EncounterReportInstruction_PrepareAttack(double startTime, BattleSimulationModule_Weapon weapon, double preparationDuration, IBattleSimulationTarget target, IBattleSimulationEntity estimatedSubTarget, double hitTime, int lineOfSightIndex, uint associatedActionId)
        : base(startTime, associatedActionId)
    {
        // All three entity arguments must be non-null. A null weapon throws ArgumentNullException,
        // and a null target or sub-target throws the framework's diagnostics exception carrying
        // the argument name.
        if (weapon == null)
        {
			throw new ArgumentNullException ("weapon");
        }
        if (target == null)
        {
			throw new Cyrotor.Diagnostics.Exception ("target");
        }
        if (estimatedSubTarget == null)
		{
			throw new Cyrotor.Diagnostics.Exception ("estimatedSubTarget");
        }

        // Only the GUIDs of the entities are kept, so the instruction can be packed without the
        // live objects.
        this.HitTime = hitTime;
        this.PreparationDuration = preparationDuration;
        this.WeaponEncounterGUID = weapon.EncounterEntityGUID;
        this.TargetEncounterGUID = target.EncounterEntityGUID;
        this.EstimatedSubTargetEncounterGUID = estimatedSubTarget.EncounterEntityGUID;
        this.LineOfSightIndex = lineOfSightIndex;
    }

    #endregion

    #region Properties

    public double HitTime { get; private set; }
    public override Cyrotor.StaticString Name { get { return EncounterReportInstruction_PrepareAttack.defaultName; } }
    public double PreparationDuration { get; private set; }
    public GameEntityGUID WeaponEncounterGUID { get; private set; }
    public GameEntityGUID TargetEncounterGUID { get; private set; }
    public GameEntityGUID EstimatedSubTargetEncounterGUID { get; private set; }
    public int LineOfSightIndex { get; private set; }

    #endregion

    // FIELDS
    private static Cyrotor.StaticString defaultName = "PrepareAttack";

    // METHODS
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.HitTime);
        writer.Write(this.PreparationDuration);
        writer.Write((UInt64)this.WeaponEncounterGUID);
        writer.Write((UInt64)this.TargetEncounterGUID);
        writer.Write((UInt64)this.EstimatedSubTargetEncounterGUID);
        writer.Write(this.LineOfSightIndex);
    }
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.HitTime = reader.ReadDouble();
        this.PreparationDuration = reader.ReadDouble();
        this.WeaponEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.TargetEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.EstimatedSubTargetEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.LineOfSightIndex = reader.ReadInt32();
    }
    protected override string DisplayInformation(string offset)
    {
        // The hit time is printed with three integer digits and two decimals, so 12.5 prints as
        // 012.50. The preparation duration and line-of-sight index are not printed.
        return string.Format("{0}: weapon={1} hitTime={2:000.00} target={3} subTarget={4}", new object[] { base.DisplayInformation(offset), this.WeaponEncounterGUID, this.HitTime, this.TargetEncounterGUID, this.EstimatedSubTargetEncounterGUID });
    }
}
