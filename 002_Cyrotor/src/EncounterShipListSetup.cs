/*
 * Holds a list of ship setups with no duplicates and turns it into runtime objects. Callers fill
 * it with AddShip or PopulateFromOtherSetup. BuildEncounterShips then creates, registers and
 * parents active encounter ships, while BuildInactiveEncounterShips only wraps each setup. Pack
 * and Unpack write and read the list as a count followed by each setup's own binary form, so the
 * two must stay in step.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.IO;

public class EncounterShipListSetup : IDisposable
{
    protected bool disposed;

    public EncounterShipListSetup()
    {
        this.ShipSetups = new List<EncounterShipSetup>();
    }


    public List<EncounterShipSetup> ShipSetups
    {
        get;
        private set;
    }

    public virtual void Clear()
    {
        this.ShipSetups.Clear();
    }

    /// <summary>
    /// Duplicates are detected with List.Contains, so a setup counts as present when Equals matches
    /// an entry already in the list.
    /// </summary>
    public virtual bool CanAddShip(EncounterShipSetup shipSetup)
    {
        if (this.ShipSetups.Contains(shipSetup))
        {
            return false;
        }
        return true;
    }

    public virtual bool AddShip(EncounterShipSetup shipSetup)
    {
        if (this.CanAddShip(shipSetup))
        {
            this.ShipSetups.Add(shipSetup);
            return true;
        }
        return false;
    }

    public virtual void PopulateFromOtherSetup(EncounterShipListSetup otherSetup)
    {
        // Setups already in this list are skipped silently because AddShip's result is ignored.
        // The order of the other list is kept.
        for (int i = 0; i < otherSetup.ShipSetups.Count; i++)
        {
            this.AddShip(otherSetup.ShipSetups[i]);
        }
    }

    public virtual bool RemoveShip(EncounterShipSetup shipSetup)
    {
        return this.ShipSetups.Remove(shipSetup);
    }

    /// <summary>
    /// The returned array matches ShipSetups index for index. Each ship is registered in
    /// encounterEntityRepository before its sections are built from that same repository.
    /// </summary>
    public EncounterShip[] BuildEncounterShips(IEncounterEntityRepository encounterEntityRepository, IEncounterEntity parent, GameEntityGUID flotillaGUID, GameEntityGUID groupGUID)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        EncounterShip[] encounterShips = new EncounterShip[this.ShipSetups.Count];
        for (int i = 0; i < this.ShipSetups.Count; i++)
        {
            // The setup's preferred flotilla index is copied back onto the live Ship before the
            // encounter ship is built from this setup.
            this.ShipSetups[i].Ship.PreferredFlotillaIndex = this.ShipSetups[i].PreferredFlotillaIndex;
            EncounterShip encounterShip = new EncounterShip(encounterEntityRepository.GenerateEncounterEntityGUID(), this.ShipSetups[i], parent, flotillaGUID, groupGUID);
            encounterEntityRepository.Register(encounterShip);
            encounterShip.BuildEncounterShipSections(encounterEntityRepository);
            encounterShips[i] = encounterShip;
            // Parenting is optional. With no parent, or a parent lacking a simulation object, the
            // ship is still registered and returned.
            if (parent != null && parent.SimulationObject != null)
            {
                parent.SimulationObject.AddChild(encounterShip);
            }
        }
        return encounterShips;
    }

    /// <summary>
    /// No GUIDs are generated and nothing is registered; each setup is only wrapped, in list order.
    /// </summary>
    public EncounterShipInactive[] BuildInactiveEncounterShips()
    {
        EncounterShipInactive[] inactiveShips = new EncounterShipInactive[this.ShipSetups.Count];
        for (int i = 0; i < this.ShipSetups.Count; i++)
        {
            EncounterShipInactive encounterShipInactive = new EncounterShipInactive(this.ShipSetups[i]);
            inactiveShips[i] = encounterShipInactive;
        }
        return inactiveShips;
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    public virtual void Pack(BinaryWriter writer)
    {
        // The count is written first so Unpack knows how many setups to read.
        writer.Write(this.ShipSetups.Count);
        for (int i = 0; i < this.ShipSetups.Count; i++)
        {
            this.ShipSetups[i].Pack(writer);
        }
    }

    /// <summary>
    /// Returns false if any setup failed to resolve its ship, but that setup is still added and
    /// reading continues. This keeps the stream aligned for later entries.
    /// </summary>
    public virtual bool Unpack(BinaryReader reader)
    {
        bool result = true;
        IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        int shipSetupCount = reader.ReadInt32();
        // The list is recreated only when it is null, as it is after Dispose. Otherwise entries
        // are appended to what is already there.
        if (this.ShipSetups == null)
        {
            this.ShipSetups = new List<EncounterShipSetup>(shipSetupCount);
        }
        for (int i = 0; i < shipSetupCount; i++)
        {
            EncounterShipSetup encounterShipSetup = new EncounterShipSetup();
            result &= encounterShipSetup.Unpack(reader, gameEntityRepositoryService);
            this.ShipSetups.Add(encounterShipSetup);
        }
        return result;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }
        if (disposing)
        {
            if (this.ShipSetups != null)
            {
                this.ShipSetups.Clear();
                this.ShipSetups = null;
            }
            this.disposed = true;
        }
    }
}
