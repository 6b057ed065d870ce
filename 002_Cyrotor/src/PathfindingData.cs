/*
 * Holds the movement state one pathfinding query runs on: current and maximum movement points, a
 * speed for each method, a portal cost cap, the owning empire index and the node pair of the move
 * in progress. Instances are built from explicit values or from an empire's base values, copied in
 * place, and persisted either as a fixed binary record or as named attributes. The binary writer
 * and reader share one field order, so they must change together.
 */
#region Using Clauses

using System;
using System.IO;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Simulation;
using UnityEngine;



#endregion
// ReSharper disable once CheckNamespace
public class PathfindingData : IBinarySerializable, ISerializable
{
    #region Fields

    /// <summary>
    /// Points left to spend. The manager's portal and wormhole costs are drawn from this value, and
    /// path validation subtracts each step's cost from it.
    /// </summary>
    public float CurrentMovementPoints;

    /// <summary>
    /// Path validation resets CurrentMovementPoints to this value once they drop to zero or below,
    /// and a refill node subtracts it from a step's cost.
    /// </summary>
    public float MaximumMovementPoints;

    /// <summary>
    /// For free movement the cost of a hop is distance divided by this speed. A value at or below
    /// float.Epsilon disables the method.
    /// </summary>
    public float FreeMovementSpeed;

    /// <summary>
    /// For warp links the cost of a hop is distance divided by this speed. A value at or below
    /// float.Epsilon disables the method.
    /// </summary>
    public float WarpSpeed;

    /// <summary>
    /// Divides CurrentMovementPoints, not distance, to price a wormhole hop. A value at or below
    /// float.Epsilon disables the method.
    /// </summary>
    public float WormholeSpeed;

    /// <summary>
    /// Upper bound on a portal hop's cost, applied only when positive.
    /// </summary>
    public float PortalMaximumCost;

    /// <summary>
    /// Index into the game's empire list. A negative value makes the exploration checks treat nodes
    /// and links as revealed.
    /// </summary>
    public int EmpireIndex;

    /// <summary>
    /// The hop from this node to NextNode skips the closed-border checks. An invalid value forbids
    /// free movement onto a root lane whose owner is not friendly.
    /// </summary>
    public NodePosition PreviousNode;

    public NodePosition NextNode;

    #endregion

    #region Constructors and Finalizer

    public PathfindingData()
    {
    }

    /// <summary>
    /// Parameters take warpSpeed before freeMovementSpeed, unlike the field order, so positional
    /// callers must follow this signature.
    /// </summary>
    public PathfindingData(
        float currentMovementPoints,
        float maximumMovementPoints,
        float warpSpeed,
        float freeMovementSpeed,
        float wormholeSpeed,
        float portalMaximumCost,
        int empireIndex,
        NodePosition previousNode,
        NodePosition nextNode)
    {
        CurrentMovementPoints = currentMovementPoints;
        FreeMovementSpeed = freeMovementSpeed;
        MaximumMovementPoints = maximumMovementPoints;
        WarpSpeed = warpSpeed;
        WormholeSpeed = wormholeSpeed;
        PortalMaximumCost = portalMaximumCost;
        EmpireIndex = empireIndex;
        PreviousNode = previousNode;
        NextNode = nextNode;
    }

    /// <summary>
    /// Starts with zero current and maximum movement points and with both nodes invalid, so no move
    /// is in progress.
    /// </summary>
    public PathfindingData(
        float warpSpeed,
        float freeMovementSpeed,
        float wormholeSpeed,
        float portalMaximumCost,
        int empireIndex)
        : this(0, 0, warpSpeed, freeMovementSpeed, wormholeSpeed, portalMaximumCost, empireIndex, NodePosition.Invalid, NodePosition.Invalid)
    {
    }

    /// <summary>
    /// Takes only the empire's base speeds, portal cap and index. Movement points stay at zero.
    /// </summary>
    public PathfindingData(Empire empire)
        : this(empire.BaseWarpSpeed, empire.BaseFreeMovementSpeed, empire.BaseWormholeSpeed, empire.BasePortalMaximumCost, empire.Index)
    {
    }

    #endregion

    #region Methods and Operators

    /// <summary>
    /// Overwrites all nine fields from the source so one scratch instance can be reused. Throws on
    /// null.
    /// </summary>
    public void Copy(PathfindingData pathfindingData)
    {
        if (pathfindingData == null)
        {
            throw new ArgumentNullException("pathfindingData");
        }

        CurrentMovementPoints = pathfindingData.CurrentMovementPoints;
        FreeMovementSpeed = pathfindingData.FreeMovementSpeed;
        MaximumMovementPoints = pathfindingData.MaximumMovementPoints;
        WarpSpeed = pathfindingData.WarpSpeed;
        WormholeSpeed = pathfindingData.WormholeSpeed;
        PortalMaximumCost = pathfindingData.PortalMaximumCost;
        EmpireIndex = pathfindingData.EmpireIndex;
        PreviousNode = pathfindingData.PreviousNode;
        NextNode = pathfindingData.NextNode;
    }

    /// <summary>
    /// Reads in the exact order Serialize writes: six floats, one int, then the two node positions.
    /// </summary>
    public void Deserialize(BinaryReader reader)
    {
        CurrentMovementPoints = reader.ReadSingle();
        FreeMovementSpeed = reader.ReadSingle();
        MaximumMovementPoints = reader.ReadSingle();
        WarpSpeed = reader.ReadSingle();
        WormholeSpeed = reader.ReadSingle();
        PortalMaximumCost = reader.ReadSingle();
        EmpireIndex = reader.ReadInt32();
        PreviousNode = NodePosition.Deserialize(reader);
        NextNode = NodePosition.Deserialize(reader);
    }

    public void Serialize(BinaryWriter writer)
    {
        writer.Write(CurrentMovementPoints);
        writer.Write(FreeMovementSpeed);
        writer.Write(MaximumMovementPoints);
        writer.Write(WarpSpeed);
        writer.Write(WormholeSpeed);
        writer.Write(PortalMaximumCost);
        writer.Write(EmpireIndex);
        NodePosition.Serialize(writer, PreviousNode);
        NodePosition.Serialize(writer, NextNode);
    }

    /// <summary>
    /// Each call both reads and writes: the serializer returns the value to keep for the named
    /// attribute, and that value is assigned back.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.CurrentMovementPoints = serializer.SerializeAttribute<float>(
            "CurrentMovementPoints",
            this.CurrentMovementPoints);
        this.FreeMovementSpeed =
            serializer.SerializeAttribute<float>("FreeMovementSpeed", this.FreeMovementSpeed);
        this.MaximumMovementPoints = serializer.SerializeAttribute<float>(
            "MaximumMovementPoints",
            this.MaximumMovementPoints);
        this.WarpSpeed = serializer.SerializeAttribute<float>("WarpSpeed", this.WarpSpeed);
        this.WormholeSpeed = serializer.SerializeAttribute<float>("WormholeSpeed", this.WormholeSpeed);
        this.PortalMaximumCost = serializer.SerializeAttribute<float>("PortalMaximumCost", this.PortalMaximumCost);
        this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
        this.PreviousNode = serializer.SerializeAttribute<NodePosition>("PreviousNode", this.PreviousNode);
        this.NextNode = serializer.SerializeAttribute<NodePosition>("NextNode", this.NextNode);
    }

    /// <summary>
    /// No child elements are written; all state travels as attributes.
    /// </summary>
    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }

    #endregion
}
