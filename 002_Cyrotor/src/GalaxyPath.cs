/*
 * Holds a route through the galaxy as an ordered array of node positions, with the start at index
 * 0 and the destination last, plus the running total cost of the hops between them. AddMovement
 * extends the path at its end, while MoveToNextPosition and MoveToPosition shorten it from the
 * front. Each of these asks the pathfinding service for hop costs using the stored Data and
 * Settings, so that PathCost follows the remaining route. After shortening, RefreshUsesPortals
 * rescans the remaining hops for a portal transition. Two persistence routes exist: the
 * attribute/element serializer, gated by serialization version, and a binary format whose field
 * order Serialize and Deserialize must keep identical.
 */
using System;
using System.IO;
using System.Text;
using Cyrotor.IO;
using Cyrotor.Serialization;

[SerializationVersion(1u)]
public class GalaxyPath : ISerializable, IBinarySerializable
{
    /// <summary>
    /// Shared by every instance for ToString, so each call clears it before building and copies the
    /// text out before returning.
    /// </summary>
    private static StringBuilder debugStringBuilder = new StringBuilder();

    public NodePosition[] PathPositions { get; private set; }

    /// <summary>
    /// Sum of the hop costs still in PathPositions; NaN after the default constructor until it is
    /// set by deserialization.
    /// </summary>
    public float PathCost { get; private set; }

    public PathfindingRequestSettings Settings { get; private set; }

    public PathfindingData Data { get; private set; }

    /// <summary>
    /// True when any hop of the current path is a portal transition; recomputed after the path is
    /// shortened, but not when AddMovement appends a node.
    /// </summary>
    public bool UsesPortals
    {
        get;
        private set;
    }

    public GalaxyPath()
    {
        this.Settings = default(PathfindingRequestSettings);
        this.Data = new PathfindingData();
        this.PathPositions = null;
        this.PathCost = float.NaN;
    }
    /// <summary>
    /// Data is required because every cost lookup and the binary serializer use it; pathPositions
    /// is stored as the given array reference, not copied.
    /// </summary>
    public GalaxyPath(NodePosition[] pathPositions, float pathCost, PathfindingRequestSettings settings, PathfindingData data, bool usesPortals = false)
    {
        if (data == null)
        {
            throw new ArgumentNullException("data");
        }
        this.Settings = settings;
        this.PathPositions = pathPositions;
        this.PathCost = pathCost;
        this.Data = data;
        this.UsesPortals = usesPortals;
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.PathCost = serializer.SerializeAttribute<float>("PathCost", this.PathCost);
        uint versionNumber = versionProvider.GetVersionNumber();
        // UsesPortals is read and written only for version 1 or later; with older data the
        // property keeps its current value.
        if (versionNumber >= 1u)
        {
            this.UsesPortals = serializer.SerializeAttribute<bool>("UsesPortals", this.UsesPortals);
        }
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.Data = serializer.SerializeElement<PathfindingData>("Data", this.Data);
        this.Settings = serializer.SerializeElement<PathfindingRequestSettings>("Settings", this.Settings);
        this.PathPositions = serializer.SerializeElement<NodePosition>("PathPositions", this.PathPositions);
    }

    public NodePosition Destination
    {
        get
        {
            if (this.PathPositions == null || this.PathPositions.Length == 0)
            {
                return NodePosition.Invalid;
            }
            return this.PathPositions[this.PathPositions.Length - 1];
        }
    }

    public NodePosition Start
    {
        get
        {
            if (this.PathPositions == null || this.PathPositions.Length == 0)
            {
                return NodePosition.Invalid;
            }
            return this.PathPositions[0];
        }
    }

    public NodePosition Next
    {
        get
        {
            // Index 1 is the first step after the current position, so a path of one node has no
            // next step and returns Invalid.
            if (this.PathPositions == null || this.PathPositions.Length <= 1)
            {
                return NodePosition.Invalid;
            }
            return this.PathPositions[1];
        }
    }

    /// <summary>
    /// Appends a node after the current destination and adds the cost of that hop; returns false
    /// and changes nothing when the service reports an infinite cost. Example: [A, B] costing 3
    /// plus a B-to-C hop costing 2 becomes [A, B, C] costing 5.
    /// </summary>
    public bool AddMovement(NodePosition nodePosition, IPathfindingService pathfindingService)
    {
        if (pathfindingService == null)
        {
            throw new ArgumentNullException("pathfindingService");
        }
        Game.AssertNotNull(this.PathPositions);
        // An empty path takes the node as its start with no added cost, since there is no previous
        // node to measure from.
        if (this.PathPositions.Length == 0)
        {
            this.PathPositions = new NodePosition[1];
            this.PathPositions[0] = nodePosition;
            return true;
        }
        NodePosition[] pathPositions = this.PathPositions;
        PathfindingTransitionCost transitionCost = pathfindingService.GetTransitionCost(this.Data, pathPositions[pathPositions.Length - 1], nodePosition, this.Settings);
        float cost = transitionCost.Cost;
        if (float.IsPositiveInfinity(cost))
        {
            return false;
        }
        Game.AssertNotNull(pathPositions);
        // Array.Resize allocates a new array and copies into it, which is why the local is
        // assigned back to PathPositions afterwards.
        Array.Resize<NodePosition>(ref pathPositions, pathPositions.Length + 1);
        pathPositions[pathPositions.Length - 1] = nodePosition;
        this.PathPositions = pathPositions;
        this.PathCost += cost;
        return true;
    }

    public void Deserialize(BinaryReader reader)
    {
        int positionCount = reader.ReadInt32();
        // Rejects negative counts and, on seekable streams, counts larger than the bytes left,
        // before any array is allocated.
        if (positionCount < 0 || (reader.BaseStream.CanSeek && positionCount > reader.BaseStream.Length - reader.BaseStream.Position))
        {
            throw new InvalidDataException("Invalid path position count: " + positionCount);
        }
        this.PathPositions = new NodePosition[positionCount];
        for (int i = 0; i < positionCount; i++)
        {
            this.PathPositions[i] = NodePosition.Deserialize(reader);
        }
        this.UsesPortals = reader.ReadBoolean();
        this.PathCost = reader.ReadSingle();
        this.Settings = PathfindingRequestSettings.Deserialize(reader);
        // Data is filled in place rather than replaced, so it must already exist, as both
        // constructors ensure.
        Game.AssertNotNull(this.Data);
        this.Data.Deserialize(reader);
    }

    public void Serialize(BinaryWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }
        // A null path is written as a count of zero, so reading it back gives an empty array
        // instead of null.
        writer.Write((this.PathPositions != null) ? this.PathPositions.Length : 0);
        if (this.PathPositions != null)
        {
            for (int i = 0; i < this.PathPositions.Length; i++)
            {
                NodePosition.Serialize(writer, this.PathPositions[i]);
            }
        }
        writer.Write(this.UsesPortals);
        writer.Write(this.PathCost);
        PathfindingRequestSettings.Serialize(writer, this.Settings);
        Game.AssertNotNull(this.Data);
        this.Data.Serialize(writer);
    }

    /// <summary>
    /// Drops the first position and subtracts the cost of the first hop, queried again from the
    /// service. Example: [A, B, C] costing 5 with an A-to-B hop costing 3 becomes [B, C] costing 2.
    /// PathCost stays consistent only while the service returns the same costs as when the path was
    /// built.
    /// </summary>
    public void MoveToNextPosition(IPathfindingService pathfindingService)
    {
        if (this.PathPositions.Length < 2)
        {
            return;
        }
        PathfindingTransitionCost transitionCost = pathfindingService.GetTransitionCost(this.Data, this.PathPositions[0], this.PathPositions[1], this.Settings);
        float cost = transitionCost.Cost;
        this.PathCost -= cost;
        NodePosition[] array = new NodePosition[this.PathPositions.Length - 1];
        Array.Copy(this.PathPositions, 1, array, 0, array.Length);
        this.PathPositions = array;
        this.RefreshUsesPortals(pathfindingService);
    }

    /// <summary>
    /// Drops every position before the first later occurrence of nodePosition and subtracts the
    /// hops passed over. Example: [A, B, C, D] moving to C sums A-to-B and B-to-C, matches at index
    /// 2, and keeps 4 - 2 = 2 positions, [C, D].
    /// </summary>
    public void MoveToPosition(NodePosition nodePosition, IPathfindingService pathfindingService)
    {
        if (pathfindingService == null)
        {
            throw new ArgumentNullException("pathfindingService");
        }
        Game.AssertNotNull(this.PathPositions);
        if (this.PathPositions.Length < 2)
        {
            return;
        }
        int targetIndex = -1;
        float removedCost = 0f;
        // The search starts at index 1, so the current start position itself is never a match.
        for (int i = 1; i < this.PathPositions.Length; i++)
        {
            PathfindingTransitionCost transitionCost = pathfindingService.GetTransitionCost(this.Data, this.PathPositions[i - 1], this.PathPositions[i], this.Settings);
            removedCost += transitionCost.Cost;
            if (this.PathPositions[i] == nodePosition)
            {
                targetIndex = i;
                break;
            }
        }
        // Reached when the node is not found after the start; the message carries the node and the
        // empire index from Data.
        if (targetIndex < 0)
        {
            throw new global::Cyrotor.Diagnostics.Exception("[{1}] Can't move to position {0} in path.", new object[]
            {
                nodePosition,
                this.Data.EmpireIndex
            });
        }
        this.PathCost -= removedCost;
        NodePosition[] remainingPositions = new NodePosition[this.PathPositions.Length - targetIndex];
        for (int j = 0; j < remainingPositions.Length; j++)
        {
            remainingPositions[j] = this.PathPositions[j + targetIndex];
        }
        this.PathPositions = remainingPositions;
        this.RefreshUsesPortals(pathfindingService);
    }

    /// <summary>
    /// Scans hops in order and stops at the first portal transition; a path of fewer than two nodes
    /// has no hops and ends with UsesPortals false.
    /// </summary>
    private void RefreshUsesPortals(IPathfindingService pathfindingService)
    {
        this.UsesPortals = false;
        for (int k = 1; k < this.PathPositions.Length; k++)
        {
            PathfindingTransitionCost transitionCost = pathfindingService.GetTransitionCost(this.Data, this.PathPositions[k - 1], this.PathPositions[k], this.Settings);
            if (transitionCost.Method == PathfindingTransitionMethod.Portal)
            {
                this.UsesPortals = true;
                break;
            }
        }
    }

    public override string ToString()
    {
        GalaxyPath.debugStringBuilder.Remove(0, GalaxyPath.debugStringBuilder.Length);
        GalaxyPath.debugStringBuilder.Append("Path: ");
        for (int i = 0; i < this.PathPositions.Length; i++)
        {
            // Only the node index of each position is printed, joined by arrows, as in "Path:
            // 3->7->12".
            GalaxyPath.debugStringBuilder.Append(this.PathPositions[i].NodeIndex);
            if (i < this.PathPositions.Length - 1)
            {
                GalaxyPath.debugStringBuilder.Append("->");
            }
        }
        return GalaxyPath.debugStringBuilder.ToString();
    }
}
