/*
 * Wraps one EncounterEmpireReward in a report instruction and serializes it by its runtime type.
 * Pack writes the reward's full type name and then lets the reward pack itself. Unpack resolves
 * that name, creates an instance without running a constructor, and lets it unpack its own data.
 */
using Cyrotor;
using System;
using System.IO;
using System.Runtime.Serialization;

public class EncounterReportInstruction_EmpireReward : EncounterReportInstruction
{
	public EncounterReportInstruction_EmpireReward()
	{
	}

	public EncounterReportInstruction_EmpireReward(double startTime, EncounterEmpireReward reward) : base(startTime, 0U)
	{
		if (reward == null)
		{
			throw new ArgumentNullException("reward");
		}
		this.Reward = reward;
	}

	public override StaticString Name
	{
		get
		{
			return EncounterReportInstruction_EmpireReward.defaultName;
		}
	}

	public EncounterEmpireReward Reward { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (this.Reward != null)
		{
			writer.Write(this.Reward.GetType().FullName);
			this.Reward.Pack(writer);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		string instructionTypeName = reader.ReadString();
		// Type.GetType resolves a name without an assembly part only in the calling assembly or
		// the core library; an unresolved name throws here.
		Type type = Type.GetType(instructionTypeName);
		if (type == null)
		{
			throw new global::Cyrotor.Diagnostics.Exception("Can't get reward type {0}", new object[]
			{
				instructionTypeName
			});
		}
		// GetUninitializedObject runs no constructor or field initializer, so the reward's Unpack
		// must set every field it needs. A type that does not derive from EncounterEmpireReward
		// yields null and throws.
		this.Reward = FormatterServices.GetUninitializedObject(type) as EncounterEmpireReward;
		if (this.Reward == null)
		{
			throw new global::Cyrotor.Diagnostics.Exception("Can't create instance of type {0}", new object[]
			{
				instructionTypeName
			});
		}
		this.Reward.Unpack(reader);
	}

	protected override string DisplayInformation(string offset)
	{
		return string.Format("{0}: {1}", base.DisplayInformation(offset), this.Reward.ToString());
	}

	private static StaticString defaultName = "EmpireReward";
}
