/*
 * Tracks one empire's side in an encounter: its role, state, mode and the garrisons it brings.
 * ParseSetup builds the garrisons from a setup and records the main garrison GUID.
 * AddShipInGarrison and GetMainGarrison depend on that call and yield false or null before it.
 * Setting the state or the mode raises StateChanged or EncounterModeChanged, but only when the
 * value actually changes.
 */
using System;

public class EncounterContender : IDisposable
{
	public event EventHandler<EncounterContenderStateChangedEventArgs> StateChanged;

	public event EventHandler<EncounterContenderModeChangedEventArgs> EncounterModeChanged;

	private EncounterMode encounterMode;

	private GameEntityGUID mainGarrisonGUID;
	
	private bool disposed;

	public EncounterContender(Empire empire, EncounterContenderRole role, EncounterContenderState state, Empire displayedEmpire, OrderJoinEncounter.EncounterContenderJoinData contenderJoinData)
	{
		this.Empire = empire;
		this.State = state;
		this.Role = role;
		this.DisplayedEmpire = displayedEmpire;
		this.ContenderJoinData = contenderJoinData;
	}

	public Empire Empire { get; private set; }

	public Empire DisplayedEmpire { get; private set; }

	public EncounterGroup Group { get; set; }

	public EncounterMode EncounterMode
	{
		get
		{
			return this.encounterMode;
		}
		set
		{
			if (this.encounterMode != value)
			{
				this.encounterMode = value;
				this.OnEncounterModeChanged(this.encounterMode);
			}
		}
	}

	public EncounterContenderRole Role { get; set; }

	public EncounterContenderState State { get; private set; }

	public EncounterGarrison[] Garrisons { get; private set; }

	public OrderJoinEncounter.EncounterContenderJoinData ContenderJoinData { get; private set; }

	/// <summary>
	/// Returns the garrison whose GUID matches the recorded main GUID, and falls back to the first
	/// garrison when none matches. For example, with garrisons A and B and a main GUID matching
	/// neither, A is returned. Returns null when there are no garrisons.
	/// </summary>
	public EncounterGarrison GetMainGarrison()
	{
		if (this.Garrisons != null && this.Garrisons.Length > 0)
		{
			for (int i = 0; i < this.Garrisons.Length; i++)
			{
				if (this.Garrisons[i].GarrisonGUID == this.mainGarrisonGUID)
				{
					return this.Garrisons[i];
				}
			}
			return this.Garrisons[0];
		}
		return null;
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	public void SetState(EncounterContenderState state)
	{
		if (state != this.State)
		{
			this.State = state;
			this.OnStateChanged(state);
		}
	}

	/// <summary>
	/// Routes the ship to the garrison with the same GarrisonGUID. Returns false for a null ship,
	/// for a contender with no garrisons, or for an unknown garrison GUID.
	/// </summary>
	public bool AddShipInGarrison(IEncounterShipRequestedData encounterShip)
	{
		if (encounterShip == null || this.Garrisons == null)
		{
			return false;
		}
		for (int i = 0; i < this.Garrisons.Length; i++)
		{
			if (encounterShip.GarrisonGUID == this.Garrisons[i].GarrisonGUID)
			{
				this.Garrisons[i].AddShip(encounterShip);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A null setup leaves the existing garrisons untouched. Otherwise the array is rebuilt with
	/// one garrison per setup entry, in setup order.
	/// </summary>
	public void ParseSetup(EncounterContenderSetup contenderSetup)
	{
		if (contenderSetup == null)
		{
			return;
		}
		this.mainGarrisonGUID = contenderSetup.MainGarrisonGUID;
		this.Garrisons = new EncounterGarrison[contenderSetup.GarrisonSetups.Count];
		for (int i = 0; i < contenderSetup.GarrisonSetups.Count; i++)
		{
			this.Garrisons[i] = new EncounterGarrison(contenderSetup.GarrisonSetups[i]);
		}
	}

	private void OnStateChanged(EncounterContenderState state)
	{
		if (this.StateChanged != null)
		{
			this.StateChanged(this, new EncounterContenderStateChangedEventArgs(this, state));
		}
	}

	private void OnEncounterModeChanged(EncounterMode mode)
	{
		if (this.EncounterModeChanged != null)
		{
			this.EncounterModeChanged(this, new EncounterContenderModeChangedEventArgs(this, mode));
		}
	}

	/// <summary>
	/// Disposes and drops each garrison. Once the first call has run, later calls do nothing.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.Empire = null;
			this.DisplayedEmpire = null;
			this.Group = null;
			if (this.Garrisons != null)
			{
				for (int i = 0; i < this.Garrisons.Length; i++)
				{
					this.Garrisons[i].Dispose();
					this.Garrisons[i] = null;
				}
				this.Garrisons = null;
			}
			this.disposed = true;
		}
	}
}
