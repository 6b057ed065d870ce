/*
 * Captures one ship's state for an encounter: identity, empire, camouflage and garrison links,
 * involvement and lock flags, flotilla placement and range efficiencies. The full constructor
 * takes a snapshot of these from a live Ship. The parameterless constructor plus Unpack restores
 * them from a stream written by Pack, finding the ship by GUID in the entity repository.
 * CurrentFlotillaIndex and PreferredFlotillaIndex track flotilla placement, with -1 meaning no
 * preferred flotilla. LockedInFlotilla ties the two together and raises LockedInFlotillaChanged.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.IO;

public class EncounterShipSetup : IEncounterShipRequestedData, IDisposable
{
    private bool disposed;

    /// <summary>
    /// Kept in step with PreferredFlotillaIndex: true exactly when a preferred index other than -1
    /// is set through the constructor or LockedInFlotilla.
    /// </summary>
    private bool lockedInFlotilla;

    /// <summary>
    /// Cached descriptor name; LevelName looks it up again when this is null or empty, as after
    /// Unpack, which never sets it.
    /// </summary>
    private StaticString levelName;

    #region constructors

    /// <summary>
    /// Leaves everything unset; Unpack must be called before any member that reads Ship or
    /// SimulationObject.
    /// </summary>
    public EncounterShipSetup()
    {
    }

    public EncounterShipSetup(Ship ship, bool involvedInEncounter, bool locked, int ranking, int indexInGarrison)
    {
        this.Ship = ship;
        if (this.Ship == null)
        { throw new global::Cyrotor.Diagnostics.Exception("Trying to define a ShipSetupData with an invalid ship."); }
        this.SimulationObject = ship.SimulationObject;
        this.Empire = this.Ship.Empire;
        this.PreferredFlotillaIndex = this.Ship.PreferredFlotillaIndex;
        // A ship that already has a preferred flotilla starts out locked in it; -1 means none.
        if (this.PreferredFlotillaIndex != -1)
        {
            this.lockedInFlotilla = true;
        }
        this.InvolvedInEncounter = involvedInEncounter;
        this.Locked = locked;
        this.IsCamouflaged = this.Ship.IsCamouflaged;
        IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
        Game.AssertNotNull(piratesManagementService);
        ShipDesign camouflagedDesign = piratesManagementService.GetCamouflagedDesign(this.Ship);
        if (camouflagedDesign != null)
        {
            this.CamouflagedShipDesignGUID = camouflagedDesign.GUID;
        }
        else
        {
            // GameEntityGUID.Zero marks "no camouflaged design" here and "no garrison" below.
            this.CamouflagedShipDesignGUID = GameEntityGUID.Zero;
        }
        if (this.Ship.Garrison != null)
        {
            this.GarrisonGUID = this.Ship.Garrison.GUID;
        }
        else
        {
            this.GarrisonGUID = GameEntityGUID.Zero;
        }
        this.ActiveInEncounter = false;
        // Reinforcement is the opposite of Locked: locked ships start as regular participants, and
        // unlocked ships count as reinforcements.
        this.Reinforcement = !this.Locked;
        this.Ranking = ranking;
        this.IndexInGarrison = indexInGarrison;
        this.levelName = this.SimulationObject.GetDescriptorNameFromType(global::Ship.ShipLevelDescriptorType);
        // Runs last because the ship fills the dictionary.
        this.BuildRangeEfficiencies();
    }

    #endregion

    #region events

    public event EventHandler LockedInFlotillaChanged;

    #endregion

    #region IEncounterShipRequestedData

    public GameEntityGUID ShipGUID
    {
        get { return this.Ship.GUID; }
    }

    public Ship Ship { get; private set; }

    public SimulationObject SimulationObject { get; set; }

    public Empire Empire { get; private set; }

    public ShipDesign ShipDesign
    {
        get
        {
            return this.Ship.ShipDesign;
        }
    }

    public GameEntityGUID CamouflagedShipDesignGUID { get; private set; }

    public GameEntityGUID GarrisonGUID { get; private set; }

    public bool InvolvedInEncounter { get; private set; }

    public bool ActiveInEncounter { get; private set; }

    public bool Locked { get; private set; }

    public bool Reinforcement { get; private set; }

    public bool IsCamouflaged { get; private set; }

    public int Ranking { get; set; }

    public int IndexInGarrison { get; private set; }

    public int PreferredFlotillaIndex { get; set; }

    public int CurrentFlotillaIndex { get; set; }

    public bool LockedInFlotilla
    {
        get
        {
            return this.lockedInFlotilla;
        }
        // Locking pins the preferred index to the current one; unlocking clears it to -1. The
        // event fires on every assignment, even when the value does not change.
        set
        {
            this.lockedInFlotilla = value;
            if (this.lockedInFlotilla)
            {
                this.PreferredFlotillaIndex = this.CurrentFlotillaIndex;
            }
            else
            {
                this.PreferredFlotillaIndex = -1;
            }
            this.OnLockedInFlotillaChanged();
        }
    }

    public EncounterEntityStatus Status
    {
        get
        {
            // Always Alive regardless of the ship's state.
            return EncounterEntityStatus.Alive;
        }
    }

    public StaticString LevelName
    {
        get
        {
            if (StaticString.IsNullOrEmpty(this.levelName))
            {
                return this.SimulationObject.GetDescriptorNameFromType(global::Ship.ShipLevelDescriptorType);
            }
            return this.levelName;
        }
        set
        {
            this.levelName = value;
        }
    }

    public Dictionary<StaticString, float> RangeEfficiencies { get; private set; }

    public void Dispose()
    {
        this.Dispose(true);
    }

    public float GetPropertyValue(StaticString propertyName)
    {
        return this.SimulationObject.GetPropertyValue(propertyName);
    }

    public void OnShipAddedInFlotilla(int flotillaIndex, bool forceLockedInFlotilla = false)
    {
        // The current index is set before the optional forced lock, so the lock copies the new
        // flotilla index into PreferredFlotillaIndex.
        this.CurrentFlotillaIndex = flotillaIndex;
        if (forceLockedInFlotilla)
        {
            this.LockedInFlotilla = true;
        }
        this.SetActiveInEncounter(true);
    }

    /// <summary>
    /// Returns true only when the flag actually changed. Locked ships cannot be involved or
    /// released, e.g. InvolveInEncounter(true) on an unlocked, uninvolved ship sets the flag and
    /// returns true, but a locked one gets false.
    /// </summary>
    public bool InvolveInEncounter(bool involveInEncounter)
    {
        if (involveInEncounter == this.InvolvedInEncounter)
        {
            return false;
        }
        if (involveInEncounter)
        {
            if (!this.Locked)
            {
                this.InvolvedInEncounter = involveInEncounter;
                return true;
            }
        }
        else if (!this.Locked)
        {
            this.InvolvedInEncounter = involveInEncounter;
            return true;
        }
        return false;
    }

    public void SetActiveInEncounter(bool activeInEncounter)
    {
        this.ActiveInEncounter = activeInEncounter;
    }

    /// <summary>
    /// Writes three GUIDs as ulongs, then five bools, two ints, one bool and two ints. Unpack reads
    /// them in exactly this order and these types.
    /// </summary>
    public void Pack(BinaryWriter writer)
    {
        writer.Write((ulong)this.Ship.GUID);
        writer.Write((ulong)this.CamouflagedShipDesignGUID);
        writer.Write((ulong)this.GarrisonGUID);
        writer.Write(this.InvolvedInEncounter);
        writer.Write(this.ActiveInEncounter);
        writer.Write(this.Locked);
        writer.Write(this.IsCamouflaged);
        writer.Write(this.Reinforcement);
        writer.Write(this.Ranking);
        writer.Write(this.IndexInGarrison);
        writer.Write(this.lockedInFlotilla);
        writer.Write(this.PreferredFlotillaIndex);
        writer.Write(this.CurrentFlotillaIndex);
    }

    /// <summary>
    /// Returns false when the ship GUID does not resolve, but every remaining field is still read
    /// so the stream stays aligned for the next setup.
    /// </summary>
    public bool Unpack(BinaryReader reader, IGameEntityRepositoryService gameEntityRepositoryService)
    {
        bool result = true;
        GameEntityGUID guid = (GameEntityGUID)reader.ReadUInt64();
        this.Ship = GetShipFromGUID(gameEntityRepositoryService, guid);
        if (this.Ship == null)
        {
            Encounter.LogWarning("The ship #{0} cannot be found.", new object[]
            {
                guid
            });
            result = false;
        }
        else
        {
            // An existing SimulationObject is kept, and only a missing one is taken from the
            // resolved ship.
            if (this.SimulationObject == null)
            {
                this.SimulationObject = this.Ship.SimulationObject;
            }
            this.BuildRangeEfficiencies();
        }
        this.CamouflagedShipDesignGUID = (GameEntityGUID)reader.ReadUInt64();
        this.GarrisonGUID = (GameEntityGUID)reader.ReadUInt64();
        this.InvolvedInEncounter = reader.ReadBoolean();
        this.ActiveInEncounter = reader.ReadBoolean();
        this.Locked = reader.ReadBoolean();
        this.IsCamouflaged = reader.ReadBoolean();
        this.Reinforcement = reader.ReadBoolean();
        this.Ranking = reader.ReadInt32();
        this.IndexInGarrison = reader.ReadInt32();
        this.lockedInFlotilla = reader.ReadBoolean();
        this.PreferredFlotillaIndex = reader.ReadInt32();
        this.CurrentFlotillaIndex = reader.ReadInt32();
        return result;
    }

    #endregion

    #region protected and private functions

    protected virtual void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }
        if (disposing)
        {
            this.Ship = null;
            if (this.RangeEfficiencies != null)
            {
                this.RangeEfficiencies.Clear();
                this.RangeEfficiencies = null;
            }
            this.disposed = true;
        }
    }

    private static Ship GetShipFromGUID(IGameEntityRepositoryService gameEntityRepositoryService, GameEntityGUID shipGUID)
    {
        IGameEntity gameEntity = null;
        if (!gameEntityRepositoryService.TryGetValue(shipGUID, out gameEntity))
        {
            return null;
        }
        // Returns null both when the GUID is unknown and when the entity found is not a Ship.
        return gameEntity as Ship;
    }

    private void OnLockedInFlotillaChanged()
    {
        if (this.LockedInFlotillaChanged != null)
        {
            // Raised with null event data; handlers identify the setup through the sender.
            this.LockedInFlotillaChanged(this, null);
        }
    }

    private void BuildRangeEfficiencies()
    {
        // A fresh dictionary is created on each call, so a rebuild after Unpack replaces rather
        // than merges earlier efficiencies.
        this.RangeEfficiencies = new Dictionary<StaticString, float>();
        this.Ship.ComputeRangeEfficiencies(this.RangeEfficiencies);
    }

    #endregion
}
