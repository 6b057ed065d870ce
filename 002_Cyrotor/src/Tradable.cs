/*
 * Base for items sold on the marketplace. Quantity, value, lifetime and demand are stored as
 * properties of a wrapped simulation object, not in fields. Construction builds that object from a
 * shared class descriptor plus the definition's own descriptors, and only then sets the quantity.
 * Each EndTurn copies the current value and demand into their last-turn properties and appends a
 * snapshot to the history, which is saved with the item. Subclasses supply the starting value, the
 * allocation to an empire and a reference name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public abstract class Tradable : SimulationObjectWrapper, ISerializable
{
    private List<TradableSnapshot> history = new List<TradableSnapshot>();

    private ReadOnlyCollection<TradableSnapshot> readOnlyHistory;

    public Tradable(ulong uid, int quantity, TradableDefinition tradableDefinition)
        : base("Tradable#" + uid)
    {
        this.UID = uid;
        this.Definition = tradableDefinition;

        // Descriptors must be added before the Quantity assignment below, because that setter
        // reads and adjusts simulation properties.
        this.BuildSimulationObject();

        this.Quantity = quantity;
    }

    protected Tradable()
    {
    }

    public int Quantity
    {
        get { return (int)Math.Floor(this.GetPropertyValue(SimulationProperties.Tradable.Quantity)); }
        // Shifts the base value by the gap between the requested quantity and the current computed
        // quantity, so modifiers stay in effect. If the base is 5 and modifiers bring the floored
        // value to 7, setting 10 raises the base by 3, to 8.
        set
        {
            int currentQ = this.Quantity;
            int difference = value - currentQ;

            this.SetPropertyBaseValue(SimulationProperties.Tradable.Quantity, this.GetPropertyBaseValue(SimulationProperties.Tradable.Quantity) + difference);
            this.Refresh(false);
        }
    }
    public int MaximumQuantity
    {
        get { return (int)Math.Floor(this.GetPropertyValue(SimulationProperties.Tradable.MaximumQuantity)); }
    }

    public float BaseValue
    {
        get { return this.GetPropertyValue(SimulationProperties.Tradable.BaseValue); }
        set { this.SetPropertyBaseValue(SimulationProperties.Tradable.BaseValue, value); }
    }

    public float Value
    {
        get { return this.GetPropertyValue(SimulationProperties.Tradable.Value); }
    }

    public float ValueLastTurn
    {
        get { return this.GetPropertyValue(SimulationProperties.Tradable.ValueLastTurn); }
        set { this.SetPropertyBaseValue(SimulationProperties.Tradable.ValueLastTurn, value); }
    }

    public float Lifetime
    {
        get { return this.GetPropertyValue(SimulationProperties.Tradable.Lifetime); }
        set { this.SetPropertyBaseValue(SimulationProperties.Tradable.Lifetime, value); }
    }

    public float MaximumLifetime
    {
        get { return this.GetPropertyValue(SimulationProperties.Tradable.MaximumLifetime); }
    }

    public float Demand
    {
        get { return this.GetPropertyValue(SimulationProperties.Tradable.Demand); }
    }

    public float DemandLastTurn
    {
        get { return this.GetPropertyValue(SimulationProperties.Tradable.DemandLastTurn); }
        set { this.SetPropertyBaseValue(SimulationProperties.Tradable.DemandLastTurn, value); }
    }

    /// <summary>
    /// By default the price is the value per unit times the quantity, whatever the transaction
    /// type; subclasses may override this.
    /// </summary>
    public virtual float GetValue(TradableTransactionType transactionType, int quantity)
    {
        return this.Value * quantity;
    }

    public ulong UID { get; internal set; }

    public ReadOnlyCollection<TradableSnapshot> History
    {
        // The read-only wrapper is created on first access and reused afterwards.
        get { return this.readOnlyHistory ?? (this.readOnlyHistory = this.history.AsReadOnly()); }
    }

    public virtual bool DisposeWhenBought
    {
        get { return true; }
    }

    public abstract void InitializeValue();

    public abstract bool TryAllocateTo(Empire empire, int quantity, GameEntityGUID generatedGUID, NodePosition contextPosition);

    public abstract string GetReferenceName();

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        this.UID = serializer.SerializeAttribute<ulong>("UID", this.UID);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // The definition is stored as a reference into the TradableDefinition database rather than
        // in full, and the value returned becomes the definition after loading.
        this.Definition = serializer.SerializeElement<DatabaseElementSerializer<TradableDefinition>>(
            "TradableDefinitionReference",
            new DatabaseElementSerializer<TradableDefinition>(this.Definition, Databases.GetDatabase<TradableDefinition>()));

        this.history = serializer.SerializeElement<TradableSnapshot>("History", this.history);
    }

    public TradableDefinition Definition { get; set; }
    public TradableCategoryDefinition Category
    {
        get { return this.Definition.Category; }
    }
    public TradableSubCategoryDefinition SubCategory
    {
        get { return this.Definition.SubCategory; }
    }

    public virtual void Load()
    {
    }

    /// <summary>
    /// When the saved base value is zero or negative, InitializeValue runs again, and an error is
    /// logged if the value is still not positive.
    /// </summary>
    public virtual void LoadGame(Game game)
    {
        if (this.BaseValue <= 0f)
        {
            Game.LogWarning("{0} has an invalid BaseValue. Re-generating!", this.ToString());
            this.InitializeValue();
            if (this.BaseValue <= 0f)
            {
                Game.LogError("{0} still invalid BaseValue. It must be > 0.", this.ToString());
            }
        }
    }

    public virtual void EndTurn(int turn)
    {
        // The current value and demand become the last-turn values before this turn's snapshot is
        // recorded.
        this.ValueLastTurn = this.Value;
        this.DemandLastTurn = this.Demand;
        this.history.Add(new TradableSnapshot(this, turn));
    }

    public virtual bool CanStack(Tradable otherTradable)
    {
        return false;
    }

    /// <summary>
    /// Caps the sum at MaximumQuantity: with 8 held and a maximum of 10, adding 5 gives 10, and the
    /// surplus is dropped.
    /// </summary>
    public virtual void AddQuantity(int addedQuantity)
    {
        this.Quantity = Math.Min(this.Quantity + addedQuantity, this.MaximumQuantity);
        this.Refresh(false);
    }

    public override string ToString()
    {
        return this.Definition.Name + " #" + this.UID;
    }

    /// <summary>
    /// The definition and history are cleared only on explicit disposal, after the base Dispose
    /// call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing)
        {
            this.Definition = null;
            if (this.history != null)
            {
                this.history.Clear();
                this.history = null;
            }
        }
    }

    private static readonly StaticString ReadonlyClass = "ClassTradable";

    /// <summary>
    /// Adds the shared tradable class descriptor first, then the definition's descriptors on top of
    /// it, then refreshes once.
    /// </summary>
    private void BuildSimulationObject()
    {
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
        Game.AssertNotNull(database);

        // Base descriptor
        SimulationDescriptor descriptor = database.GetValue(ReadonlyClass);
        Game.AssertNotNull(descriptor);
        this.SimulationObject.AddDescriptor(descriptor);

        // Custom descriptors
        if (this.Definition.Descriptors != null)
        {
            for (int i = 0; i < this.Definition.Descriptors.Length; i++)
            {
                this.SimulationObject.AddDescriptor(this.Definition.Descriptors[i]);
            }
        }

        this.Refresh(false);
    }
}
