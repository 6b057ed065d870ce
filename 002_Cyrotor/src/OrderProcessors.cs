/*
 * Converts AI order messages into game Order objects, and maps some orders back to the GUID of the
 * entity they concern. Initialize builds a map from authentication path to Order type by scanning
 * every loaded assembly, adds a fixed list of extra paths, and registers dedicated converters for
 * ship design and encounter setup messages. GenerateOrderFromMessage first looks for a dedicated
 * converter for the message's exact runtime type. Otherwise it dispatches on the message kind:
 * generic order messages are built by reflection from their path and parameters, and entity action
 * start and cancel messages are built from game state. A null return means no order could be
 * built.
 */
using Cyrotor;
using Cyrotor.AI.Common;
using Cyrotor.AI.Common.IO.Messages;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor.Xna.Simulation;

public class OrderProcessors
{
    /// <summary>
    /// Set by Initialize. The ship design and cancel converters index its Empires by the message's
    /// EmpireIndex.
    /// </summary>
    private Cyrotor.WeakReference<Game> game = null;
    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so each path may appear only once across the
    /// assembly scan and the explicit list below.
    /// </summary>
    private Dictionary<string, Type> orderTypesByAuthenticationPath = new Dictionary<string, Type>();
    /// <summary>
    /// Keyed by exact runtime type, so a subclass of a registered message type does not match and
    /// falls through to the general dispatch.
    /// </summary>
    private Dictionary<Type, Func<Cyrotor.AI.Common.IO.Messages.BaseOrderMessage, Cyrotor.Unity.Game.Orders.Order>> specificOrderConverterPerMessageType = new Dictionary<Type, Func<Cyrotor.AI.Common.IO.Messages.BaseOrderMessage, Cyrotor.Unity.Game.Orders.Order>>();

    #region Public Methods

    public void Initialize(Game game)
    {
        this.game = new Cyrotor.WeakReference<Game>(game);

        Type typeofOrder = typeof(Order);
        Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
        foreach (Assembly assembly in assemblies)
        {
            foreach (Type assemblyType in assembly.GetTypes())
            {
                // Any concrete type assignable to Order is a candidate, but only types that
                // declare a public static AuthenticationPath field are registered.
                if (typeofOrder.IsAssignableFrom(assemblyType) && !assemblyType.IsAbstract)
                {
                    FieldInfo fieldInfo = assemblyType.GetField("AuthenticationPath", BindingFlags.Static | BindingFlags.Public);
                    if (fieldInfo != null)
                    {
                        // The field is static, so it is read with a null instance, and its
                        // StaticString value is used as the string key.
                        Cyrotor.StaticString authenticationPath = (fieldInfo.GetValue(null) as Cyrotor.StaticString);
                        this.orderTypesByAuthenticationPath.Add(authenticationPath, assemblyType);
                    }
                }
            }
        }

        // specific treatments.
        this.orderTypesByAuthenticationPath.Add("GameClient/OrderChangeDiplomaticContractState", typeof(OrderChangeDiplomaticContractState));
        // These types are mapped by hand to fixed paths, next to those found by the scan.
        this.orderTypesByAuthenticationPath.Add("GameClient/OrderDiplomaticContractAIEvaluation", typeof(OrderDiplomaticContractAIEvaluation));
        this.orderTypesByAuthenticationPath.Add("GameClient/OrderUpdateAIDiplomacyTermFeedback", typeof(OrderUpdateAIDiplomacyTermFeedback));

        this.orderTypesByAuthenticationPath.Add("GameClient/OrderGroundBattleSelectAttackerStrategy", typeof(OrderGroundBattleSelectAttackerStrategy));
        this.orderTypesByAuthenticationPath.Add("GameClient/OrderGroundBattleSelectDefenderStrategy", typeof(OrderGroundBattleSelectDefenderStrategy));

        this.orderTypesByAuthenticationPath.Add("GameClient/OrderProposeForceTruce", typeof(OrderProposeForceTruce));
        this.orderTypesByAuthenticationPath.Add("GameClient/OrderAnswerForceTruce", typeof(OrderAnswerForceTruce));

        this.orderTypesByAuthenticationPath.Add("GameServer/OrderForceQuestCompletion", typeof(OrderForceQuestCompletion));

        this.orderTypesByAuthenticationPath.Add("GameClient/OrderStartContextualDiplomaticExchange", typeof(OrderStartContextualDiplomaticExchange));
        this.orderTypesByAuthenticationPath.Add("GameClient/OrderRespondToContextualDiplomaticExchange", typeof(OrderRespondToContextualDiplomaticExchange));

        this.orderTypesByAuthenticationPath.Add("GameClient/OrderCreateCoordinationRequest", typeof(OrderCreateCoordinationRequest));
        this.orderTypesByAuthenticationPath.Add("GameClient/OrderUpdateCoordinationRequest", typeof(OrderUpdateCoordinationRequest));
        this.orderTypesByAuthenticationPath.Add("GameClient/OrderRemoveCoordinationRequest", typeof(OrderRemoveCoordinationRequest));

        this.orderTypesByAuthenticationPath.Add("GameClient/OrderCancelAttackSystemPirateDiplomaticAction", typeof(OrderCancelAttackSystemPirateDiplomaticAction));

        // Both converters are bound to this instance and take the message as a BaseOrderMessage,
        // casting it back themselves.
        this.specificOrderConverterPerMessageType.Add(typeof(OrderCreateShipDesignMessage), this.ProcessCreateShipDesignMessage);
        this.specificOrderConverterPerMessageType.Add(typeof(OrderSubmitEncounterContenderSetupMessage), this.ProcessOrderSubmitEncounterContenderSetupMessage);
    }

    /// <summary>
    /// Only the path map is cleared; the converter map and the game reference keep their contents.
    /// </summary>
    public void Release()
    {
        this.orderTypesByAuthenticationPath.Clear();
    }

    public Cyrotor.Unity.Game.Orders.Order GenerateOrderFromMessage(Cyrotor.AI.Common.IO.Messages.BaseOrderMessage actionMessage)
    {
        // The dedicated converter wins over the kind checks below, even for a message that is also
        // an OrderMessage or an entity action message.
        if (this.specificOrderConverterPerMessageType.ContainsKey(actionMessage.GetType()))
        {
            return this.specificOrderConverterPerMessageType[actionMessage.GetType()](actionMessage);
        }

        if (actionMessage is OrderMessage)
        {
            return OrderFromOrderMessage(actionMessage as OrderMessage);
        }
        else if (actionMessage is StartEntityActionMessage)
        {
            return OrderFromEntityActionMessage(actionMessage as StartEntityActionMessage);
        }
        else if (actionMessage is CancelEntityActionMessage)
        {
            return OrderFromCancelEntityActionMessage(actionMessage as CancelEntityActionMessage);
        }

        // Reached for any other message kind.
        return null;
    }

    /// <summary>
    /// Returns the entity GUID carried by six order types, taking the first cast that succeeds. Any
    /// other order, including null, gives 0.
    /// </summary>
    public ulong FindAnsweredGuidFor(Cyrotor.Unity.Game.Orders.Order order)
    {
        OrderQueueResearch orderQueueResearch = order as OrderQueueResearch;
        if (orderQueueResearch != null)
            return (ulong)orderQueueResearch.ConstructionGameEntityGUID;

        OrderQueueConstruction orderQueueConstruction = order as OrderQueueConstruction;
        if (orderQueueConstruction != null)
            return (ulong)orderQueueConstruction.ConstructionGameEntityGUID;

        OrderQueuePlanetCuriosityExpedition orderQueuePlanetCuriosityExpedition = order as OrderQueuePlanetCuriosityExpedition;
        if (orderQueuePlanetCuriosityExpedition != null)
            return (ulong)orderQueuePlanetCuriosityExpedition.ConstructionGameEntityGUID;

        OrderCreateRecipe orderCreateRecipe = order as OrderCreateRecipe;
        if (orderCreateRecipe != null)
            return (ulong)orderCreateRecipe.RecipeGUID;

        OrderQueuePlanetColonizationConstruction orderQueuePlanetColonizationConstruction = order as OrderQueuePlanetColonizationConstruction;
        if (orderQueuePlanetColonizationConstruction != null)
            return (ulong)orderQueuePlanetColonizationConstruction.ConstructionGameEntityGUID;

        OrderActivateLaw orderActivateLaw = order as OrderActivateLaw;
        if (orderActivateLaw != null)
            return (ulong)orderActivateLaw.LawGUID;

        return 0;
    }

    #endregion

    #region Private Methods

    private Cyrotor.Unity.Game.Orders.Order OrderFromOrderMessage(OrderMessage orderMessage)
    {
        Type orderType;
        // The message's OrderAuthenticationPath must match a path registered in Initialize; an
        // unknown path is logged and gives null.
        if (this.orderTypesByAuthenticationPath.TryGetValue(orderMessage.OrderAuthenticationPath, out orderType) == false)
        {
            Diagnostics.LogError(Diagnostics.Flags.AI, "Can't found order type from authentication path {0}.", orderMessage.OrderAuthenticationPath);
            return null;
        }

        try
        {
            // Activator picks the public or non-public constructor whose signature fits the
            // runtime types of Parameters. A missing constructor, or an exception thrown inside
            // it, is logged and turns into a null order.
            return Activator.CreateInstance(orderType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, orderMessage.Parameters, null) as Cyrotor.Unity.Game.Orders.Order;
        }
        catch (Exception ex)
        {
            Diagnostics.LogException(Diagnostics.Flags.AI, ex);
        }

        return null;
    }

    private Cyrotor.Unity.Game.Orders.Order OrderFromEntityActionMessage(Cyrotor.AI.Common.IO.Messages.StartEntityActionMessage entityActionMessage)
    {
        // An unknown action definition name gives null without logging.
        EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(entityActionMessage.EntityActionDefinitionName);
        if (entityActionDefinition == null)
        {
            return null;
        }

        IGameEntity gameEntity = null;
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        // The initiator has to be a known game entity that implements IEntityActionInitiator;
        // otherwise a warning is logged and null returned.
        if (gameEntityRepositoryService.TryGetValue(entityActionMessage.InitiatorGuid, out gameEntity) == false)
        {
            Diagnostics.LogWarning(Diagnostics.Flags.AI, "Invalid initiator guid. Name={0}", entityActionMessage.EntityActionDefinitionName);
            return null;
        }

        IEntityActionInitiator initiator = gameEntity as IEntityActionInitiator;
        if (initiator == null)
        {
            Diagnostics.LogWarning(Diagnostics.Flags.AI, "Invalid initiator type. Name={0} type={1}", entityActionMessage.EntityActionDefinitionName, gameEntity.GetType());
            return null;
        }

        EntityActionContext context = null;
        // A context is built from the message parameters only when the definition asks for one;
        // otherwise null is passed on.
        if (entityActionDefinition.IsContextNeeded)
        {
            context = entityActionDefinition.BuildEntityActionContext(initiator, entityActionMessage.Parameters);
            if (context == null)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.AI, "Invalid null action context. Name={0}", entityActionMessage.EntityActionDefinitionName);
                return null;
            }
        }

        // The reasons why the action cannot run are collected into a local list that is not used
        // afterwards, so a refused action simply gives null.
        List<FailureInfo> failureInfos = new List<FailureInfo>();
        if (entityActionDefinition.CanBeExecuted(initiator, context, failureInfos) == false)
        {
            return null;
        }

        // The order is issued in the name of the initiator's empire, not an index taken from the
        // message.
        Cyrotor.Unity.Game.Orders.Order order = new OrderEntityAction(initiator.GetEmpire().Index, entityActionDefinition, initiator, context);
        return order;
    }

    private Cyrotor.Unity.Game.Orders.Order ProcessCreateShipDesignMessage(Cyrotor.AI.Common.IO.Messages.BaseOrderMessage actionMessage)
    {
        OrderCreateShipDesignMessage orderCreateShipDesignMessage = actionMessage as OrderCreateShipDesignMessage;
        if (orderCreateShipDesignMessage == null)
            return null;

        // The design is built as a temporary object on the proposing empire's defence agency. A
        // missing agency, database, hull or role gives null before anything is created.
        Empire empire = this.game.Target.Empires[orderCreateShipDesignMessage.EmpireIndex];
        DepartmentOfDefense department = empire.GetAgency<DepartmentOfDefense>();
        if (department == null)
            return null;

        var hullDefinitionName = orderCreateShipDesignMessage.ShipHull;
        var shipRoleDefinitionName = orderCreateShipDesignMessage.ShipRole;

        IDatabase<HullDefinition> hullDataBase = Databases.GetDatabase<HullDefinition>(false);
        if (hullDataBase == null)
            return null;

        IDatabase<ShipRoleDefinition> shipRoleDefinitionDatabase = Databases.GetDatabase<ShipRoleDefinition>(false);
        if (shipRoleDefinitionDatabase == null)
            return null;

        IDatabase<ModuleDefinition> moduleDefinitionDatabase = Databases.GetDatabase<ModuleDefinition>(false);
        if (moduleDefinitionDatabase == null)
            return null;

        HullDefinition hull;
        if (hullDataBase.TryGetValue(hullDefinitionName, out hull) == false)
            return null;

        ShipRoleDefinition shipRoleDefintion;
        if (shipRoleDefinitionDatabase.TryGetValue(shipRoleDefinitionName, out shipRoleDefintion) == false)
            return null;

        // The temporary design gets a fixed GUID of 1, and its ship is bound to the phantom
        // garrison only while the design is filled in. It is unbound and disposed further down,
        // whether or not the try block throws.
        ShipDesign shipDesign = department.CreateShipDesign((GameEntityGUID)1ul, orderCreateShipDesignMessage.ShipModelID, 0u);
        department.BindShipToPhantomGarrison(shipDesign.Ship);

        // Tags, Hidden and Editable are carried over from the latest design of the same model, if
        // one exists.
        var previousShipDesign = department.GetLatestShipDesignOfModel(orderCreateShipDesignMessage.ShipModelID);
        if (previousShipDesign != null)
        {
            shipDesign.Tags = previousShipDesign.Tags;
            shipDesign.Hidden = previousShipDesign.Hidden;
            shipDesign.Editable = previousShipDesign.Editable;
        }

        Cyrotor.Unity.Game.Orders.Order order = null;
        try
        {
            shipDesign.UserName = orderCreateShipDesignMessage.UserName;
            shipDesign.DefaultName = orderCreateShipDesignMessage.UserName;

            shipDesign.SetHull(hull);
            shipDesign.SetRole(shipRoleDefintion, orderCreateShipDesignMessage.UseDefaultLayout);

            ModuleDefinition moduleDefinition = null;
            bool atLeastOneSlotBinded = false;
            // ModuleBySlot lines up with Layout.Slots: entry i goes to slot i. For example, with
            // ["A", "", "B"] where slot 2 refuses B, only slot 0 is bound, and the order is still
            // created.
            for (int i = 0; i < orderCreateShipDesignMessage.ModuleBySlot.Length; i++)
            {
                if (string.IsNullOrEmpty(orderCreateShipDesignMessage.ModuleBySlot[i]) == false &&
                    moduleDefinitionDatabase.TryGetValue(orderCreateShipDesignMessage.ModuleBySlot[i], out moduleDefinition))
                {
                    if (shipDesign.Layout.Slots[i].Definition.CanModuleBeBound(moduleDefinition, shipDesign.SlotPrerequisitesContext))
                    {
                        shipDesign.Layout.Slots[i].BindModule(moduleDefinition, false);
                        atLeastOneSlotBinded = true;
                    }
                }
            }

            // If no slot got a module, order stays null and the method returns null.
            if (atLeastOneSlotBinded)
            {
                order = new OrderCreateShipDesign(empire.Index, shipDesign, true);
            }
        }
        catch (Exception e)
        {
            Diagnostics.LogException(Diagnostics.Flags.AI, e);
        }

        department.UnbindShipFromPhantomGarrison(shipDesign.Ship);
        shipDesign.Dispose();

        return order;
    }

    private Cyrotor.Unity.Game.Orders.Order ProcessOrderSubmitEncounterContenderSetupMessage(BaseOrderMessage actionMessage)
    {
        // This converter is registered only for OrderSubmitEncounterContenderSetupMessage, so the
        // cast here matches the exact type looked up in GenerateOrderFromMessage.
        OrderSubmitEncounterContenderSetupMessage orderSubmitEncounterGroupSetupMessage = actionMessage as OrderSubmitEncounterContenderSetupMessage;

        IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
        if (encounterRepositoryService == null)
        {
            return null;
        }

        Encounter encounter = null;
        if (encounterRepositoryService.TryGetValue(orderSubmitEncounterGroupSetupMessage.EncounterGuid, out encounter) == false)
        {
            return null;
        }

        // Simple encounters give no setup order.
        if (encounter.IsSimpleEncounter)
        {
            return null;
        }

        EncounterGroup encounterGroup = encounter.GetGroupByEmpireIndex(orderSubmitEncounterGroupSetupMessage.EmpireIndex);

        // The order submits the group's current Setup as found in the encounter; the message
        // supplies only the encounter GUID and empire index.
        return new OrderSubmitEncounterGroupSetup(encounter.GUID, encounterGroup.Index, encounterGroup.Setup, false);
    }

    private Cyrotor.Unity.Game.Orders.Order OrderFromCancelEntityActionMessage(Cyrotor.AI.Common.IO.Messages.CancelEntityActionMessage entityActionMessage)
    {
        // A zero EntityActionGuid is replaced by the Id of the first running action in the
        // empire's labour agency that has the same initiator GUID and definition name. This lookup
        // happens only when both of those are given.
        ulong entityActionId = entityActionMessage.EntityActionGuid;
        if (entityActionId == 0 && entityActionMessage.InitiatorGuid != 0 && string.IsNullOrEmpty(entityActionMessage.EntityActionDefinitionName) == false)
        {
            Empire empire = this.game.Target.Empires[entityActionMessage.EmpireIndex];
            DepartmentOfLabour labour = empire.GetAgency<DepartmentOfLabour>();
            for (int i = 0; i < labour.EntityActions.Count; i++)
            {
                EntityAction entityAction = labour.EntityActions[i];
                if (entityAction.Initiator == null)
                    continue;

                if (entityAction.Initiator.GUID == entityActionMessage.InitiatorGuid &&
                    entityAction.Definition.Name == entityActionMessage.EntityActionDefinitionName)
                {
                    entityActionId = entityAction.Id;
                    break;
                }
            }
        }

        // No GUID given and no matching running action found, so there is nothing to cancel and
        // null is returned.
        if (entityActionId == 0)
        {
            return null;
        }

        Cyrotor.Unity.Game.Orders.Order order = new OrderCancelEntityAction(entityActionMessage.EmpireIndex, entityActionId);
        return order;
    }

    #endregion
}
