/*
 * Tracks one flotilla slot of an encounter play: the ship setups placed in it and their summed
 * command points, which are checked against the flotilla definition's cap and a settable minimum.
 * The constructor resolves the flotilla definition from the play and throws if either the play or
 * that flotilla is missing. AddShip and RemoveShip wrap the base list operations and change
 * CommandPoints only when the base call succeeds, so the total follows the list. Pack writes the
 * play name, index and flags after the base data, and Unpack reads them back in that order,
 * resolving the play again from its database.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class EncounterFlotillaSetup : EncounterShipListSetup, IEncounterFlotillaRequestedData
{
    #region Constructor

    public EncounterFlotillaSetup()
    {
        // Every instance starts with no command points, because the parameterised constructor
        // chains here first.
        this.CommandPoints = 0;
    }

    public EncounterFlotillaSetup(EncounterPlayDefinition playDefinition, int flotillaIndex, bool reinforcement, bool isFlotillaValid)
        : this()
    {
        this.PlayDefinition = playDefinition;
        if (this.PlayDefinition == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The EncounterPlayDefinition is null");
        }

        this.Reinforcement = reinforcement;
        this.FlotillaIndex = flotillaIndex;
        // The lookup uses both the index and the reinforcement flag, so both are assigned before
        // this call.
        this.FlotillaDefinition = playDefinition.GetFlotillaDefinition(this.FlotillaIndex, this.Reinforcement);
        if (this.FlotillaDefinition == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The play '{0}' does not define the flotilla #{1}", playDefinition.Name, flotillaIndex);
        }

        // When this is false, IsSetupValid is always true and CanAddShip refuses every ship.
        this.IsFlotillaValid = isFlotillaValid;
    }

    #endregion

    #region Properties

    public int FlotillaIndex { get; private set; }

    public bool Reinforcement { get; private set; }

    public EncounterFlotillaDefinition FlotillaDefinition { get; private set; }
    
    public EncounterPlayDefinition PlayDefinition { get; private set; }
    
    public bool IsFlotillaValid { get; private set; }

    public bool IsSetupValid
    {
        get
        {
            // Example: on a valid flotilla with CommandPointsMin 4, a total of 3 gives false and 4
            // gives true. An invalid flotilla always counts as a valid setup.
            return this.IsFlotillaValid == false || this.CommandPoints >= this.CommandPointsMin;
        }
    }

    public int BaseCommandPointsMin
    {
        get
        {
            return this.FlotillaDefinition.CommandPointsMin;
        }
    }

    /// <summary>
    /// Starts at 0, not at the definition's minimum, until ResetCommandPointsMin copies
    /// BaseCommandPointsMin into it. CanRemoveShip and IsSetupValid compare against this value.
    /// </summary>
    public int CommandPointsMin { get; set; }

    public int CommandPoints { get; private set; }

    /// <summary>
    /// Yields the ship setups in list order; a null list yields nothing.
    /// </summary>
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

    public override void Clear()
    {
        // Each ship is deactivated while still reachable through ShipSetups, before base.Clear
        // runs; CommandPoints is then set back to zero.
        for (int index = 0; index < this.ShipSetups.Count; index++)
        {
            this.ShipSetups[index].SetActiveInEncounter(false);
        }

        base.Clear();
        this.CommandPoints = 0;
    }

    public void ResetCommandPointsMin()
    {
        this.CommandPointsMin = this.BaseCommandPointsMin;
    }

    public bool CanRemoveShip(EncounterShipSetup ship)
    {
        // Example: with 10 points, a ship worth 3 and a minimum of 8, the result is 7 and removal
        // is refused. The ship's presence in the list is not checked.
        int newCommandPoints = this.CommandPoints - ship.Ship.CommandPoints;
        return newCommandPoints >= this.CommandPointsMin;
    }

    #region IEncounterShipListSetup Members

    public override bool CanAddShip(EncounterShipSetup ship)
    {
        if (this.IsFlotillaValid == false)
        {
            return false;
        }

        bool valid = true;

        // Check CommandPointsMax
        if (this.FlotillaDefinition.CommandPointsMax >= 0)
        {
            // Reached only for a non-negative maximum; a negative maximum means no cap. Example:
            // max 10 and 7 in use leave 3, so a 3-point ship passes and a 4-point ship fails.
            int commandPointsMax = this.FlotillaDefinition.CommandPointsMax;
            int availableCommandPoints = commandPointsMax - this.CommandPoints;
            int shipCommandPoint = ship.Ship.CommandPoints;

            valid = shipCommandPoint <= availableCommandPoints;
        }

        // Check ShipDefinition using the EncounterFlotillaDefinition rules
        if (valid)
        {
            // The definition's ship rules run only if the cap check passed.
            valid = this.FlotillaDefinition.IsShipValid(ship.Ship);
        }

        if (valid == false)
        {
            return false;
        }

        // The base list checks run last, only after both flotilla checks pass.
        return base.CanAddShip(ship);
    }

    public bool AddShip(EncounterShipSetup ship, bool forceLockedInFlotilla)
    {
        // Points are added and the ship is told its flotilla index only when the base add
        // succeeds. CanAddShip is not called here.
        if (base.AddShip(ship))
        {
            int commandPoints = ship.Ship.CommandPoints;
            this.CommandPoints += commandPoints;
            ship.OnShipAddedInFlotilla(this.FlotillaIndex, forceLockedInFlotilla);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Always passes false for the lock flag, so a forced lock needs the two-argument overload.
    /// </summary>
    public override bool AddShip(EncounterShipSetup ship)
    {
        // ATTENTION!!!w To add "locked ship" in the flotilla, please use the method AddShip() with the argument "forceLocked"

        return this.AddShip(ship, false);
    }

    public override bool RemoveShip(EncounterShipSetup shipSetup)
    {
        // Mirrors AddShip: points are subtracted and the ship deactivated only when the base
        // removal succeeds. CanRemoveShip is not consulted.
        if (base.RemoveShip(shipSetup))
        {
            int commandPoints = shipSetup.Ship.CommandPoints;
            this.CommandPoints -= commandPoints;
            shipSetup.SetActiveInEncounter(false);
            return true;
        }

        return false;
    }

    #endregion

    public bool HasExtraModifiersFromEnemyPlay(EncounterPlayDefinition enemyPlay)
    {
        if (this.PlayDefinition == null)
        {
            return false;
        }

        // Tags come from this play resolved against the enemy play. The loop returns true on the
        // first non-null modifier for those tags and false if there is none.
        EncounterPlayStatusTags statusTags = this.PlayDefinition.ResolveStatusTags(enemyPlay);
        foreach (EncounterPlayStatusModifierDefinition modifier in this.FlotillaDefinition.GetModifiersByStatus(statusTags))
        {
            if (modifier != null)
            {
                return true;
            }
        }

        return false;
    }

    #region IPackable Members

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // Without a play an empty name is written, which Unpack treats as a failure.
        writer.Write(this.PlayDefinition != null ? this.PlayDefinition.Name.ToString() : string.Empty);
        writer.Write(this.FlotillaIndex);
        writer.Write(this.Reinforcement);
        writer.Write(this.IsFlotillaValid);
    }

    public override bool Unpack(BinaryReader reader)
    {
        // Reads in Pack's order. A failure is logged and reflected in the result, but reading goes
        // on so every later field is still consumed.
        bool unpacked = true;
        unpacked &= base.Unpack(reader);

        string playDefinitionName = reader.ReadString();
        EncounterPlayDefinition playDefinition = null;
        if (string.IsNullOrEmpty(playDefinitionName))
        {
            unpacked = false;
            Encounter.LogWarning("The EncounterPlayDefinition's name is empty");
        }
        else
        {
            IDatabase<EncounterPlayDefinition> encounterPlayDefinition = Databases.GetDatabase<EncounterPlayDefinition>(false);
            if (encounterPlayDefinition == null)
            {
                unpacked = false;
                Encounter.LogWarning("The EncounterPlayDefinition's database cannot be found");
            }
            else if (encounterPlayDefinition.TryGetValue(playDefinitionName, out playDefinition) == false)
            {
                unpacked = false;
                Encounter.LogWarning("The EncounterPlayDefinition '{0}' cannot be found", playDefinitionName);
            }
        }

        this.PlayDefinition = playDefinition;
        this.FlotillaIndex = reader.ReadInt32();
        this.Reinforcement = reader.ReadBoolean();
        // The flotilla definition is resolved again only when the play was found; otherwise the
        // property keeps its previous value.
        if (this.PlayDefinition != null)
        {
            this.FlotillaDefinition = this.PlayDefinition.GetFlotillaDefinition(this.FlotillaIndex, this.Reinforcement);
            if (this.FlotillaDefinition == null)
            {
                unpacked = false;
                Encounter.LogWarning("The play '{0}' does not define the flotilla #{1}", this.PlayDefinition.Name, this.FlotillaIndex);
            }
        }
        this.IsFlotillaValid = reader.ReadBoolean();

        return unpacked;
    }

    #endregion

    #region IDisposable

    protected override void Dispose(bool disposing)
    {
        // The disposed flag is set only on the disposing path, so a finalizer-style call leaves it
        // unset.
        if (this.disposed)
        {
            return;
        }

        base.Dispose(disposing);

        if (disposing)
        {
            this.PlayDefinition = null;
            this.FlotillaDefinition = null;
            this.disposed = true;
        }
    }

    #endregion
}
