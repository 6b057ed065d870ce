/*
 * Describes a planet colonization as an order. The poster sets the planet, an optional fleet,
 * context, system state, population and flags, and the Determinist GUID properties are outputs
 * that start at their defaults unless the GUID-taking constructor is used. Pack and Unpack move
 * every property, inputs and outputs alike, in one fixed order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Colonizes a planet. The preprocessor reserves the colony's GUIDs unless the poster already
/// did (DoNotGenerateGUIDs), picks the colonizer ship of FleetGUID and the outpost's growth provider.
/// </summary>
public class OrderColonize : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderColonize";

	/// <summary>
	/// The defaults are an outpost with no colonization context; the fleet, the population, the
	/// flags and every output GUID keep their default values.
	/// </summary>
	public OrderColonize(int empireIndex, GameEntityGUID planetGUID) : base(empireIndex)
	{
		this.PlanetGUID = planetGUID;
		this.SystemState = StarSystemState.Outpost;
		this.Context = ColonizationContext.None;
	}

	/// <summary>
	/// Colonizes with the given population instead of the default one.
	/// </summary>
	public OrderColonize(int empireIndex, GameEntityGUID planetGUID, StaticString populationAffinity, int populationCount) : this(empireIndex, planetGUID)
	{
		// The chained constructor runs first, so this order is also an outpost with context None;
		// the array holds exactly one population entry.
		this.PopulationToTransfer = new TransitingPopulation[] { new TransitingPopulation(populationAffinity, populationCount, false) };
	}

	/// <summary>
	/// The GUIDs were reserved by the poster, so the preprocessor keeps them.
	/// </summary>
	public OrderColonize(int empireIndex, GameEntityGUID planetGUID, StarSystemState systemState, GameEntityGUID colonizedStarSystemGUID, GameEntityGUID colonizedPlanetGUID, GameEntityGUID hangarGUID, GameEntityGUID propagandaGUID) : this(empireIndex, planetGUID)
	{
		// The given state replaces the Outpost default that the chained constructor set; Context
		// stays None.
		this.SystemState = systemState;
		this.ColonizedStarSystemGUID = colonizedStarSystemGUID;
		this.ColonizedPlanetGUID = colonizedPlanetGUID;
		this.HangarGUID = hangarGUID;
		this.PropagandaGUID = propagandaGUID;
		this.DoNotGenerateGUIDs = true;
	}

	public override StaticString Path
	{
		get { return OrderColonize.AuthenticationPath; }
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public GameEntityGUID PlanetGUID { get; private set; }

	/// <summary>
	/// The optional inputs keep their defaults when the poster leaves them unset, but they are
	/// still packed and unpacked like every other field.
	/// </summary>
	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public GameEntityGUID FleetGUID { get; set; }

	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public ColonizationContext Context { get; set; }

	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public StarSystemState SystemState { get; set; }

	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public TransitingPopulation[] PopulationToTransfer { get; set; }

	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public bool UsePopulationOnBoard { get; set; }

	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public bool SetFullOwnership { get; set; }

	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public bool DoNotGenerateGUIDs { get; set; }

	/// <summary>
	/// These output GUIDs are packed too, so values filled in later travel with the order.
	/// </summary>
	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID ColonyShipGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID ColonizedStarSystemGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID ColonizedPlanetGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID HangarGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID PropagandaGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID GrowthProviderGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.PlanetGUID);
		writer.Write(this.FleetGUID);
		// Enums go out as 32-bit ints and are cast back in Unpack, so their numeric values must
		// stay the same on both sides.
		writer.Write((int)this.Context);
		writer.Write((int)this.SystemState);
		// The population list goes out as a count then each population; null goes out as 0 and
		// comes back null.
		int count = (this.PopulationToTransfer != null) ? this.PopulationToTransfer.Length : 0;
		writer.Write(count);
		for (int i = 0; i < count; i++)
		{
			this.PopulationToTransfer[i].Pack(writer);
		}
		writer.Write(this.UsePopulationOnBoard);
		writer.Write(this.SetFullOwnership);
		writer.Write(this.DoNotGenerateGUIDs);
		writer.Write(this.ColonyShipGUID);
		writer.Write(this.ColonizedStarSystemGUID);
		writer.Write(this.ColonizedPlanetGUID);
		writer.Write(this.HangarGUID);
		writer.Write(this.PropagandaGUID);
		writer.Write(this.GrowthProviderGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.PlanetGUID = reader.ReadUInt64();
		this.FleetGUID = reader.ReadUInt64();
		this.Context = (ColonizationContext)reader.ReadInt32();
		this.SystemState = (StarSystemState)reader.ReadInt32();
		int count = reader.ReadInt32();
		// Resetting first means a count of 0 or less leaves the array null. For example, a count
		// of 0 written for an empty array also comes back as null.
		this.PopulationToTransfer = null;
		if (count > 0)
		{
			this.PopulationToTransfer = new TransitingPopulation[count];
			for (int i = 0; i < count; i++)
			{
				this.PopulationToTransfer[i] = new TransitingPopulation();
				this.PopulationToTransfer[i].Unpack(reader);
			}
		}
		// The flags and GUIDs follow in the exact order Pack wrote them; adding a field to one
		// side only would shift every value read after it.
		this.UsePopulationOnBoard = reader.ReadBoolean();
		this.SetFullOwnership = reader.ReadBoolean();
		this.DoNotGenerateGUIDs = reader.ReadBoolean();
		this.ColonyShipGUID = reader.ReadUInt64();
		this.ColonizedStarSystemGUID = reader.ReadUInt64();
		this.ColonizedPlanetGUID = reader.ReadUInt64();
		this.HangarGUID = reader.ReadUInt64();
		this.PropagandaGUID = reader.ReadUInt64();
		this.GrowthProviderGUID = reader.ReadUInt64();
	}

	public override string ToString()
	{
		// Population, the flags and most of the output GUIDs are left out of this text.
		return string.Format("{0}: planet {1}, fleet {2}, context {3}, state {4}, star system {5}", base.ToString(), this.PlanetGUID, this.FleetGUID, this.Context, this.SystemState, this.ColonizedStarSystemGUID);
	}
}
