/*
 * A snapshot of a ship taking no active part in an encounter. The constructor copies the setup's
 * fields and takes the empire from the ship itself rather than from the setup. It also builds a
 * separate simulation object from the ship's own object. Property reads go to that copy, which
 * Dispose releases.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class EncounterShipInactive : IEncounterShipRequestedData, IDisposable
{
	private SimulationObject simulationObject;

	private bool disposed;

	/// <summary>
	/// Throws ArgumentNullException when the setup has no ship. A null setup itself fails with a
	/// NullReferenceException on its first access.
	/// </summary>
	public EncounterShipInactive(IEncounterShipRequestedData shipSetup)
	{
		if (shipSetup.Ship == null)
		{
			throw new ArgumentNullException("ship");
		}
		this.ShipGUID = shipSetup.ShipGUID;
		this.Ship = shipSetup.Ship;
		this.Empire = this.Ship.Empire;
		this.ShipDesign = shipSetup.ShipDesign;
		this.CamouflagedShipDesignGUID = shipSetup.CamouflagedShipDesignGUID;
		this.GarrisonGUID = shipSetup.GarrisonGUID;
		this.InvolvedInEncounter = shipSetup.InvolvedInEncounter;
		this.ActiveInEncounter = shipSetup.ActiveInEncounter;
		this.Locked = shipSetup.Locked;
		this.IsCamouflaged = shipSetup.IsCamouflaged;
		this.Reinforcement = shipSetup.Reinforcement;
		this.Ranking = shipSetup.Ranking;
		this.IndexInGarrison = shipSetup.IndexInGarrison;
		this.LevelName = shipSetup.LevelName;
		this.BuildSimulationObject(this.Ship.SimulationObject.Name);
	}

	public GameEntityGUID ShipGUID { get; private set; }

	public Ship Ship { get; private set; }

	public Empire Empire { get; private set; }

	public ShipDesign ShipDesign { get; private set; }

	public GameEntityGUID CamouflagedShipDesignGUID { get; private set; }

	public GameEntityGUID GarrisonGUID { get; private set; }

	public bool InvolvedInEncounter { get; private set; }

	public bool ActiveInEncounter { get; private set; }

	public bool Locked { get; private set; }

	public bool IsCamouflaged { get; private set; }

	public bool Reinforcement { get; private set; }

	public int Ranking { get; set; }

	public int IndexInGarrison { get; private set; }

	/// <summary>
	/// Always Alive for this type.
	/// </summary>
	public EncounterEntityStatus Status
	{
		get
		{
			return EncounterEntityStatus.Alive;
		}
	}

	public StaticString LevelName { get; private set; }

	public void Dispose()
	{
		this.Dispose(true);
	}

	/// <summary>
	/// Reads from the duplicated simulation object, not from the ship's own object.
	/// </summary>
	public float GetPropertyValue(StaticString propertyName)
	{
		return this.simulationObject.GetPropertyValue(propertyName);
	}

	/// <summary>
	/// DuplicateFlat creates the copy under the original object's name.
	/// </summary>
	private void BuildSimulationObject(StaticString name)
	{
		this.simulationObject = this.Ship.SimulationObject.DuplicateFlat(name);
	}

	/// <summary>
	/// Disposes the duplicated simulation object only once; later calls return immediately.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.simulationObject.Dispose();
			this.Ship = null;
			this.ShipDesign = null;
			this.disposed = true;
		}
	}
}
