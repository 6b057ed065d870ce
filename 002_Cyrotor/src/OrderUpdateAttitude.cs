/*
 * Sets an empire's attitude toward a target empire, with optional annotation strings. Pack writes
 * the target index, the attitude name, and then a count-prefixed list of annotations. Unpack reads
 * them back in that order, guarding the count with ReadCount.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderUpdateAttitude : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfForeignAffairs/OrderUpdateAttitude");

	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	public int TargetEmpireIndex { get; private set; }

	public string AttitudeName { get; private set; }

	public string[] Annotations { get; private set; }

	/// <summary>
	/// Sets only the empire index and leaves the other properties at their defaults.
	/// </summary>
	public OrderUpdateAttitude(int empireIndex)
		: base(empireIndex)
	{
	}

	public OrderUpdateAttitude(int empireIndex, int targetEmpireIndex, string attitudeName, string[] annotations)
		: base(empireIndex)
	{
		this.TargetEmpireIndex = targetEmpireIndex;
		this.AttitudeName = attitudeName;
		this.Annotations = annotations;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.TargetEmpireIndex);
		// BinaryWriter.Write rejects a null string, so AttitudeName must be set before Pack.
		writer.Write(this.AttitudeName);
		// Null annotations are written as count 0, so after Unpack the property is an empty array,
		// never null.
		writer.Write(this.Annotations != null ? this.Annotations.Length : 0);
		if (this.Annotations != null)
		{
			for (int i = 0; i < this.Annotations.Length; i++)
			{
				writer.Write(this.Annotations[i]);
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TargetEmpireIndex = reader.ReadInt32();
		this.AttitudeName = reader.ReadString();
		int annotationCount = ReadCount(reader);
		this.Annotations = new string[annotationCount];
		for (int i = 0; i < annotationCount; i++)
		{
			this.Annotations[i] = reader.ReadString();
		}
	}

	/// <summary>
	/// On a seekable stream, rejects a count larger than the remaining bytes, since each string
	/// takes at least one length byte. For example, 3 bytes left with a count of 5 throws
	/// EndOfStreamException.
	/// </summary>
	private static int ReadCount(BinaryReader reader)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (stream.CanSeek && count > stream.Length - stream.Position)
		{
			throw new EndOfStreamException();
		}
		return count;
	}

	public override string ToString()
	{
		return string.Format("{0}: {1} Toward Empire#{2}", base.ToString(), this.AttitudeName, this.TargetEmpireIndex);
	}
}
