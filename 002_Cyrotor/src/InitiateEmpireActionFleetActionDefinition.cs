/*
 * Defines the instant fleet action that starts an empire-local action, named in XML by
 * EmpireLocalActionName, on the node a fleet targets. BuildEntityActionContext wraps a game
 * entity, given directly or as a ulong GUID, in an IGameEntity context. CheckInitiator requires
 * the fleet to orbit a node that no other empire guards. CheckContext applies the same guard rule
 * to the target node, taken from a GameNode or from a Curiosity's node. CheckContender exposes the
 * initiator check for a lone fleet.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor.Xna.Simulation;

[XmlRoot("InitiateEmpireActionFleetAction"), XmlType("InitiateEmpireActionFleetAction")]
public class InitiateEmpireActionFleetActionDefinition : FleetActionDefinition
{
    #region Constructors

    public InitiateEmpireActionFleetActionDefinition()
        : base()
    { }

    #endregion

    #region Properties
    /// <summary>
    /// Set through XmlSerializableActionName during deserialization; the getter and setter there
    /// convert between StaticString and string.
    /// </summary>
    [XmlIgnore]
    public StaticString EmpireLocalActionReference { get; private set; }

    [XmlElement("EmpireLocalActionName")]
    public string XmlSerializableActionName
    {
        get { return this.EmpireLocalActionReference; }
        set { this.EmpireLocalActionReference = value; }
    }

    public override bool IsContextNeeded
    {
        get { return true; }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get { return false; }
    }

    public override bool ActionOverTime
    {
        get { return false; }
    }
    #endregion

    #region methods

    /// <summary>
    /// A ulong that is not found in the repository falls through to the warning and returns null,
    /// as does an empty parameter array.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        if (parameters.Length > 0 && parameters[0] is IGameEntity)
        {
            return new EntityActionContext_IGameEntity(parameters[0] as IGameEntity);
        }
        if (parameters.Length > 0 && parameters[0] is ulong)
        {
            GameEntityGUID entityGUID = (GameEntityGUID)(ulong)parameters[0];
            IGameEntity gameEntity;
            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            if (gameEntityRepositoryService.TryGetValue(entityGUID, out gameEntity))
            {
                return new EntityActionContext_IGameEntity(gameEntity);
            }
        }
        Game.LogWarning("First parameter must be of type IGameEntity");
        return null;
    }

    /// <summary>
    /// Runs only the initiator checks, without collecting failure info, so a fleet can be vetted
    /// before any target is known.
    /// </summary>
    public bool CheckContender(Fleet fleet)
    {
        return this.CheckInitiator(fleet);
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        Fleet fleet = initiator as Fleet;
        if (fleet == null)
        {
            Game.LogError("The initiator is not of type Fleet.");
            return null;
        }
        EntityActionContext_IGameEntity contextIGameEntity = context as EntityActionContext_IGameEntity;
        if (contextIGameEntity == null)
        {
            Game.LogError("The context is not of type EntityActionContext_IGameEntity.");
            return null;
        }

        return new InitiateEmpireActionFleetAction(entityActionID, this, fleet, contextIGameEntity);
    }

    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos))
        {
            return false;
        }
        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);
        // GetOrbit returning null means the fleet is not in orbit, and the action cannot start.
        GameNode currentOrbitNode = fleet.Position.GetOrbit();
        if (currentOrbitNode == null)
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return false;
        }
        // Unguarded nodes (-1) and nodes guarded by the fleet's own empire pass.
        if (((currentOrbitNode.GuardingEmpireIndex != -1) && (currentOrbitNode.GuardingEmpireIndex != fleet.Empire.Index)))
        {
            FailureInfo.Add(FailureFlags.NodeIsBeingGuarded, failureInfos);
            return false;
        }
        return true;
    }

    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckContext(initiator, context, failureInfos))
        {
            return false;
        }

        Fleet initiatorFleet = initiator as Fleet;
        if (initiatorFleet == null)
        {
            // Wrong initiator or context types throw exceptions rather than returning false.
            throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[] { context.GetType() });
        }
        EntityActionContext_IGameEntity contextIGameEntity = context as EntityActionContext_IGameEntity;
        if (contextIGameEntity == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_IGameEntity (type = {0})", new object[] { context.GetType() });
        }

        // Only game nodes and curiosities yield a target node; any other entity type returns false
        // without a failure flag.
        GameNode targetNode = null;
        if (contextIGameEntity.IGameEntity is GameNode)
        {
            targetNode = contextIGameEntity.IGameEntity as GameNode;
        }
        else if (contextIGameEntity.IGameEntity is Curiosity)
        {
            targetNode = (contextIGameEntity.IGameEntity as Curiosity).GetNode();
        }
        if (targetNode == null)
        {
            return false;
        }
        if ((targetNode.GuardingEmpireIndex != -1) && (targetNode.GuardingEmpireIndex != initiatorFleet.Empire.Index))
        {
            FailureInfo.Add(FailureFlags.NodeIsBeingGuarded, failureInfos);
            return false;
        }
        return true;
    }
    #endregion
}
