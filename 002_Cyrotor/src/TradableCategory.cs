/*
 * Groups tradables into subcategories and limits how many tradables the category holds. Each
 * subcategory is built from the category definition. Queries, additions and removals are delegated
 * to the subcategory whose name matches the tradable's own subcategory. Adding first tries to
 * stack onto an existing tradable; if the category is full, the new tradable replaces the
 * lowest-valued one, but only if it is worth more. Load attaches each subcategory as a child
 * simulation object, and EndTurn passes the turn down before recording the category's demand for
 * the last turn.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class TradableCategory : SimulationObjectWrapper
{
    private static readonly StaticString ReadonlyClass = "ClassTradableCategory";

    private List<TradableSubCategory> tradableSubCategories = new List<TradableSubCategory>();

    private ReadOnlyCollection<TradableSubCategory> readOnlyTradableSubCategories;

    /// <summary>
    /// Builds the simulation object first, then creates one subcategory per subcategory definition,
    /// in definition order.
    /// </summary>
    public TradableCategory(TradableCategoryDefinition definition)
        : base(definition.Name)
    {
        this.Definition = definition;
        this.BuildSimulationObject();

        IDatabase<TradableSubCategoryDefinition> database = Databases.GetDatabase<TradableSubCategoryDefinition>();
        Game.AssertNotNull(database);

        for (int index = 0; index < this.Definition.SubCategories.Length; index++)
        {
            TradableSubCategory tradableSubCategory = new TradableSubCategory(this.Definition.SubCategories[index]);
            this.tradableSubCategories.Add(tradableSubCategory);
        }
    }

    /// <summary>
    /// Leaves the subcategory list empty; SerializeElements replaces it with the saved
    /// subcategories.
    /// </summary>
    public TradableCategory()
    {
    }

    /// <summary>
    /// The limit is the computed property rounded to the nearest integer, so 2.6 gives 3.
    /// </summary>
    public int MaximumTradableCount
    {
        get { return (int)Math.Round(this.GetPropertyValue(SimulationProperties.TradableCategory.MaximumCount)); }
    }

    /// <summary>
    /// Sums each subcategory's Count; this total is compared with MaximumTradableCount when
    /// deciding whether the category is full.
    /// </summary>
    public int TradableCount
    {
        get
        {
            int count = 0;
            for (int index = 0; index < this.tradableSubCategories.Count; index++)
            {
                count += this.tradableSubCategories[index].Count;
            }

            return count;
        }
    }

    /// <summary>
    /// Reads the tradable demand property from this category's own simulation object.
    /// </summary>
    public float Demand
    {
        get { return this.GetPropertyValue(SimulationProperties.Tradable.Demand); }
    }

    public float DemandLastTurn
    {
        get { return this.GetPropertyValue(SimulationProperties.Tradable.DemandLastTurn); }
        set { this.SetPropertyBaseValue(SimulationProperties.Tradable.DemandLastTurn, value); }
    }

    public TradableCategoryDefinition Definition { get; private set; }

    /// <summary>
    /// Yields tradables subcategory by subcategory, in list order. AddTradable's search for the
    /// lowest value walks this order, so when values are equal, the earliest tradable is chosen.
    /// </summary>
    public IEnumerable<Tradable> Tradables
    {
        get
        {
            for (int tradableSubCategoryIndex = 0; tradableSubCategoryIndex < this.TradableSubCategories.Count; tradableSubCategoryIndex++)
            {
                for (int tradableIndex = 0; tradableIndex < this.TradableSubCategories[tradableSubCategoryIndex].Tradables.Count; tradableIndex++)
                {
                    yield return this.TradableSubCategories[tradableSubCategoryIndex].Tradables[tradableIndex];
                }
            }

            yield break;
        }
    }

    public ReadOnlyCollection<TradableSubCategory> TradableSubCategories
    {
        get { return this.readOnlyTradableSubCategories ?? (this.readOnlyTradableSubCategories = this.tradableSubCategories.AsReadOnly()); }
    }

    /// <summary>
    /// Returns the first match found across the subcategories, or null when none holds the UID.
    /// </summary>
    public Tradable GetTradableByUID(ulong uid)
    {
        for (int index = 0; index < this.TradableSubCategories.Count; index++)
        {
            Tradable tradable = this.TradableSubCategories[index].GetTradableByUID(uid);
            if (tradable != null)
            {
                return tradable;
            }
        }

        return null;
    }

    /// <summary>
    /// Linear search by name; returns null when no subcategory matches, which the add and remove
    /// methods assert against.
    /// </summary>
    public TradableSubCategory GetTradableSubCategory(StaticString name)
    {
        for (int index = 0; index < this.TradableSubCategories.Count; index++)
        {
            if (this.tradableSubCategories[index].Name == name)
            {
                return this.tradableSubCategories[index];
            }
        }

        return null;
    }

    /// <summary>
    /// Yields only tradables whose subcategory definition has the given section name, gathering
    /// them from every matching subcategory.
    /// </summary>
    public IEnumerable<Tradable> GetTradablesBySection(StaticString name)
    {
        for (int subcategoryIndex = 0; subcategoryIndex < this.TradableSubCategories.Count; subcategoryIndex++)
        {
            if (this.TradableSubCategories[subcategoryIndex].Definition.SectionName == name)
            {
                for (int tradableIndex = 0; tradableIndex < this.TradableSubCategories[subcategoryIndex].Tradables.Count; tradableIndex++)
                {
                    yield return this.TradableSubCategories[subcategoryIndex].Tradables[tradableIndex];
                }
            }
        }

        yield break;
    }

    /// <summary>
    /// Follows the same decision steps as AddTradable but modifies nothing.
    /// </summary>
    public bool CanAddTradable(Tradable tradable)
    {
        Game.Assert(tradable.Category == this.Definition);

        TradableSubCategory tradableSubCategory = this.GetTradableSubCategory(tradable.SubCategory.Name);
        Game.AssertNotNull(tradableSubCategory);

        // Only the first stackable tradable decides: if it is already at its maximum quantity, the
        // answer is false even if another tradable could stack.
        for (int index = 0; index < tradableSubCategory.Tradables.Count; index++)
        {
            if (tradableSubCategory.Tradables[index].CanStack(tradable))
            {
                return tradableSubCategory.Tradables[index].Quantity < tradableSubCategory.Tradables[index].MaximumQuantity;
            }
        }

        // When the category is full, this succeeds if the new tradable is worth more than at least
        // one held tradable. For example, with values 3, 5 and 8 held, an offer worth 4 gives
        // true, since 4 beats 3.
        if (this.TradableCount >= this.MaximumTradableCount)
        {
            foreach (Tradable categoryTradable in this.Tradables)
            {
                if (tradable.Value > categoryTradable.Value)
                {
                    return true;
                }
            }

            return false;
        }

        return true;
    }

    public bool AddTradable(Tradable tradable)
    {
        Game.Assert(tradable.Category == this.Definition);

        TradableSubCategory tradableSubCategory = this.GetTradableSubCategory(tradable.SubCategory.Name);
        Game.AssertNotNull(tradableSubCategory);

        // The full quantity is passed on, and AddQuantity caps the result: with 9 of 10 held,
        // adding 4 leaves 10, and the rest is lost.
        int addedQuantity = tradable.Quantity;
        for (int index = 0; index < tradableSubCategory.Tradables.Count; index++)
        {
            if (tradableSubCategory.Tradables[index].CanStack(tradable))
            {
                if (tradableSubCategory.Tradables[index].Quantity >= tradableSubCategory.Tradables[index].MaximumQuantity)
                {
                    return false;
                }

                tradableSubCategory.Tradables[index].AddQuantity(addedQuantity);

                // The offered tradable has been merged into the existing stack and is disposed
                // here, so the caller must not use it after this branch returns true.
                tradable.Dispose();

                return true;
            }
        }

        if (this.TradableCount >= this.MaximumTradableCount)
        {
            // Finds the lowest-valued tradable held. It is evicted only when strictly cheaper than
            // the newcomer, so an equal value keeps the existing tradable.
            float minimumValue = float.MaxValue;
            Tradable worstTradable = null;
            foreach (Tradable categoryTradable in this.Tradables)
            {
                if (categoryTradable.Value < minimumValue)
                {
                    minimumValue = categoryTradable.Value;
                    worstTradable = categoryTradable;
                }
            }

            if (worstTradable != null && minimumValue < tradable.Value)
            {
                // RemoveTradable goes through the evicted tradable's own subcategory, which may
                // differ from the newcomer's.
                this.RemoveTradable(worstTradable);
                tradableSubCategory.AddTradable(tradable);
                return true;
            }

            return false;
        }

        tradableSubCategory.AddTradable(tradable);
        return true;
    }

    /// <summary>
    /// Returns false when the subcategory did not contain the tradable; the refresh happens only
    /// after a successful removal.
    /// </summary>
    public bool RemoveTradable(Tradable tradable)
    {
        Game.Assert(tradable.Category == this.Definition);

        TradableSubCategory tradableSubCategory = this.GetTradableSubCategory(tradable.SubCategory.Name);
        Game.AssertNotNull(tradableSubCategory);

        if (!tradableSubCategory.RemoveTradable(tradable))
        {
            return false;
        }

        this.Refresh(false);
        return true;
    }

    /// <summary>
    /// Each subcategory is loaded and then attached as a child of this simulation object, with a
    /// single refresh after all are attached.
    /// </summary>
    public void Load()
    {
        for (int index = 0; index < this.tradableSubCategories.Count; index++)
        {
            this.tradableSubCategories[index].Load();
            this.AddChild(this.tradableSubCategories[index]);
        }

        this.Refresh(false);
    }

    public void LoadGame(Game game)
    {
        for (int index = 0; index < this.tradableSubCategories.Count; index++)
        {
            this.tradableSubCategories[index].LoadGame(game);
        }
    }

    /// <summary>
    /// Subcategories finish their turn first; then the category's current demand is stored as last
    /// turn's demand.
    /// </summary>
    public void EndTurn(int turn)
    {
        for (int index = 0; index < this.tradableSubCategories.Count; index++)
        {
            this.tradableSubCategories[index].EndTurn(turn);
        }

        this.DemandLastTurn = this.Demand;
    }

    /// <summary>
    /// On explicit disposal, disposes every subcategory it owns and sets the list to null.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing)
        {
            this.Definition = null;
            for (int index = 0; index < this.tradableSubCategories.Count; index++)
            {
                this.tradableSubCategories[index].Dispose();
            }

            this.tradableSubCategories.Clear();
            this.tradableSubCategories = null;
        }
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.Definition = serializer.SerializeElement<DatabaseElementSerializer<TradableCategoryDefinition>>(
            "TradableCategoryDefinitionReference", 
            new DatabaseElementSerializer<TradableCategoryDefinition>(this.Definition, Databases.GetDatabase<TradableCategoryDefinition>()));

        // On load, the saved subcategories replace the current list.
        this.tradableSubCategories = serializer.SerializeElement<TradableSubCategory>("Tradables", this.tradableSubCategories, SerializationOption.NotNull);
    }

    /// <summary>
    /// The same descriptor setup as Tradable: the category class descriptor, then the definition's
    /// descriptors, then one refresh.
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
