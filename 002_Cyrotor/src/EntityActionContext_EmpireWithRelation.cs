/*
 * Entity context that pairs a minor empire, kept as the base entity, with a major empire. In
 * binary, both empire indexes follow the base GUID. On read, an empire that is already set is
 * kept, and its index is read but not used.
 */
using System;
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class EntityActionContext_EmpireWithRelation : EntityActionContext_IGameEntity
{
	private SimulationObjectWrapper minorRelationSimulation;

	public EntityActionContext_EmpireWithRelation()
	{
	}

	public EntityActionContext_EmpireWithRelation(MajorEmpire majorEmpire, MinorEmpire minorEmpire) : base(minorEmpire)
	{
		this.MinorEmpire = minorEmpire;
		this.MajorEmpire = majorEmpire;
	}

	public MinorEmpire MinorEmpire { get; private set; }

	public MajorEmpire MajorEmpire { get; private set; }

	/// <summary>
	/// Looked up on first access and then cached. SetValues clears this cache.
	/// </summary>
	public SimulationObjectWrapper MinorRelationSimulation
	{
		get
		{
			if (this.minorRelationSimulation == null)
			{
				// The relation is requested from the minor empire's agency and keyed by the major
				// empire, so both empires must be set before the first read.
				DepartmentOfForeignAffairs agency = this.MinorEmpire.GetAgency<DepartmentOfForeignAffairs>();
				this.minorRelationSimulation = agency.GetMinorRelationSimulationWrapper(this.MajorEmpire);
			}
			return this.minorRelationSimulation;
		}
	}

	public void SetValues(MajorEmpire majorEmpire, MinorEmpire minor)
	{
		this.MajorEmpire = majorEmpire;
		this.MinorEmpire = minor;
		base.IGameEntity = minor;
		// Clearing the cache makes the next read fetch the relation for the new pair instead of
		// returning the old one.
		this.minorRelationSimulation = null;
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write(this.MinorEmpire.Index);
		writer.Write(this.MajorEmpire.Index);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		Game game = Services.GetService<IGameService>().Game as Game;
		// Both indexes are always read, even when unused, so the stream stays aligned for whatever
		// is read next.
		int index = reader.ReadInt32();
		if (this.MinorEmpire == null)
		{
			this.MinorEmpire = (game.Empires[index] as MinorEmpire);
		}
		int majorEmpireIndex = reader.ReadInt32();
		if (this.MajorEmpire == null)
		{
			this.MajorEmpire = (game.Empires[majorEmpireIndex] as MajorEmpire);
		}
	}
}
