/*
 * Wraps a galaxy node index as a short in a value type, with -1 meaning invalid. Equality and
 * hashing use only the index, implicit conversions let ints and shorts stand in for positions, and
 * the binary and string helpers write and read the same 16-bit value.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.ComponentModel;
using System.IO;

[TypeConverter(typeof(NodePositionTypeConverter))]
public struct NodePosition : IEquatable<NodePosition>, IStringConvertible<NodePosition>
{
    /// <summary>
    /// IsValid compares against this field's index, -1.
    /// </summary>
    public static NodePosition Invalid = new NodePosition(-1);

    public short NodeIndex;

    public NodePosition(short nodeIndex)
        : this()
    {
        this.NodeIndex = nodeIndex;
    }

    /// <summary>
    /// The cast keeps only the low 16 bits: 40000 becomes -25536, and 65535 becomes -1, the invalid
    /// index.
    /// </summary>
    public NodePosition(int nodeIndex)
        : this()
    {
        this.NodeIndex = (short)nodeIndex;
    }

    public NodePosition(NodePosition position)
        : this()
    {
        this.NodeIndex = position.NodeIndex;
    }

    /// <summary>
    /// Only -1 counts as invalid; other negative indices pass this check.
    /// </summary>
    public bool IsValid
    {
        get { return this.NodeIndex != NodePosition.Invalid.NodeIndex; }
    }

    public static bool operator ==(NodePosition left, NodePosition right)
    {
        return left.NodeIndex == right.NodeIndex;
    }

    public static bool operator !=(NodePosition left, NodePosition right)
    {
        return left.NodeIndex != right.NodeIndex;
    }

    /// <summary>
    /// Reads exactly two bytes, the same width Serialize writes.
    /// </summary>
    public static NodePosition Deserialize(BinaryReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }

        short nodeIndex = reader.ReadInt16();
        return new NodePosition(nodeIndex);
    }

    public static void Serialize(BinaryWriter writer, NodePosition nodePosition)
    {
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }
        
        writer.Write(nodePosition.NodeIndex);
    }

    public static implicit operator NodePosition(int index)
    {
        return new NodePosition(index);
    }

    public static implicit operator NodePosition(short index)
    {
        return new NodePosition(index);
    }

    public static implicit operator int(NodePosition nodePosition)
    {
        return nodePosition.NodeIndex;
    }

    public static implicit operator short(NodePosition nodePosition)
    {
        return nodePosition.NodeIndex;
    }

    public bool Equals(NodePosition other)
    {
        return this.NodeIndex == other.NodeIndex;
    }

    /// <summary>
    /// Null or a boxed value of another type gives false; a boxed NodePosition compares by index.
    /// </summary>
    public override bool Equals(object x)
    {
        if (object.ReferenceEquals(x, null))
        {
            return false;
        }
        if (x is NodePosition)
        {
            return this.NodeIndex == ((NodePosition)x).NodeIndex;
        }
        return false;
    }

    public override int GetHashCode()
    {
        return this.NodeIndex.GetHashCode();
    }

    public override string ToString()
    {
        return string.Format("NodeIndex:{0}", this.NodeIndex);
    }

    public string ConvertToString()
    {
        // Only the bare number is written, without the "NodeIndex:" prefix ToString adds, so
        // ConvertFromString can read it back.
        return Convert.ToString(this.NodeIndex);
    }

    /// <summary>
    /// Ignores this instance and returns a new position; text that is not a number in the short
    /// range, such as "40000", makes Convert.ToInt16 throw.
    /// </summary>
    public NodePosition ConvertFromString(string value)
    {
        return new NodePosition(Convert.ToInt16(value));
    }
}
