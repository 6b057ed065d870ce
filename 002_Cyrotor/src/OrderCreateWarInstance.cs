/*
 * Builds an order that starts a war between attacker and defender empires. It carries optional
 * overrides for the war's duration and truce cooldowns, plus an initial war exhaustion value and
 * group. Pack writes the scalar fields first. It then writes each descriptor list as a count
 * followed by its entries, and each compensation map as a count followed by GUID and float pairs.
 * Unpack reads them in that sequence and always builds new lists and maps, so a null map on the
 * packing side comes back as an empty one.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class OrderCreateWarInstance : Cyrotor.Unity.Game.Orders.Order
{
	public OrderCreateWarInstance()
	{
		// Starts with -1 for the duration, None for the exhaust group and 0 for the exhaust value.
		// Both truce cooldown overrides keep the int default of 0, and both compensation maps stay
		// null until assigned.
		this.OverrideDuration = -1;
		this.InitialWarExhaustGroup = WarGroup.Role.None;
		this.InitialWarExhaustValue = 0f;
		this.AttackerEmpireDescriptors = new List<WarEmpireDescriptor>();
		this.DefenderEmpireDescriptors = new List<WarEmpireDescriptor>();
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderCreateWarInstance.AuthenticationPath;
		}
	}

	[Flow(Control.Information | Control.CatastrophicSession)]
	public GameEntityGUID GUID { get; set; }

	[Flow(Control.CatastrophicSession)]
	public List<WarEmpireDescriptor> AttackerEmpireDescriptors { get; private set; }

	[Flow(Control.CatastrophicSession)]
	public List<WarEmpireDescriptor> DefenderEmpireDescriptors { get; private set; }

	[Flow(Control.CatastrophicSession)]
	public int OverrideDuration { get; set; }

	[Flow(Control.CatastrophicSession)]
	public int OverrideAttackerForceTruceCooldown { get; set; }

	[Flow(Control.CatastrophicSession)]
	public int OverrideDefenderForceTruceCooldown { get; set; }

	[Flow(Control.CatastrophicSession)]
	public float InitialWarExhaustValue { get; set; }

	[Flow(Control.CatastrophicSession)]
	public WarGroup.Role InitialWarExhaustGroup { get; set; }

	[Flow(Control.CatastrophicSession)]
	public Dictionary<GameEntityGUID, float> AttackerWarExhaustCompensation { get; set; }

	[Flow(Control.CatastrophicSession)]
	public Dictionary<GameEntityGUID, float> DefenderWarExhaustCompensation { get; set; }

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.GUID);
		writer.Write(this.OverrideDuration);
		writer.Write(this.OverrideAttackerForceTruceCooldown);
		writer.Write(this.OverrideDefenderForceTruceCooldown);
		writer.Write(this.InitialWarExhaustValue);
		// The role is stored as its int value and cast back to WarGroup.Role in Unpack.
		writer.Write((int)this.InitialWarExhaustGroup);
		writer.Write(this.AttackerEmpireDescriptors.Count);
		// Each descriptor packs itself, and Unpack rebuilds it through the static
		// WarEmpireDescriptor.Unpack, so the two must read and write the same bytes.
		for (int i = 0; i < this.AttackerEmpireDescriptors.Count; i++)
		{
			this.AttackerEmpireDescriptors[i].Pack(writer);
		}
		writer.Write(this.DefenderEmpireDescriptors.Count);
		for (int i = 0; i < this.DefenderEmpireDescriptors.Count; i++)
		{
			this.DefenderEmpireDescriptors[i].Pack(writer);
		}
		// A null map is written as a count of zero, which reads back the same as an empty map.
		if (this.AttackerWarExhaustCompensation != null)
		{
			writer.Write(this.AttackerWarExhaustCompensation.Count);
			foreach (KeyValuePair<GameEntityGUID, float> compensation in this.AttackerWarExhaustCompensation)
			{
				writer.Write((ulong)compensation.Key);
				writer.Write(compensation.Value);
			}
		}
		else
		{
			writer.Write(0);
		}
		if (this.DefenderWarExhaustCompensation != null)
		{
			writer.Write(this.DefenderWarExhaustCompensation.Count);
			foreach (KeyValuePair<GameEntityGUID, float> compensation in this.DefenderWarExhaustCompensation)
			{
				writer.Write((ulong)compensation.Key);
				writer.Write(compensation.Value);
			}
			// Returns early so that the zero count below is written only when the defender map is
			// null.
			return;
		}
		writer.Write(0);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		this.GUID = reader.ReadUInt64();
		this.OverrideDuration = reader.ReadInt32();
		this.OverrideAttackerForceTruceCooldown = reader.ReadInt32();
		this.OverrideDefenderForceTruceCooldown = reader.ReadInt32();
		this.InitialWarExhaustValue = reader.ReadSingle();
		this.InitialWarExhaustGroup = (WarGroup.Role)reader.ReadInt32();
		int count = reader.ReadInt32();
		this.AttackerEmpireDescriptors = new List<WarEmpireDescriptor>();
		for (int i = 0; i < count; i++)
		{
			this.AttackerEmpireDescriptors.Add(WarEmpireDescriptor.Unpack(reader));
		}
		count = reader.ReadInt32();
		this.DefenderEmpireDescriptors = new List<WarEmpireDescriptor>();
		for (int i = 0; i < count; i++)
		{
			this.DefenderEmpireDescriptors.Add(WarEmpireDescriptor.Unpack(reader));
		}
		count = reader.ReadInt32();
		this.AttackerWarExhaustCompensation = new Dictionary<GameEntityGUID, float>();
		for (int i = 0; i < count; i++)
		{
			// C# evaluates arguments left to right, so the GUID is read before its float, matching
			// the order Pack wrote them in. Dictionary.Add throws on a repeated key, but a stream
			// written by Pack holds keys that came from a dictionary.
			this.AttackerWarExhaustCompensation.Add(reader.ReadUInt64(), reader.ReadSingle());
		}
		count = reader.ReadInt32();
		this.DefenderWarExhaustCompensation = new Dictionary<GameEntityGUID, float>();
		for (int i = 0; i < count; i++)
		{
			this.DefenderWarExhaustCompensation.Add(reader.ReadUInt64(), reader.ReadSingle());
		}
	}

	public override string ToString()
	{
		// Appends " #" and the war's GUID to the base order's text.
		return string.Format("{0} #{1}", base.ToString(), this.GUID);
	}

	public static StaticString AuthenticationPath = "GameServer/OrderCreateWarInstance";
}
