/*
 * Records one step taken by a bailiff auction against an empire. It holds what kind of element was
 * affected, what was done to it, where it sat, the upkeep saved and the resources gained at once.
 * Auction SellOne methods build instances through the public constructors and append them to a
 * shared list. Instances move in two forms. Pack and Unpack give a binary form, where both must
 * walk the fields in the same order. SerializeAttributes and SerializeElements give a named form,
 * with the enums as attributes and everything else as elements.
 */
using System;
using System.IO;

public class AuctionInstruction : Cyrotor.Serialization.ISerializable
{
	public enum AuctionAction
	{
		Scrap,
		Sell,
		Abrogate,
		Unassign,
		Destroy
	}

	public enum AuctionLocationType
	{
		StarSystem,
		Planet,
		Fleet,
		Empire,
		Senate
	}

	public enum AuctionType
	{
		Hero,
		Ship,
		Improvement,
		Resource,
		Law,
		TimeBubble,
		FactionPact
	}
	
	/// <summary>
	/// Builds a key from both enums. For example, Action Sell with Type Ship gives
	/// "AuctionActionSellShip", so renaming an enum member changes the keys produced.
	/// </summary>
	public string ActionName
	{
		get
		{
			return "AuctionAction" + this.Action.ToString() + this.Type.ToString();
		}
	}

	public string ElementName { get; set; }
	public string LocationName { get; set; }

	/// <summary>
	/// For example, LocationType Fleet gives "AuctionLocationFleet".
	/// </summary>
	public string LocationTypeName
	{
		get
		{
			return "AuctionLocation" + this.LocationType.ToString();
		}
	}

	public AuctionInstruction.AuctionAction Action { get; set; }
	public AuctionInstruction.AuctionLocationType LocationType { get; set; }
	public AuctionInstruction.AuctionType Type { get; set; }
	public int Quantity { get; set; }

	public AuctionInstruction.ResourceAmount[] SavedUpkeep { get; private set; }
	public AuctionInstruction.ResourceAmount[] ImmediateGain { get; private set; }

	/// <summary>
	/// Each single amount is wrapped in a one-element array. Auctions use this overload when an
	/// action both saves upkeep and yields money at once, as for an improvement or a ship.
	/// </summary>
	public AuctionInstruction(AuctionInstruction.AuctionType type, AuctionInstruction.AuctionAction action, string elementName, string locationName, AuctionInstruction.AuctionLocationType locationType, AuctionInstruction.ResourceAmount savedUpkeep, AuctionInstruction.ResourceAmount immediateGain)
		: this(type, action, elementName, locationName, locationType, 1)
	{
		this.SavedUpkeep = new AuctionInstruction.ResourceAmount[1];
		this.SavedUpkeep[0] = savedUpkeep;
		this.ImmediateGain = new AuctionInstruction.ResourceAmount[1];
		this.ImmediateGain[0] = immediateGain;
	}

	/// <summary>
	/// ImmediateGain becomes an empty array, so Pack writes a zero count for it.
	/// </summary>
	public AuctionInstruction(AuctionInstruction.AuctionType type, AuctionInstruction.AuctionAction action, string elementName, string locationName, AuctionInstruction.AuctionLocationType locationType, AuctionInstruction.ResourceAmount savedUpkeep)
		: this(type, action, elementName, locationName, locationType, 1)
	{
		this.SavedUpkeep = new AuctionInstruction.ResourceAmount[1];
		this.SavedUpkeep[0] = savedUpkeep;
		this.ImmediateGain = new AuctionInstruction.ResourceAmount[0];
	}

	/// <summary>
	/// Stores the caller's array itself, not a copy. Later changes to that array therefore show in
	/// this instruction.
	/// </summary>
	public AuctionInstruction(AuctionInstruction.AuctionType type, AuctionInstruction.AuctionAction action, string elementName, string locationName, AuctionInstruction.AuctionLocationType locationType, AuctionInstruction.ResourceAmount[] savedUpkeep)
		: this(type, action, elementName, locationName, locationType, 1)
	{
		this.SavedUpkeep = savedUpkeep;
		this.ImmediateGain = new AuctionInstruction.ResourceAmount[0];
	}
	
	/// <summary>
	/// Every public constructor passes a quantity of 1 here. It sets everything except the two
	/// resource arrays, which the calling constructor fills in.
	/// </summary>
	protected AuctionInstruction(AuctionInstruction.AuctionType type, AuctionInstruction.AuctionAction action, string elementName, string locationName, AuctionInstruction.AuctionLocationType locationType, int quantity)
		: this()
	{
		this.Action = action;
		this.Type = type;
		this.ElementName = elementName;
		this.LocationName = locationName;
		this.LocationType = locationType;
		this.Quantity = quantity;
	}

	private AuctionInstruction()
	{
	}

	/// <summary>
	/// Reads in exactly the order Pack writes. Enum values come back as raw ints cast without a
	/// range check.
	/// </summary>
	public static AuctionInstruction Unpack(BinaryReader reader)
	{
		AuctionInstruction auctionInstruction = new AuctionInstruction();
		auctionInstruction.Action = (AuctionInstruction.AuctionAction)reader.ReadInt32();
		auctionInstruction.LocationType = (AuctionInstruction.AuctionLocationType)reader.ReadInt32();
		auctionInstruction.Type = (AuctionInstruction.AuctionType)reader.ReadInt32();
		auctionInstruction.ElementName = reader.ReadString();
		auctionInstruction.LocationName = reader.ReadString();
		auctionInstruction.Quantity = reader.ReadInt32();

		// Each array is prefixed by its element count. A negative count makes the array creation
		// throw an OverflowException.
		int count = reader.ReadInt32();
		auctionInstruction.SavedUpkeep = new AuctionInstruction.ResourceAmount[count];
		for (int i = 0; i < count; i++)
		{
			auctionInstruction.SavedUpkeep[i] = AuctionInstruction.ResourceAmount.Unpack(reader);
		}
		count = reader.ReadInt32();
		auctionInstruction.ImmediateGain = new AuctionInstruction.ResourceAmount[count];
		for (int i = 0; i < count; i++)
		{
			auctionInstruction.ImmediateGain[i] = AuctionInstruction.ResourceAmount.Unpack(reader);
		}

		return auctionInstruction;
	}

	/// <summary>
	/// Enums are written as their int values, so reordering or inserting enum members changes how
	/// already packed data is read. BinaryWriter.Write throws on a null string, so ElementName and
	/// LocationName must be set before packing.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
		writer.Write((int)this.Action);
		writer.Write((int)this.LocationType);
		writer.Write((int)this.Type);
		writer.Write(this.ElementName);
		writer.Write(this.LocationName);
		writer.Write(this.Quantity);
		writer.Write(this.SavedUpkeep.Length);
		for (int i = 0; i < this.SavedUpkeep.Length; i++)
		{
			this.SavedUpkeep[i].Pack(writer);
		}
		writer.Write(this.ImmediateGain.Length);
		for (int i = 0; i < this.ImmediateGain.Length; i++)
		{
			this.ImmediateGain[i].Pack(writer);
		}
	}

	/// <summary>
	/// Each value is passed in and replaced by what the serializer returns. The string keys are the
	/// names used in the serialized form.
	/// </summary>
	public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		this.Action = serializer.SerializeAttribute<AuctionInstruction.AuctionAction>("AuctionAction", this.Action);
		this.LocationType = serializer.SerializeAttribute<AuctionInstruction.AuctionLocationType>("AuctionLocationType", this.LocationType);
		this.Type = serializer.SerializeAttribute<AuctionInstruction.AuctionType>("AuctionType", this.Type);
	}

	public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		this.ElementName = serializer.SerializeElement<string>("ElementName", this.ElementName);
		this.LocationName = serializer.SerializeElement<string>("LocationName", this.LocationName);
		this.Quantity = serializer.SerializeElement<int>("Quantity", this.Quantity);
		this.SavedUpkeep = serializer.SerializeElement<AuctionInstruction.ResourceAmount>("SavedUpkeep", this.SavedUpkeep);
		this.ImmediateGain = serializer.SerializeElement<AuctionInstruction.ResourceAmount>("ImmediateGain", this.ImmediateGain);
	}

	/// <summary>
	/// A resource name with an amount. It is written as two attributes in the named form and as a
	/// string followed by a float in the binary form.
	/// </summary>
	public class ResourceAmount : Cyrotor.Serialization.ISerializable
	{
		public Cyrotor.StaticString ResourceName { get; private set; }
		public float Amount { get; private set; }

		public ResourceAmount(Cyrotor.StaticString resourceName, float amount)
		: this()
		{
			this.ResourceName = resourceName;
			this.Amount = amount;
		}

		private ResourceAmount()
		{
		}

		/// <summary>
		/// Reads the name as a string, then the amount as a float, matching Pack. This relies on
		/// StaticString converting to and from string.
		/// </summary>
		public static AuctionInstruction.ResourceAmount Unpack(BinaryReader reader)
		{
			return new AuctionInstruction.ResourceAmount() { ResourceName = reader.ReadString(), Amount = reader.ReadSingle() };
		}

		public void Pack(BinaryWriter writer)
		{
			writer.Write(this.ResourceName);
			writer.Write(this.Amount);
		}

		public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
		{
			this.ResourceName = serializer.SerializeAttribute<Cyrotor.StaticString>("ResourceName", this.ResourceName);
			this.Amount = serializer.SerializeAttribute<float>("Amount", this.Amount);
		}

		/// <summary>
		/// Empty because both values are written as attributes.
		/// </summary>
		public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
		{
		}
	}
}
