/*
 * Captures one garrison's side of an encounter: a ship setup for each ship including the hero, the
 * owning empire index, ranking, camouflage and, for fleets, an estimated escape node. The
 * constructor builds this from a live Garrison. Pack stores GUIDs in place of references, and
 * Unpack resolves them back through the game entity repository. SetRanking keeps every ship
 * setup's ranking equal to the garrison's.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using System.IO;

public class EncounterGarrisonSetup : EncounterShipListSetup, IEncounterGarrisonRequestedData
{
    #region Constructor

    public EncounterGarrisonSetup()
    {
    }

    public EncounterGarrisonSetup(Garrison garrison, bool involveShips, bool lockShips, int ranking)
        : this()
    {
        this.Garrison = garrison;
        if (this.Garrison != null)
        {
            this.GarrisonGUID = this.Garrison.GUID;
            this.EmpireIndex = this.Garrison.Empire.Index;

            // Gives each ship setup its position in ShipsIncludingHero order, starting at 0.
            int shipIndex = 0;
            foreach (Ship ship in this.Garrison.ShipsIncludingHero)
            {
                this.ShipSetups.Add(new EncounterShipSetup(ship, involveShips, lockShips, ranking, shipIndex++));
            }
        }
        else
        { 
            // A null garrison yields no ship setups, a zero GUID and empire index -1.
            this.GarrisonGUID = GameEntityGUID.Zero;
            this.EmpireIndex = -1;
        }

        this.Ranking = ranking;
        // Locked ships mark the garrison as not a reinforcement; unlocked ships mark it as one.
        this.Reinforcement = lockShips == false;

        // Only fleets get an escape node and camouflage; other garrisons keep these properties at
        // their default values.
        Fleet fleet = this.Garrison as Fleet;
        if(fleet != null)
        {
            this.EstimatedEscapeNode = EncounterGarrison.GetBestEscapeNodeForFleet(fleet, fleet.Position.GetOrbit());
            // A zero GUID stands for no escape node, and Unpack's lookup then finds no node.
            this.EstimatedEscapeNodeGUID = this.EstimatedEscapeNode != null ? this.EstimatedEscapeNode.GUID : GameEntityGUID.Zero;
            this.IsCamouflaged = fleet.IsCamouflaged;
        }
    }

    #endregion

    #region Properties

    public Garrison Garrison { get; private set; }

    public GameEntityGUID GarrisonGUID { get; private set; }

    public StaticString GarrisonLocalizedName
    {
        get
        {
            if (this.Garrison != null)
            {
                return this.Garrison.LocalizedName;
            }

            // Null when there is no garrison.
            return null;
        }
    }

    public Hero Hero
    {
        get
        {
            // Null when there is no garrison or it has no hero ship.
            if (this.Garrison != null && this.Garrison.HeroShip != null)
            {
                return this.Garrison.HeroShip.Hero;
            }

            return null;
        }
    }

    public GameEntityGUID HeroShipGUID
    {
        get
        {
            if (this.Garrison != null && this.Garrison.HeroShip != null)
            {
                return this.Garrison.HeroShip.GUID;
            }

            return GameEntityGUID.Zero;
        }
    }

    public int EmpireIndex { get; private set; }

    public bool Reinforcement { get; private set; }

    public bool IsCamouflaged { get; private set; }

    public int Ranking { get; private set; }

    public bool FullyLocked
    {
        get
        {
            // An empty list counts as fully locked.
            for (int index = 0; index < this.ShipSetups.Count; index++)
            {
                if (this.ShipSetups[index].Locked == false)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public bool FullyInvolvedInEncounter
    {
        get
        {
            // An empty list counts as fully involved.
            for (int index = 0; index < this.ShipSetups.Count; index++)
            {
                if (this.ShipSetups[index].InvolvedInEncounter == false)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public GameNode EstimatedEscapeNode { get; private set; }

    /// <summary>
    /// Publicly settable, unlike EstimatedEscapeNode; Unpack resolves the node from this GUID.
    /// </summary>
    public GameEntityGUID EstimatedEscapeNodeGUID { get; set; }

    public IEnumerable<IEncounterShipRequestedData> ShipsData
    {
        get
        {
            if (this.ShipSetups != null)
            {
                for (int index = 0; index < this.ShipSetups.Count; index++)
                {
                    yield return this.ShipSetups[index];
                }
            }

            yield break;
        }
    }

    #endregion

    public void SetRanking(int newRanking)
    {
        // Returns early when unchanged; otherwise the new ranking is pushed to every ship setup.
        if (this.Ranking == newRanking)
        {
            return;
        }

        this.Ranking = newRanking;
        for (int index = 0; index < this.ShipSetups.Count; index++)
        {
            this.ShipSetups[index].Ranking = newRanking;
        }
    }

    #region IPackable Members

    public override void Pack(BinaryWriter writer)
    {
        // Field order here must match the read order in Unpack.
        base.Pack(writer);
        writer.Write(this.GarrisonGUID);
        writer.Write(this.EmpireIndex);
        writer.Write(this.Reinforcement);
        writer.Write(this.IsCamouflaged);
        writer.Write(this.Ranking);
        writer.Write(this.EstimatedEscapeNodeGUID);
    }

    public override bool Unpack(BinaryReader reader)
    {
        bool unpacked = true;
        unpacked &= base.Unpack(reader);

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        // If the GUID is not in the repository or the entity is not a Garrison, Garrison ends up
        // null without failing the unpack.
        this.GarrisonGUID = reader.ReadUInt64();
        IGameEntity gameEntity = null;
        if (gameEntityRepositoryService.TryGetValue(this.GarrisonGUID, out gameEntity) == false)
        {
            this.Garrison = null;
        }
        else
        {
            this.Garrison = gameEntity as Garrison;
        }

        this.EmpireIndex = reader.ReadInt32();
        this.Reinforcement = reader.ReadBoolean();
        this.IsCamouflaged = reader.ReadBoolean();
        this.Ranking = reader.ReadInt32();
        this.EstimatedEscapeNodeGUID = reader.ReadUInt64();

        IGameEntity escapeNodeEntity = null;
        // The escape node resolves the same way: a missing entity or one that is not a GameNode
        // leaves it null.
        if (gameEntityRepositoryService.TryGetValue(this.EstimatedEscapeNodeGUID, out escapeNodeEntity) == false)
        {
            this.EstimatedEscapeNode = null;
        }
        else
        {
            this.EstimatedEscapeNode = escapeNodeEntity as GameNode;
        }

        return unpacked;
    }

    #endregion

    #region IDisposable

    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        // Ship setups are disposed before base.Dispose, and both happen only on the disposing
        // path, which is also the only path that sets the disposed flag.
        if (disposing)
        {
            for (int index = 0; index < this.ShipSetups.Count; index++)
            {
                if (this.ShipSetups[index] != null)
                {
                    this.ShipSetups[index].Dispose();
                }
            }

            if (this.Garrison != null)
            {
                this.Garrison = null;
            }

            base.Dispose(disposing);

            this.disposed = true;
        }
    }

    #endregion
}
