/*
 * Groups the tradables of one sub-category under a simulation object. That object holds per-turn
 * buy and sell counts, turns since the last buy or sell, demand and stock growth. The definition
 * constructor adds the class descriptor and the definition's descriptors. EndTurn ages each
 * tradable, adds per-turn stock, moves this turn's counts into last turn's, and resets or
 * increments the since-counters. After deserialization, Load reloads each tradable, attaches it as
 * a child and refreshes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class TradableSubCategory : SimulationObjectWrapper
{
	/// <summary>
	/// This is the descriptor name that BuildSimulationObject looks up and adds before the
	/// definition's own descriptors.
	/// </summary>
	private static readonly StaticString ReadonlyClass = "ClassTradableSubCategory";

	private List<Tradable> tradables = new List<Tradable>();

	private ReadOnlyCollection<Tradable> readOnlyTradables;

	public TradableSubCategoryDefinition Definition { get; private set; }

	public int Count
	{
		get
		{
			return this.tradables.Count;
		}
	}

	public int QuantityBoughtThisTurn
	{
		get
		{
			// Values are stored as floats, and the cast to int truncates; for example, 2.9 reads
			// as 2.
			return (int)this.GetPropertyValue(SimulationProperties.TradableCategory.QuantityBoughtThisTurn);
		}
		set
		{
			this.SetPropertyBaseValue(SimulationProperties.TradableCategory.QuantityBoughtThisTurn, (float)value);
			// Only a positive value resets the since-counter. Setting 0, as EndTurn does, leaves
			// it untouched.
			if (value > 0)
			{
				this.TurnsSinceLastTimeBought = 0;
			}
		}
	}

	public int QuantitySoldThisTurn
	{
		get
		{
			return (int)this.GetPropertyValue(SimulationProperties.TradableCategory.QuantitySoldThisTurn);
		}
		set
		{
			// This mirrors the bought setter: a positive value zeroes TurnsSinceLastTimeSold.
			this.SetPropertyBaseValue(SimulationProperties.TradableCategory.QuantitySoldThisTurn, (float)value);
			if (value > 0)
			{
				this.TurnsSinceLastTimeSold = 0;
			}
		}
	}

	public int QuantityBoughtLastTurn
	{
		get
		{
			return (int)this.GetPropertyValue(SimulationProperties.TradableCategory.QuantityBoughtLastTurn);
		}
		set
		{
			this.SetPropertyBaseValue(SimulationProperties.TradableCategory.QuantityBoughtLastTurn, (float)value);
		}
	}

	public int QuantitySoldLastTurn
	{
		get
		{
			return (int)this.GetPropertyValue(SimulationProperties.TradableCategory.QuantitySoldLastTurn);
		}
		set
		{
			this.SetPropertyBaseValue(SimulationProperties.TradableCategory.QuantitySoldLastTurn, (float)value);
		}
	}

	public int TurnsSinceLastTimeBought
	{
		get
		{
			return (int)this.GetPropertyValue(SimulationProperties.TradableCategory.TurnsSinceLastTimeBought);
		}
		set
		{
			this.SetPropertyBaseValue(SimulationProperties.TradableCategory.TurnsSinceLastTimeBought, (float)value);
		}
	}

	public int TurnsSinceLastTimeSold
	{
		get
		{
			return (int)this.GetPropertyValue(SimulationProperties.TradableCategory.TurnsSinceLastTimeSold);
		}
		set
		{
			this.SetPropertyBaseValue(SimulationProperties.TradableCategory.TurnsSinceLastTimeSold, (float)value);
		}
	}

	/// <summary>
	/// There is no setter here. EndTurn copies this value into DemandLastTurn.
	/// </summary>
	public float Demand
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Tradable.Demand);
		}
	}

	public float DemandLastTurn
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Tradable.DemandLastTurn);
		}
		set
		{
			this.SetPropertyBaseValue(SimulationProperties.Tradable.DemandLastTurn, value);
		}
	}

	public int StockIncreasePerTurn
	{
		get
		{
			return (int)this.GetPropertyValue(SimulationProperties.TradableResource.StockIncreasePerTurn);
		}
	}

	public ReadOnlyCollection<Tradable> Tradables
	{
		get
		{
			if (this.readOnlyTradables == null)
			{
				this.readOnlyTradables = this.tradables.AsReadOnly();
			}
			return this.readOnlyTradables;
		}
	}

	/// <summary>
	/// Definition must be assigned before BuildSimulationObject reads its descriptors.
	/// </summary>
	public TradableSubCategory(TradableSubCategoryDefinition definition) : base(definition.Name)
	{
		this.Definition = definition;
		this.BuildSimulationObject();
	}

	/// <summary>
	/// This leaves Definition unset and adds no descriptors. SerializeElements supplies the
	/// definition and the tradables, and Load attaches them as children.
	/// </summary>
	public TradableSubCategory()
	{
	}

	public Tradable GetTradableByUID(ulong uid)
	{
		// This is a linear scan by UID; it returns null when nothing matches.
		for (int i = 0; i < this.Tradables.Count; i++)
		{
			if (this.Tradables[i].UID == uid)
			{
				return this.Tradables[i];
			}
		}
		return null;
	}

	public void AddTradable(Tradable tradable)
	{
		// The tradable is added both to the list and as a simulation child, which keeps the two in
		// step.
		this.tradables.Add(tradable);
		base.AddChild(tradable);
	}

	public bool RemoveTradable(Tradable tradable)
	{
		// On failure the tradable is logged and not disposed, and the method returns false. On
		// success it is disposed.
		if (!this.tradables.Remove(tradable))
		{
			Game.LogError("Cannot remove {0} from {1}.", new object[]
			{
				tradable.Name,
				this.Definition.Name
			});
			return false;
		}
		tradable.Dispose();
		return true;
	}

	public void Load()
	{
		for (int i = 0; i < this.tradables.Count; i++)
		{
			this.tradables[i].Load();
			// Tradables restored by the serializer are attached as children here, because
			// AddTradable is not used for them.
			base.AddChild(this.tradables[i]);
		}
		this.Refresh(false);
	}

	public void LoadGame(Game game)
	{
		for (int i = 0; i < this.tradables.Count; i++)
		{
			this.tradables[i].LoadGame(game);
		}
	}

	public void EndTurn(int turn)
	{
		// The value is read once, so every tradable receives the same amount this turn.
		int stockIncreasePerTurn = this.StockIncreasePerTurn;
		for (int i = 0; i < this.tradables.Count; i++)
		{
			Tradable tradable = this.tradables[i];
			tradable.Lifetime++;
			tradable.EndTurn(turn);
			// When the value is positive, each tradable is refreshed and then given that many
			// units. Zero or a negative value adds nothing.
			if (stockIncreasePerTurn > 0)
			{
				tradable.Refresh(false);
				tradable.AddQuantity(stockIncreasePerTurn);
			}
		}
		// For example, if 4 were bought this turn, last turn becomes 4 and this turn resets to 0,
		// and the since-counter is already 0 from the setter. If 0 were bought, last turn becomes
		// 0 and the counter goes up, for example from 2 to 3.
		this.QuantityBoughtLastTurn = this.QuantityBoughtThisTurn;
		this.QuantitySoldLastTurn = this.QuantitySoldThisTurn;
		if (this.QuantityBoughtThisTurn > 0)
		{
			this.QuantityBoughtThisTurn = 0;
		}
		else
		{
			this.TurnsSinceLastTimeBought++;
		}
		if (this.QuantitySoldThisTurn > 0)
		{
			this.QuantitySoldThisTurn = 0;
		}
		else
		{
			this.TurnsSinceLastTimeSold++;
		}
		// Demand is captured after the counters have rolled over.
		this.DemandLastTurn = this.Demand;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The definition is saved as a database reference, and the tradables are saved in full.
		this.Definition = serializer.SerializeElement<DatabaseElementSerializer<TradableSubCategoryDefinition>>("TradableSubCategoryDefinitionReference", new DatabaseElementSerializer<TradableSubCategoryDefinition>(this.Definition, Databases.GetDatabase<TradableSubCategoryDefinition>(false)));
		this.tradables = serializer.SerializeElement<Tradable>("Tradables", this.tradables, SerializationOption.AllowDynamicType);
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		// Each tradable is disposed and the list is set to null. After this, any member that
		// touches tradables throws.
		if (disposing)
		{
			this.Definition = null;
			for (int i = 0; i < this.tradables.Count; i++)
			{
				this.tradables[i].Dispose();
			}
			this.tradables.Clear();
			this.tradables = null;
		}
	}

	private void BuildSimulationObject()
	{
		// Both asserts expect the descriptor database and the class descriptor to exist. The
		// definition's descriptors follow in array order, and a null array is skipped.
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(database);
		SimulationDescriptor value = database.GetValue(TradableSubCategory.ReadonlyClass);
		Game.AssertNotNull(value);
		base.SimulationObject.AddDescriptor(value);
		if (this.Definition.Descriptors != null)
		{
			for (int i = 0; i < this.Definition.Descriptors.Length; i++)
			{
				base.SimulationObject.AddDescriptor(this.Definition.Descriptors[i]);
			}
		}
		this.Refresh(false);
	}
}
