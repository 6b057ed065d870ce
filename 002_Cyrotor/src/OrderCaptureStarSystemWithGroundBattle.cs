/*
 * Extends the star system owner swap with two lists of descriptor names, one for the attacker's
 * system and one for the defender's. Pack writes each list as a 32-bit count followed by that many
 * strings, attackers first. Unpack reads both lists through ReadDescriptors in the same order, so
 * the two lists must stay in this sequence on both sides.
 */
using Cyrotor;
using System.Collections.Generic;
using System.IO;

public class OrderCaptureStarSystemWithGroundBattle : OrderSwapColonizedStarSystemOwner
{
    public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderCaptureStarSystemWithGroundBattle";

	public override StaticString Path
	{
		get
		{
			return OrderCaptureStarSystemWithGroundBattle.AuthenticationPath;
		}
	}

	public StaticString[] AttackerDescriptors
	{
		get;
		private set;
	}

	public StaticString[] DefenderDescriptors
	{
		get;
		private set;
	}

	/// <summary>
	/// Both arrays must be non-null here; the constructor guarantees this by replacing null with an
	/// empty array.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.AttackerDescriptors.Length);
		for (int i = 0; i < this.AttackerDescriptors.Length; i++)
		{
			// StaticString is cast to string so BinaryWriter writes a length-prefixed string that
			// ReadString can read back.
			writer.Write((string)this.AttackerDescriptors[i]);
		}
		writer.Write(this.DefenderDescriptors.Length);
		for (int j = 0; j < this.DefenderDescriptors.Length; j++)
		{
			writer.Write((string)this.DefenderDescriptors[j]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.AttackerDescriptors = OrderCaptureStarSystemWithGroundBattle.ReadDescriptors(reader);
		this.DefenderDescriptors = OrderCaptureStarSystemWithGroundBattle.ReadDescriptors(reader);
	}

	/// <summary>
	/// Reads one count-prefixed list: a count of 2 reads two strings and returns an array of two, a
	/// count of 0 returns an empty array, and a negative count throws InvalidDataException before
	/// anything is read.
	/// </summary>
	private static StaticString[] ReadDescriptors(BinaryReader reader)
	{
		int descriptorCount = reader.ReadInt32();
		if (descriptorCount < 0)
		{
			throw new InvalidDataException("Invalid descriptor count.");
		}
		List<StaticString> descriptors = new List<StaticString>();
		for (int i = 0; i < descriptorCount; i++)
		{
			// Each string converts implicitly to StaticString as it is added.
			descriptors.Add(reader.ReadString());
		}
		return descriptors.ToArray();
	}

	/// <summary>
	/// Passes fixed flags to the base (true, then three false), and uses a separate displayed owner
	/// that may differ from the real new owner.
	/// </summary>
	public OrderCaptureStarSystemWithGroundBattle(int empireIndex, ColonizedStarSystem colonizedStarSystem, Empire newOwner, Empire displayedNewOwner, StaticString[] descriptorsToApplyOnAttackerSystem, StaticString[] descriptorsToApplyOnDefenderSystem) : base(empireIndex, colonizedStarSystem, newOwner, displayedNewOwner, true, false, false, false)
	{
		this.AttackerDescriptors = descriptorsToApplyOnAttackerSystem;
		this.DefenderDescriptors = descriptorsToApplyOnDefenderSystem;
		if (this.AttackerDescriptors == null)
		{
			this.AttackerDescriptors = new StaticString[0];
		}
		if (this.DefenderDescriptors == null)
		{
			this.DefenderDescriptors = new StaticString[0];
		}
	}
}
