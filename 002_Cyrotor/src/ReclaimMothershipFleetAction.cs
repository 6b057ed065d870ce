/*
 * Reclaims a wrecked mothership for a fleet's empire over several turns, then turns the wreck back
 * into a live mothership fleet. At start the server picks the newest mothership design, adds the
 * retrofit costs to the action's costs and reserves the GUID of the fleet to be created. The
 * client counts elapsed turns, and when one turn or fewer remains the server posts a termination
 * order. Load and Release pair an increment and a decrement of the chosen design's usage count.
 * ClientTerminate binds that design to the wreck's mothership and places it in a new fleet at the
 * wreck's node.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

#endregion

public class ReclaimMothershipFleetAction : FleetAction
{
    #region Fields
    private ShipDesign shipDesign;
    #endregion

    #region Constructors and Finalizers
    public ReclaimMothershipFleetAction(ulong entityActionID, ReclaimMothershipFleetActionDefinition definition, Fleet initiator, EntityActionContext_WreckedMothership context) : base(entityActionID, definition, initiator, context)
    {
    }

    protected ReclaimMothershipFleetAction()
    {
    }
    #endregion

    #region Properties
    /// <summary>
    /// Raised by one on each client end turn and saved as an element, so progress is kept across
    /// save and load.
    /// </summary>
    public int ElapsedTurns { get; private set; }

    /// <summary>
    /// The duration is read from the definition for the fleet's empire on every call. For example,
    /// a duration of 5 with 3 elapsed turns gives 2.
    /// </summary>
    public int RemainingTurns
    {
        get
        {
            return this.ReclaimMothershipFleetActionDefinition.GetDuration(this.Fleet.Empire) - this.ElapsedTurns;
        }
    }

    public EntityActionContext_WreckedMothership Context_WreckedMothership
    {
        get
        {
            return this.Context as EntityActionContext_WreckedMothership;
        }
    }

    public ReclaimMothershipFleetActionDefinition ReclaimMothershipFleetActionDefinition
    {
        get
        {
            return this.Definition as ReclaimMothershipFleetActionDefinition;
        }
    }
    #endregion

    #region IEntityAction Members
    /// <summary>
    /// Reserved in ServerInitialize and used in ClientTerminate as the GUID of the created fleet.
    /// It is written both as an attribute and in the binary serialization.
    /// </summary>
    public GameEntityGUID MothershipFleetGUID { get; set; }
    private GameEntityGUID NewShipDesignGUID { get; set; }

    public override bool SkipSerialization
    {
        get
        {
            return false;
        }
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.MothershipFleetGUID = serializer.SerializeAttribute("MothershipFleetGUID", this.MothershipFleetGUID);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.ElapsedTurns = serializer.SerializeElement("ElapsedTurns", this.ElapsedTurns);
        this.NewShipDesignGUID = serializer.SerializeElement("NewShipDesignGUID", this.NewShipDesignGUID);
    }

    public override bool Load()
    {
        if (!base.Load())
        {
            return false;
        }

        // Caching shipDesign
        IShipDesignRepositoryService shipDesignRepositoryService = Services.GetService<IShipDesignRepositoryService>();
        Game.AssertNotNull(shipDesignRepositoryService);

        // If the saved design GUID no longer resolves, the newest mothership design replaces it
        // and the GUID is updated to match, so the stored GUID and the cached design agree.
        if (!shipDesignRepositoryService.TryGetValue(this.NewShipDesignGUID, out this.shipDesign))
        {
            Game.LogWarning("Failed to retrieve ShipDesign #{0}. Fetching a new one.", this.NewShipDesignGUID);
            this.shipDesign = Mothership.GetLatestMothershipShipDesign(this.Fleet.Empire);
            Game.AssertNotNull(this.shipDesign);
            this.NewShipDesignGUID = this.shipDesign.GUID;
        }

        // Each successful Load adds one use of the design and Release removes it, so the two calls
        // must stay paired.
        this.shipDesign.UsageCount++;
        return true;
    }

    public override void Release()
    {
        if (this.shipDesign != null)
        {
            this.shipDesign.UsageCount--;
            this.shipDesign = null;
        }

        base.Release();
    }

    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
        // Deserialize reads the two GUIDs back in this same order: the design first, then the
        // fleet.
        writer.Write((ulong)this.NewShipDesignGUID);
        writer.Write((ulong)this.MothershipFleetGUID);
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        this.NewShipDesignGUID = (GameEntityGUID)reader.ReadUInt64();
        this.MothershipFleetGUID = (GameEntityGUID)reader.ReadUInt64();
    }

    public override bool ServerInitialize()
    {
        if (!base.ServerInitialize())
        {
            return false;
        }

        // Fetch latest AKA "best" mothership hull.
        ShipDesign newShipDesign = Mothership.GetLatestMothershipShipDesign(this.Fleet.Empire);
        Game.AssertNotNull(newShipDesign);
        this.NewShipDesignGUID = newShipDesign.GUID;

        // Compute composition costs of refitting mothership and we assume those are the same costs
        // of recomposing the wrecked mothership to the same ship design.
        List<EntityActionComputedCost> costs = new List<EntityActionComputedCost>(this.computedCosts);
        Mothership wreckedMothership = this.Context_WreckedMothership.WreckedMothership.Mothership;
        List<RetrofitCost> retrofitCosts = DepartmentOfTheTreasury.GetRetrofitCosts(this.Fleet.Empire, wreckedMothership, newShipDesign);
        for (int i = 0; i < retrofitCosts.Count; i++)
        {
            costs.Add(new EntityActionComputedCost(retrofitCosts[i].ResourceName, retrofitCosts[i].Value));
        }

        this.computedCosts = costs.ToArray();

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);

        // If the generated GUID is invalid, initialization returns false, so there is no pending
        // action without a fleet GUID for ClientTerminate.
        this.MothershipFleetGUID = gameEntityRepositoryService.GenerateGUID();
        if ( !this.MothershipFleetGUID.IsValid)
        {
            Game.LogError("GUID generation failed.");
            return false;
        }

        return true;
    }

    public override void ServerEndTurn()
    {
        base.ServerEndTurn();

        // For example, with a duration of 5, RemainingTurns is 1 after four client end turns. The
        // action then switches to waiting for a termination signal and posts the orders. Any value
        // at or below 1 triggers this, so turns that run past the duration still end it.
        if (this.RemainingTurns <= 1)
        {
            // imitate an infinite action
            this.SetAsWaitingForTerminationSignal();

            if (!this.MothershipFleetGUID.IsValid)
            {
                // To mitigate certain desync / faulty game states.
                Order fixOrder = new OrderFixReclaimMothershipFleetAction(this.Fleet.Empire.Index, this.Id);
                this.Fleet.Empire.PlayerControllers.Server.PostOrder(fixOrder);
            }

            // Let's terminate.
            Order terminateOrder = new OrderTerminateEntityAction(this.FleetEmpireIndex, this.Id);
            this.Fleet.Empire.PlayerControllers.Server.PostOrder(terminateOrder);
        }
    }

    public override void ClientEndTurn()
    {
        base.ClientEndTurn();
        ++this.ElapsedTurns;
    }

    public override void CancelAction(bool refund = false)
    {
        // The base cancel is called with refund set to true whatever the argument says. Each
        // computed extra cost is then paid again with its value negated, at its original location.
        base.CancelAction(true);
        if (this.computedExtraCosts != null)
        {
            for (int index = 0; index < this.computedExtraCosts.Length; ++index)
            {
                FleetAction.ComputedExtraCost computedExtraCost = this.computedExtraCosts[index];
                FleetAction.ComputedExtraCost cost = new FleetAction.ComputedExtraCost(computedExtraCost.ResourceName, -computedExtraCost.Value, computedExtraCost.Location);
                this.FleetActionDefinition.TryPayExtraCost(this.Fleet, cost, null);
            }
        }
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();
        this.Context_WreckedMothership.WreckedMothership.MarkAsInProgress();
        // The fleet is told the reclaim has begun, with Game.Time as the start time and Game.Time
        // + 5 as the end time.
        this.Fleet.OnMothershipReclaimStarted(this.Context_WreckedMothership.WreckedMothership, Game.Time, Game.Time + 5);
    }

    protected override void ClientFinalize()
    {
        this.Context_WreckedMothership.WreckedMothership.MarkAsNoLongerInProgress();
        base.ClientFinalize();
    }

    protected override void ClientTerminate()
    {
        WreckedMothership wreckedMothership = this.Context_WreckedMothership.WreckedMothership;
        Game.AssertNotNull(wreckedMothership);

        // The wreck is marked completed before the design lookup, so it stays completed even when
        // the lookup fails and no fleet is created.
        wreckedMothership.MarkAsCompleted();

        IShipDesignRepositoryService shipDesignRepositoryService = Services.GetService<IShipDesignRepositoryService>();
        Game.AssertNotNull(shipDesignRepositoryService);

        ShipDesign shipDesign;
        if (shipDesignRepositoryService.TryGetValue(this.NewShipDesignGUID, out shipDesign))
        {
            Mothership mothership = wreckedMothership.Mothership;
            Game.AssertNotNull(mothership);

            GameNode gameNode = wreckedMothership.GameNode;
            Game.AssertNotNull(gameNode);

            mothership.BindShipDesign(shipDesign);

            DepartmentOfDefense agency = this.Fleet.Empire.GetAgency<DepartmentOfDefense>();
            Game.AssertNotNull(agency);

            // The new fleet takes the GUID reserved in ServerInitialize and serialized with this
            // action.
            Fleet fleet = agency.CreateFleet(this.MothershipFleetGUID, gameNode.NodePosition, false, null);
            fleet.AddShip(mothership, false);

            gameNode.RemoveWreckedMothership(wreckedMothership);

            mothership.OnMothershipReclaimed(gameNode, this.Fleet.Empire);

            IEventService eventService = Services.GetService<IEventService>();
            eventService.Notify(new EventMothershipReclaimed(this.Fleet.Empire, gameNode, mothership));
            // The index of the empire that wrecked the mothership is reset to -1 once the reclaim
            // event has been sent.
            mothership.EmpireWhichWreckedIndex = -1;
        }
        else
        {
            Game.LogError("Could not retrieve ShipDesign #{0}", this.NewShipDesignGUID);
        }

        base.ClientTerminate();
    }
    #endregion
}
