/*
 * Ties a ground battle to the colonized star system being invaded, from the battle's creation to
 * its end. The constructor records the node and, through the context fleet, the attacker fleet and
 * empire. Those GUIDs and the battle GUID are kept through both attribute and binary
 * serialization. On the server, ServerInitialize allocates the battle GUID and posts an order to
 * create the battle. Load then finds that battle in the ground battle repository, or waits for its
 * Add notification, and subscribes to its finish event, which terminates the action; client
 * initialize and finalize add and remove the in-progress tag on the system.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

#endregion

/// <summary>
///     Defines what must be done when there is a ground battle in a star system
/// </summary>
public class GroundBattleStarSystemAction : StarSystemAction, ISerializable
{
    public static readonly StaticString ActionDefinitionReference = "GroundBattleStarSystemAction";

    private GameEntityGUID nodeGUID;
    private GameEntityGUID groundBattleGUID;
    private GameEntityGUID attackerEmpireGUID;
    /// <summary>
    /// Cached attacker empire. It is not serialized, so after loading it stays null until
    /// AttackerEmpire resolves it from attackerEmpireGUID.
    /// </summary>
    private Empire attackerEmpire;
    private GameEntityGUID attackerFleetGUID;

    private IGroundBattleRepositoryService groundBattleRepositoryService;

    #region Constructors

    /// <summary>
    /// Node and its GUID are always set. The attacker fields are set only when the context GUID
    /// resolves to a Fleet. If the entity is missing or is not a fleet, an error is logged and the
    /// attacker GUIDs keep their default values, and the later battle lookup and creation order use
    /// those values.
    /// </summary>
    public GroundBattleStarSystemAction(ulong entityActionID, GroundBattleStarSystemActionDefinition definition, ColonizedStarSystem initiator, EntityActionContext_GUID context) : base(entityActionID, definition, initiator, context)
    {
        Node = initiator.Node;
        this.nodeGUID = Node.GUID;
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        IGameEntity gameEntity;
        if (gameEntityRepositoryService.TryGetValue(context.GUID, out gameEntity) == false)
        {
            Game.LogError("{0} #{1} could not retrieve entity #{2}", this.GetType(), this.Id, context.GUID);
            return;
        }

        Fleet fleet = gameEntity as Fleet;
        if (fleet == null)
        {
            Game.LogError("context given is not a fleet! GUID : {0}, type : {1}", context.GUID, gameEntity);
            return;
        }

        this.attackerFleetGUID = context.GUID;
        this.attackerEmpireGUID = fleet.Empire.GUID;
        this.attackerEmpire = fleet.Empire;
    }

    /// <summary>
    /// Leaves every field at its default; the serialize methods and Load fill them in.
    /// </summary>
    public GroundBattleStarSystemAction()
    {
    }

    #endregion

    public override bool SkipSerialization
    {
        get { return false; }
    }

    /// <summary>
    /// Each GUID is reassigned from the serializer's return value, so the same lines both write and
    /// restore the four attributes.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.nodeGUID = serializer.SerializeAttribute("NodeGUID", this.nodeGUID);
        this.attackerEmpireGUID = serializer.SerializeAttribute("AttackerEmpireGUID", this.attackerEmpireGUID);
        this.attackerFleetGUID = serializer.SerializeAttribute("AttackerFleetGUID", this.attackerFleetGUID);
        this.groundBattleGUID = serializer.SerializeAttribute("GroundBattleGUID", this.groundBattleGUID);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
    }

    public GameNode Node { get; private set; }

    /// <summary>
    /// Lazy lookup. On the first read after a load the cache is null, so the empire is resolved by
    /// GUID in the entity repository. If that lookup fails, the property returns null and the
    /// lookup is tried again on the next read.
    /// </summary>
    public Empire AttackerEmpire
    {
        get
        {
            if (this.attackerEmpire == null)
            {
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                Game.AssertNotNull(gameEntityRepositoryService);
                IGameEntity gameEntity;
                if (gameEntityRepositoryService.TryGetValue(this.attackerEmpireGUID, out gameEntity))
                {
                    this.attackerEmpire = gameEntity as Empire;
                }
            }

            return this.attackerEmpire;
        }
    }

    public Empire DefenderEmpire
    {
        get { return this.ColonizedStarSystem.Empire; }
    }

    public GroundBattle GroundBattle { get; private set; }

    public GroundBattleStarSystemActionDefinition GroundBattleStarSystemActionDefinition
    {
        get { return this.Definition as GroundBattleStarSystemActionDefinition; }
    }

    /// <summary>
    /// nodeGUID must resolve to a GameNode; otherwise Load logs a warning and fails before any
    /// subscription is made. The repository change event is hooked before TryRetrieveGroundBattle,
    /// so a battle that is added later is still picked up.
    /// </summary>
    public override bool Load()
    {
        if (base.Load() == false)
        {
            return false;
        }

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        GameNode gameNode;
        if (gameEntityRepositoryService.TryGetValue(this.nodeGUID, out gameNode) == false)
        {
            Game.LogWarning("{0} #{1} could not retrieve entity #{2}", this.GetType(), this.Id, this.nodeGUID);
            return false;
        }

        this.groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
        Game.AssertNotNull(this.groundBattleRepositoryService);
        this.groundBattleRepositoryService.GroundBattleRepositoryChange += this.GroundBattleRepositoryService_GroundBattleRepositoryChange;
        this.TryRetrieveGroundBattle();

        this.Node = gameNode;
        Game.AssertNotNull(this.Node);
        this.Node.OnDockedEntitiesCollectionChanged += Node_OnDockedEntitiesCollectionChanged;
        return true;
    }

    /// <summary>
    /// Unhooks each subscription made by Load and TryRetrieveGroundBattle. Each one is
    /// null-guarded, so Release also works after a Load that returned before subscribing.
    /// </summary>
    public override void Release()
    {
        if (this.Node != null)
        {
            this.Node.OnDockedEntitiesCollectionChanged -= this.Node_OnDockedEntitiesCollectionChanged;
            this.Node = null;
        }

        if (this.GroundBattle != null)
        {
            this.GroundBattle.OnGroundBattleFinished -= this.GroundBattle_OnGroundBattleFinished;
        }

        if (this.groundBattleRepositoryService != null)
        {
            this.groundBattleRepositoryService.GroundBattleRepositoryChange -= this.GroundBattleRepositoryService_GroundBattleRepositoryChange;
            this.groundBattleRepositoryService = null;
        }

        base.Release();
    }

    /// <summary>
    /// The binary layout is node, attacker fleet, attacker empire, then battle GUID. Deserialize
    /// reads the same four values in the same order, so both methods must change together.
    /// </summary>
    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
        writer.Write(this.nodeGUID);
        writer.Write(this.attackerFleetGUID);
        writer.Write(this.attackerEmpireGUID);
        writer.Write(this.groundBattleGUID);
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        this.nodeGUID = reader.ReadUInt64();
        this.attackerFleetGUID = reader.ReadUInt64();
        this.attackerEmpireGUID = reader.ReadUInt64();
        this.groundBattleGUID = reader.ReadUInt64();
    }

    /// <summary>
    /// Allocates a fresh GUID for the battle and fails initialization if the repository returns an
    /// invalid one. The battle itself is created by an order posted through the attacker empire's
    /// server player controller. Replay is allowed when the system's AllowGroundBattleReplay
    /// property is above zero: a value of 1 allows it, and 0 does not.
    /// </summary>
    public override bool ServerInitialize()
    {
        if (base.ServerInitialize() == false)
        {
            return false;
        }

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);

        this.groundBattleGUID = gameEntityRepositoryService.GenerateGUID();
        if (this.groundBattleGUID.IsValid == false)
        {
            return false;
        }

        bool allowReplay = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.AllowGroundBattleReplay) > 0;
        OrderCreateGroundBattle createGroundBattle = new OrderCreateGroundBattle(this.groundBattleGUID,
                                                                                 this.ColonizedStarSystem,
                                                                                 this.attackerFleetGUID,
                                                                                 allowReplay);
        this.AttackerEmpire.PlayerControllers.Server.PostOrder(createGroundBattle);
        return true;
    }

    /// <summary>
    ///     Called at the end of the turn
    /// </summary>
    public override void ClientEndTurn()
    {
        base.ClientEndTurn();
    }

    /// <summary>
    /// Tags the defender system with the in-progress descriptor, skipping the add when the tag is
    /// already present so it is not stacked. It then records the current game turn as the attacker
    /// empire's last invasion turn on that system.
    /// </summary>
    protected override void ClientInitialize()
    {
        base.ClientInitialize();

        IDatabase<SimulationDescriptor> descriptors = Databases.GetDatabase<SimulationDescriptor>(false);
        Game.AssertNotNull(descriptors);

        SimulationDescriptor descriptor = null;
        ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystem;
        if (colonizedStarSystem != null)
        {
            if (descriptors.TryGetValue(StarSystemLabel.GroundBattleInProgressTag, out descriptor) && colonizedStarSystem.SimulationObject.Tags.Contains(StarSystemLabel.GroundBattleInProgressTag) == false)
            {
                colonizedStarSystem.SimulationObject.AddDescriptor(descriptor);
            }

            IGameService gameService = Services.GetService<IGameService>();
            Game.AssertNotNull(gameService);
            Game game = gameService.Game as Game;
            Game.AssertNotNull(game);
            colonizedStarSystem.SetEmpireLastInvasionTurn(this.AttackerEmpire.Index, game.Turn);
        }
    }

    /// <summary>
    /// Removes the in-progress descriptor unless the system is missing or destroyed, then runs the
    /// base finalize.
    /// </summary>
    protected override void ClientFinalize()
    {
        IDatabase<SimulationDescriptor> descriptors = Databases.GetDatabase<SimulationDescriptor>(false);
        Game.AssertNotNull(descriptors);

        SimulationDescriptor descriptor = null;
        ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystem;
        if (colonizedStarSystem != null && colonizedStarSystem.Destroyed == false && descriptors.TryGetValue(StarSystemLabel.GroundBattleInProgressTag, out descriptor))
        {
            colonizedStarSystem.SimulationObject.RemoveDescriptor(descriptor);
        }

        base.ClientFinalize();
    }

    /// <summary>
    /// Runs only while no battle is held, so the finish handler is subscribed at most once for the
    /// battle found. With a valid battle GUID the lookup is by GUID. Otherwise the first battle in
    /// the repository whose attacker empire and defender system both match this action is taken.
    /// </summary>
    private void TryRetrieveGroundBattle()
    {
        if (this.GroundBattle == null)
        {
            IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
            if (this.groundBattleGUID.IsValid)
            {
                GroundBattle groundBattle = null;
                Game.AssertNotNull(groundBattleRepositoryService);
                if (groundBattleRepositoryService.TryGetValue(this.groundBattleGUID, out groundBattle))
                {
                    this.GroundBattle = groundBattle;
                }
            }
            else
            {
                // try and find it in the available repo
                foreach (GroundBattle groundBattle in groundBattleRepositoryService)
                {
                    if (groundBattle.AttackerEmpireGUID == this.attackerEmpireGUID && groundBattle.DefenderColonizedStarSystemGUID == this.ColonizedStarSystem.GUID)
                    {
                        this.GroundBattle = groundBattle;
                        break;
                    }
                }
            }

            if (this.GroundBattle != null)
            {
                this.GroundBattle.OnGroundBattleFinished += this.GroundBattle_OnGroundBattleFinished;
            }
        }
    }

    /// <summary>
    /// The ground battle finishing is what ends this action.
    /// </summary>
    private void GroundBattle_OnGroundBattleFinished(GroundBattle groundBattle)
    {
        // terminate the action
        this.TerminateAction();
    }

    private void Node_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        if (e.Action != CollectionChangeAction.Remove)
        {
            return;
        }
    }

    /// <summary>
    /// Retries the lookup only on additions while no battle is held. This covers a battle that the
    /// posted creation order adds to the repository after Load.
    /// </summary>
    private void GroundBattleRepositoryService_GroundBattleRepositoryChange(object sender, GroundBattleRepositoryChangeEventArgs e)
    {
        if (this.GroundBattle == null && e.Action == GroundBattleRepositoryChangeAction.Add)
        {
            this.TryRetrieveGroundBattle();
        }
    }
}
