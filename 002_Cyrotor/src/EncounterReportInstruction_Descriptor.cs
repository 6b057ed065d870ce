/*
 * Records that a named descriptor is added to or removed from one encounter entity, which is
 * identified by its GUID. Pack and Unpack carry the GUID, the descriptor name and the action as an
 * int, in that order. A null name is stored as an empty string.
 */
using Cyrotor;
using System;
using System.IO;

public class EncounterReportInstruction_Descriptor : EncounterReportInstruction
{
	public EncounterReportInstruction_Descriptor()
	{
	}

	/// <summary>
	/// A null entity throws ArgumentNullException. The descriptor name may be null and is then
	/// packed as an empty string.
	/// </summary>
	public EncounterReportInstruction_Descriptor(double startTime, IEncounterEntity entity, StaticString descriptorName, EncounterReportInstruction_Descriptor.DescriptorAction action) : base(startTime, 0U)
	{
		if (entity == null)
		{
			throw new ArgumentNullException("entity");
		}
		this.EntityEncounterGUID = entity.EncounterEntityGUID;
		this.DescriptorName = descriptorName;
		this.Action = action;
	}

	public override StaticString Name
	{
		get
		{
			return EncounterReportInstruction_Descriptor.defaultName;
		}
	}

	public GameEntityGUID EntityEncounterGUID { get; private set; }

	public StaticString DescriptorName { get; private set; }

	public EncounterReportInstruction_Descriptor.DescriptorAction Action { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EntityEncounterGUID);
		if (this.DescriptorName != null)
		{
			writer.Write(this.DescriptorName.ToString());
		}
		else
		{
			writer.Write(string.Empty);
		}
		writer.Write((int)this.Action);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EntityEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		string text = reader.ReadString();
		if (!string.IsNullOrEmpty(text))
		{
			this.DescriptorName = text;
		}
		else
		{
			this.DescriptorName = null;
		}
		this.Action = (EncounterReportInstruction_Descriptor.DescriptorAction)reader.ReadInt32();
	}

	protected override string DisplayInformation(string offset)
	{
		return string.Format("{0}: target={1} descriptor={2} action={3}", new object[]
		{
			base.DisplayInformation(offset),
			this.EntityEncounterGUID,
			this.DescriptorName,
			this.Action
		});
	}

	private static StaticString defaultName = "Descriptor";

	/// <summary>
	/// Packed as its int value, so Add is 0 and Remove is 1; reordering the members would change
	/// how stored reports are read.
	/// </summary>
	public enum DescriptorAction
	{
		Add,
		Remove
	}
}
