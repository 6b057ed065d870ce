/*
 * Defines the empire-local guard action, which an empire starts on a game node through a
 * fleet-initiated action definition. The XML names protect and blockade descriptor references,
 * which the ProtectDescriptors and BlockadeDescriptors properties resolve on access and cache.
 * BuildEntityActionContext turns a node or its GUID, plus an
 * InitiateEmpireActionFleetActionDefinition or its name, into the context that BuildEntityAction
 * needs. CheckContext refuses nodes that any empire already guards, and the static CanBlockadeNode
 * reports whether a node holds a live colony of another empire.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Xna.Simulation;

[XmlRoot("GuardEmpireLocalAction"), XmlType("GuardEmpireLocalAction")]
public class GuardEmpireLocalActionDefinition : EmpireLocalActionDefinition
{
    #region Fields
    /// <summary>
    /// These caches start null and are filled through the ref argument of
    /// GetSimulationDescriptorsFromXmlReferences on first access.
    /// </summary>
    private SimulationDescriptor[] privateProtectDescriptors;
    private SimulationDescriptor[] privateBlockadeDescriptors;

    public static readonly StaticString GuardedGameNodeTag = new StaticString("GuardedGameNode");
    #endregion

    #region Constructors
    public GuardEmpireLocalActionDefinition()
        : base()
    { }
    #endregion

    #region Properties
    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "ProtectSimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableProtectSimulationDescriptorReferences { get; set; }
    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "BlockadeSimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableBlockadeSimulationDescriptorReferences { get; set; }

    [XmlIgnore]
    public SimulationDescriptor[] ProtectDescriptors
    {
        get
        {
            // While the cache is null, each access calls the resolver, which receives the cache by
            // ref; once the cache is set, the cached array is returned directly.
            return this.privateProtectDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableProtectSimulationDescriptorReferences, ref this.privateProtectDescriptors);
        }
    }
    [XmlIgnore]
    public SimulationDescriptor[] BlockadeDescriptors
    {
        get
        {
            return this.privateBlockadeDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableBlockadeSimulationDescriptorReferences, ref this.privateBlockadeDescriptors);
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// The fleet's displayed empire, not its owner, is the side whose colonies do not count.
    /// </summary>
    public static bool CanBlockadeNode(Fleet fleet)
    {
        return CanBlockadeNode(fleet.DisplayedEmpire, fleet.NodePosition);
    }

    /// <summary>
    /// Returns true as soon as one colony at the position is not Lost and belongs to an empire
    /// other than the initiator; if no colony qualifies, it returns false. Example: a node holding
    /// the initiator's own colony and a lost enemy colony gives false.
    /// </summary>
    public static bool CanBlockadeNode(Empire initiator, NodePosition nodePosition)
    {
        // Check if there are other empire systems at the fleet position.

        IColonizedStarSystemRepositoryService colonyRepository = Services.GetService<IColonizedStarSystemRepositoryService>();

        IEnumerable<ColonizedStarSystem> colonies = colonyRepository.GetValues(nodePosition);

        foreach (ColonizedStarSystem colony in colonies)
        {
            if (colony.State != StarSystemState.Lost && colony.Empire != initiator)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Both the context type and the initiator type must match, or a warning is logged and null is
    /// returned.
    /// </summary>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if (!(context is EntityActionContext_InitiatedAction))
        {
            Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_InitiatedAction");
            return null;
        }
        if (!(initiator is Empire))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire");
            return null;
        }

        EntityAction action = new GuardEmpireLocalAction(entityActionID, this, initiator as Empire, context as EntityActionContext_InitiatedAction);

        return action;
    }

    /// <summary>
    /// Needs at least two parameters. The first is a GameNode, or a ulong GUID resolved through the
    /// repository; the second is the initiating action definition or its name. A failed GUID lookup
    /// only asserts, after which the null node makes the method return null.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        if (parameters.Length >= 2)
        {
            GameNode gameNode = null;
            if (parameters[0] is GameNode)
            {
                gameNode = parameters[0] as GameNode;
            }
            if (parameters[0] is ulong)
            {
                GameEntityGUID entityGUID = (GameEntityGUID)(ulong)parameters[0];
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                bool recovered = gameEntityRepositoryService.TryGetValue(entityGUID, out gameNode);
                Game.Assert(recovered, "Could not retrieve entity #{0}", entityGUID);
            }
            if (gameNode == null)
            {
                return null;
            }
            if (parameters[1] is InitiateEmpireActionFleetActionDefinition)
            {
                return new EntityActionContext_InitiatedAction(gameNode, parameters[1] as InitiateEmpireActionFleetActionDefinition);
            }
            // The name is looked up among the registered entity action definitions; a name that
            // resolves to another definition type becomes null after the as cast, which the assert
            // flags.
            if (parameters[1] is string)
            {
                InitiateEmpireActionFleetActionDefinition actionDefinition = (EntityActionDefinition.GetEntityActionDefinition(parameters[1] as string) as InitiateEmpireActionFleetActionDefinition);
                Game.AssertNotNull(actionDefinition);
                return new EntityActionContext_InitiatedAction(gameNode, actionDefinition);
            }
        }

        Game.LogWarning("The given parameters did not allow the function to build the requested context.");
        return null;
    }

    /// <summary>
    /// Any guarding empire makes the node unavailable, including the initiating empire itself.
    /// </summary>
    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos)
    {
        if (!base.CheckContext(initiator, context, failureInfos))
        {
            return false;
        }
        EntityActionContext_GameNode gameNodeContext = context as EntityActionContext_GameNode;
        if (gameNodeContext == null)
        {
            // A context that is not a game-node context throws instead of adding a failure flag.
            throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_StarSystemNode (type = {0})", new object[] { context.GetType() });
        }
        if (gameNodeContext.GameNode.GuardingEmpireIndex != -1)
        {
            FailureInfo.Add(FailureFlags.NodeIsBeingGuarded, failureInfos);
            return false;
        }
        return true;
    }
    #endregion

}
