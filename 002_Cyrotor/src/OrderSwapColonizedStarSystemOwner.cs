/*
 * Carries a request to hand a colonized star system to another empire. The constructor takes the
 * system's GUID, the new owner's index, the displayed owner's index and the option flags. The new
 * system GUID, the hangar GUID and the fleet descriptions have public setters and are filled in
 * after construction. Pack and Unpack write and read every field in one fixed order, so any change
 * to one must be made to the other in the same position.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSwapColonizedStarSystemOwner : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderSwapColonizedStarSystemOwner";

	[Order.Flow(Order.Control.Server)]
	public GameEntityGUID ColonizedStarSystemGUID { get; private set; }

	[Order.Flow(Order.Control.Server)]
	public int NewOwnerEmpireIndex { get; private set; }

	[Order.Flow(Order.Control.Server)]
	public int DisplayedNewOwnerEmpireIndex { get; private set; }

	[Order.Flow(Order.Control.Server)]
	public bool DestroyShips { get; private set; }

	[Order.Flow(Order.Control.Server)]
	public bool KeepOriginGrowth { get; private set; }

	/// <summary>
	/// The constructor does not set this, so it keeps its default until it is assigned through the
	/// public setter.
	/// </summary>
	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID NewColonizedStarSystemGUID { get; set; }

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID NewColonizedStarSystemHangarGUID { get; set; }

	[Order.Flow(Order.Control.Client)]
	public OrderCreateFleetsFromGarrison.FleetDescription[] FleetsFromHangar { get; set; }

	[Order.Flow(Order.Control.Server)]
	public bool FromMinorFactionAssimilation { get; private set; }

	[Order.Flow(Order.Control.Server)]
	public bool DestroyTradingCompanyImprovements { get; private set; }

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// Only GUID and Index are read from the objects passed in, so the order holds no reference to
	/// the system or to either empire.
	/// </summary>
	public OrderSwapColonizedStarSystemOwner(int empireIndex, ColonizedStarSystem colonizedStarSystem, Empire newOwner, Empire displayedNewOwner, bool destroyShips, bool keepOriginGrowth = false, bool fromMinorFactionAssimilation = false, bool destroyTradingCompanyImprovements = false)
		: base(empireIndex)
	{
		ColonizedStarSystemGUID = colonizedStarSystem.GUID;
		NewOwnerEmpireIndex = newOwner.Index;
		DisplayedNewOwnerEmpireIndex = displayedNewOwner.Index;
		DestroyShips = destroyShips;
		KeepOriginGrowth = keepOriginGrowth;
		FromMinorFactionAssimilation = fromMinorFactionAssimilation;
		DestroyTradingCompanyImprovements = destroyTradingCompanyImprovements;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(ColonizedStarSystemGUID);
		writer.Write(NewOwnerEmpireIndex);
		writer.Write(DisplayedNewOwnerEmpireIndex);
		writer.Write(NewColonizedStarSystemGUID);
		writer.Write(NewColonizedStarSystemHangarGUID);
		writer.Write(DestroyShips);
		writer.Write(KeepOriginGrowth);
		// A null array is written as count 0 with no elements, so Unpack rebuilds it as an empty
		// array rather than null.
		writer.Write(FleetsFromHangar?.Length ?? 0);
		if (FleetsFromHangar != null)
		{
			for (int i = 0; i < FleetsFromHangar.Length; i++)
			{
				FleetsFromHangar[i].Serialize(writer);
			}
		}
		writer.Write(FromMinorFactionAssimilation);
		writer.Write(DestroyTradingCompanyImprovements);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		ColonizedStarSystemGUID = reader.ReadUInt64();
		NewOwnerEmpireIndex = reader.ReadInt32();
		DisplayedNewOwnerEmpireIndex = reader.ReadInt32();
		NewColonizedStarSystemGUID = reader.ReadUInt64();
		NewColonizedStarSystemHangarGUID = reader.ReadUInt64();
		DestroyShips = reader.ReadBoolean();
		KeepOriginGrowth = reader.ReadBoolean();
		// Each description is taken to need at least one byte. On a seekable stream with 10 bytes
		// left, any count above 10 is rejected before the array is allocated.
		FleetsFromHangar = new OrderCreateFleetsFromGarrison.FleetDescription[ReadCount(reader, 1)];
		for (int i = 0; i < FleetsFromHangar.Length; i++)
		{
			FleetsFromHangar[i] = new OrderCreateFleetsFromGarrison.FleetDescription(reader);
		}
		FromMinorFactionAssimilation = reader.ReadBoolean();
		DestroyTradingCompanyImprovements = reader.ReadBoolean();
	}

	public override string ToString()
	{
		// DestroyTradingCompanyImprovements and the GUIDs and fleets set after construction are
		// left out of this text.
		return $"{base.ToString()}, InfluencedColonizedStarSystemGUID: {ColonizedStarSystemGUID}, NewOwnerEmpireIndex: {NewOwnerEmpireIndex}, DisplayedNewOwnerEmpireIndex: {DisplayedNewOwnerEmpireIndex}, DestroyShips: {DestroyShips}, KeepOriginGrowth: {KeepOriginGrowth}, FromMinorFactionAssimilation: {FromMinorFactionAssimilation}";
	}

	/// <summary>
	/// Reads a 32-bit element count and rejects it if it is negative. On a seekable stream it also
	/// rejects a count larger than the remaining bytes divided by minElementSize (integer
	/// division). A non-seekable stream gets only the sign check.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int minElementSize)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (count < 0 || (stream.CanSeek && count > (stream.Length - stream.Position) / minElementSize))
		{
			throw new InvalidDataException("Invalid element count: " + count);
		}
		return count;
	}
}
