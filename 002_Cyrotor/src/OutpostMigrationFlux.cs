using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The growth that a colony sends to an outpost: a simulation object under the outpost that stocks
/// the migration growth each turn and counts down the turns before the server sends the stock
/// with an automated ship. Sending a ship takes the stock and restarts the countdown.
/// </summary>
public class OutpostMigrationFlux : SimulationObjectWrapper
{
	private static readonly StaticString ClassOutpostMigrationFlux = "ClassOutpostMigrationFlux";

	private ColonizedStarSystem destination;

	/// <summary>
	/// Used when reading a save; the outpost loads it again with its source.
	/// </summary>
	public OutpostMigrationFlux()
	{
	}

	/// <summary>
	/// A new flux starts its countdown at the outpost's base delay.
	/// </summary>
	public OutpostMigrationFlux(ColonizedStarSystem destination)
		: base("OutpostMigrationFlux#" + destination.GUID)
	{
		SimulationDescriptor descriptor;
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		if (database != null && database.TryGetValue(OutpostMigrationFlux.ClassOutpostMigrationFlux, out descriptor))
		{
			this.AddDescriptor(descriptor, false);
		}
		this.TurnsBeforeAutomatedShipRequest = destination.BaseTurnsBeforeAutomatedShipRequest;
	}

	public ColonizedStarSystem Source { get; private set; }

	public float TurnsBeforeAutomatedShipRequest
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.OutpostMigrationFlux.TurnsBeforeAutomatedShipRequest);
		}
		set
		{
			this.SetPropertyBaseValue(SimulationProperties.OutpostMigrationFlux.TurnsBeforeAutomatedShipRequest, value);
			this.Refresh(false);
		}
	}

	public float SystemOutpostMigrationGrowthStock
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.OutpostMigrationFlux.SystemOutpostMigrationGrowthStock);
		}
		set
		{
			this.SetPropertyBaseValue(SimulationProperties.OutpostMigrationFlux.SystemOutpostMigrationGrowthStock, value);
			this.Refresh(false);
		}
	}

	public float NetSystemOutpostMigrationGrowth
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.OutpostMigrationFlux.NetSystemOutpostMigrationGrowth);
		}
	}

	/// <summary>
	/// The stock when the ship is requested, if the growth stays as it is now.
	/// </summary>
	public float EstimatedSystemOutpostMigrationGrowthStockAtRequest
	{
		get
		{
			return this.SystemOutpostMigrationGrowthStock + this.NetSystemOutpostMigrationGrowth * Math.Max(0f, this.TurnsBeforeAutomatedShipRequest);
		}
	}

	/// <summary>
	/// True while the outpost receives nothing: no source, or the source can't send to it
	/// (siege, blockade, too many incoming ships).
	/// </summary>
	public bool IsDisabled
	{
		get
		{
			return this.destination == null || !this.destination.IsReceivingOutpostMigration;
		}
	}

	/// <summary>
	/// Binds the flux to its source and puts it under the outpost's simulation object.
	/// </summary>
	public void Load(ColonizedStarSystem source, ColonizedStarSystem destination)
	{
		this.Release();
		this.Source = source;
		this.destination = destination;
		destination.AddChild(this);
		this.Refresh(false);
	}

	public void Release()
	{
		if (this.destination != null)
		{
			this.destination.RemoveChild(this);
			this.destination = null;
		}
		this.Source = null;
	}

	/// <summary>
	/// One turn of migration: the growth goes into the stock and the countdown goes down one turn.
	/// </summary>
	public void EndTurn()
	{
		this.SetPropertyBaseValue(SimulationProperties.OutpostMigrationFlux.SystemOutpostMigrationGrowthStock, this.SystemOutpostMigrationGrowthStock + this.NetSystemOutpostMigrationGrowth);
		this.SetPropertyBaseValue(SimulationProperties.OutpostMigrationFlux.TurnsBeforeAutomatedShipRequest, this.GetPropertyBaseValue(SimulationProperties.OutpostMigrationFlux.TurnsBeforeAutomatedShipRequest) - 1f);
		this.Refresh(false);
	}
}
