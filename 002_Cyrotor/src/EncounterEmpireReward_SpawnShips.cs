/*
 * Ship-spawn reward. On the server it posts an order that creates a fleet of Amount ships of one
 * design at the encounter orbit's node position, and on the client it does nothing. It serializes
 * like the resource reward: base GUID, then the design name as a string with null sent as empty,
 * then the amount as a 32-bit integer.
 */
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.IO;

public class EncounterEmpireReward_SpawnShips : EncounterEmpireReward
{
    // PROPERTIES
    public Cyrotor.StaticString ShipDesignName { get; private set; }
    public int Amount { get; private set; }

    #region Constructors

    public EncounterEmpireReward_SpawnShips(GameEntityGUID groupEncounterGUID, Cyrotor.StaticString shipDesignName, int amount)
        : base(groupEncounterGUID)
    {
        this.ShipDesignName = shipDesignName;
        this.Amount = amount;
    }

    #endregion

    // METHODS
    public override void ClientApplyReward(Empire empire, Encounter encounter)
    {
    }
    public override void ServerApplyReward(Empire empire, Encounter encounter)
    {
        // create fleet in current orbit with the desired design names
        if (this.Amount > 0)
        {
            // The fleet order takes a map from design name to ship count, and here it holds a
            // single entry; for example, a design with Amount 3 becomes one key mapped to 3.
            var shipDesignNames = new Dictionary<Cyrotor.StaticString, int>();
            shipDesignNames[ShipDesignName] = Amount;
            Order order = new OrderCreateFleetFromShipDesignName(empire.Index, encounter.Orbit.NodePosition, shipDesignNames);
            // The reward does not create ships itself but hands the order to the empire's server
            // player controller.
            empire.PlayerControllers.Server.PostOrder(order);
        }
    }
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        if (this.ShipDesignName != null)
        {
            writer.Write(this.ShipDesignName.ToString());
        }
        else
        {
            writer.Write(string.Empty);
        }
        writer.Write(this.Amount);
    }
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        string s = reader.ReadString();
        // An empty string read back means no design name, which matches the empty string Pack
        // writes for null.
        if (!string.IsNullOrEmpty(s))
        {
            this.ShipDesignName = s;
        }
        else
        {
            this.ShipDesignName = null;
        }
        this.Amount = reader.ReadInt32();
    }
    public override string ToString()
    {
        return string.Format("Group {0} - Ship design {1}: {2}", this.GroupEncounterGUID, this.ShipDesignName, this.Amount);
    }

    #region protected
    protected override void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }
        base.Dispose(disposing);
        if (disposing)
        {
            this.ShipDesignName = null;
        }
    }
    #endregion
}
