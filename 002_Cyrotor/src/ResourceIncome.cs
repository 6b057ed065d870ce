using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

/// <summary>
/// Per-resource amounts keyed by resource definition name. The list keeps insertion order and the
/// dictionary gives lookup by name. Both hold the same item objects, so every add or remove has to
/// touch both.
/// </summary>
public class ResourceIncome : ISerializable
{
    public static float TradingCompanyHeadquartersModifier = 1.2f;
    public static float TradingCompanySubsidiaryModifier = 1.1f;
    public static float NeighbourModifier = 0.4f;

    private Dictionary<StaticString, ResourceIncomeItem> itemsByResourceName = new Dictionary<StaticString, ResourceIncomeItem>(26);
    private ReadOnlyCollection<ResourceIncomeItem> cachedResourceIncomeItems;
    private List<ResourceIncomeItem> items = new List<ResourceIncomeItem>(26);

    public ResourceIncome()
    {
    }

    /// <summary>
    /// Copies go through AddItem, so the new income gets its own item objects and changing them
    /// leaves the source untouched. Items in the source with the same name merge into one.
    /// </summary>
    public ResourceIncome(ResourceIncome copy)
        : this()
    {
        this.Add(copy);
    }

    public ResourceIncome(List<ResourceIncomeItem> items)
        : this()
    {
        // The given list is kept by reference, not copied, so later changes through either side
        // show in both.
        this.items = items;
        for (int i = 0; i < this.items.Count; i++)
        {
            this.itemsByResourceName[this.items[i].ResourceDefinitionName] = this.items[i];
        }
    }

    void ISerializable.SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    { }

    void ISerializable.SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // Only the list is saved, so on reading the name lookup is rebuilt from it. Dictionary.Add
        // throws if the saved list holds a resource name twice.
        this.items = serializer.SerializeElement<ResourceIncomeItem>("ResourceList", this.items);
        if (serializer.Mode == Serializer.SerializationMode.Reading)
        {
            this.itemsByResourceName.Clear();
            for (int i = 0; i < this.items.Count; i++)
            {
                this.itemsByResourceName.Add(this.items[i].ResourceDefinitionName, this.items[i]);
            }
        }
    }

    public ReadOnlyCollection<ResourceIncomeItem> Items
    {
        get
        {
            // The read-only view is created once and wraps the live list, so items added later
            // show through it.
            return this.cachedResourceIncomeItems ?? (this.cachedResourceIncomeItems = this.items.AsReadOnly());
        }
    }

    public int Count
    {
        get
        {
            // Counts entries, including items whose amount is zero.
            return this.itemsByResourceName.Count;
        }
    }

    public bool Empty
    {
        get
        {
            // An income whose items are all zero still counts as empty; only a positive amount
            // makes it non-empty.
            for (int i = 0; i < this.items.Count; i++)
            {
                if (this.items[i].Amount > 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// The operators build a new income and leave both operands unchanged.
    /// </summary>
    public static ResourceIncome operator +(ResourceIncome income, ResourceIncomeItem item)
    {
        ResourceIncome newIncome = new ResourceIncome(income);
        newIncome.AddItem(item);
        return newIncome;
    }

    public static ResourceIncome operator +(ResourceIncome lhs, ResourceIncome rhs)
    {
        ResourceIncome newIncome = new ResourceIncome(lhs);
        newIncome.Add(rhs);
        return newIncome;
    }

    /// <summary>
    /// Each amount is scaled, e.g. an amount of 10 times 1.5 gives 15.
    /// </summary>
    public static ResourceIncome operator *(ResourceIncome income, float factor)
    {
        ResourceIncome newIncome = new ResourceIncome(income);
        newIncome.Multiply(factor);
        return newIncome;
    }

    public static ResourceIncome operator /(ResourceIncome income, float divisor)
    {
        ResourceIncome newIncome = new ResourceIncome(income);
        newIncome.Divide(divisor);
        return newIncome;
    }

    /// <summary>
    /// Verifies if an item with the specific resource name is present.
    /// </summary>
    /// <param name="resourceName">Name of the resource to check.</param>
    /// <returns>True if the resource is present.</returns>
    public bool ContainsItem(StaticString resourceName)
    {
        return this.itemsByResourceName.ContainsKey(resourceName);
    }

    /// <summary>
    /// Finds the specified resource name. If the resource name doesn't exist a new instance of <see cref="ResourceIncomeItem"/> is created and returned.
    /// </summary>
    /// <param name="resourceName">The given <see cref="StaticString" />.</param>
    /// <returns>The desired instance of <see cref="ResourceIncomeItem"/>.</returns>
    public ResourceIncomeItem FindItem(StaticString resourceName)
    {
        // Looking up a missing name adds a zero item, which grows Count and Items. Use
        // ContainsItem to test without side effects.
        if (this.itemsByResourceName.ContainsKey(resourceName))
        {
            return this.itemsByResourceName[resourceName];
        }

        ResourceIncomeItem item = new ResourceIncomeItem(resourceName, 0f);
        this.itemsByResourceName.Add(resourceName, item);
        this.items.Add(item);

        return item;
    }

    /// <summary>
    /// Replaces the content with copies of the given items. The ratio is applied only within 0 to
    /// 1, e.g. 0.5 turns 8 into 4. The default of -1 and any value above 1 leave amounts unscaled.
    /// </summary>
    public void Set(ResourceIncome value, float ratio = -1)
    {
        this.items.Clear();
        this.itemsByResourceName.Clear();
        for (int i = 0; i < value.items.Count; i++)
        {
            this.AddItem(value.items[i]);
        }
        if (ratio >= 0 && ratio <= 1)
        {
            this.Multiply(ratio);
        }
    }

    /// <summary>
    /// Adds the income of the given resource income object to this.
    /// If any income item is not present in this object it is newly created.
    /// </summary>
    /// <param name="value">The income to add.</param>
    public void Add(ResourceIncome value)
    {
        for (int i = 0; i < value.items.Count; i++)
        {
            this.AddItem(value.items[i]);
        }
    }

    public void Add(StaticString resourceName, float amount)
    {
        ResourceIncomeItem item = this.FindItem(resourceName);
        // The item's Amount setter asserts the result is not negative, so a negative amount that
        // takes the total below zero trips the assertion.
        item.Amount += amount;
    }

    /// <summary>
    /// Subtracts the income of the given resource income object from this.
    /// If any income item is not present in this object it is newly created where the amount is negative.
    /// </summary>
    /// <param name="value">The income to subtract.</param>
    public void Remove(ResourceIncome value)
    {
        for (int i = 0; i < value.items.Count; i++)
        {
            this.RemoveItem(value.items[i]);
        }
    }

    public void AddItem(ResourceIncomeItem newItem)
    {
        ResourceIncomeItem item = this.FindItem(newItem.ResourceDefinitionName);
        item.Amount += newItem.Amount;
    }

    public void RemoveItem(ResourceIncomeItem value)
    {
        ResourceIncomeItem item = this.FindItem(value.ResourceDefinitionName);
        // Subtracting more than the current amount gives a negative value, which the Amount setter
        // asserts against.
        item.Amount -= value.Amount;
    }

    /// <summary>
    /// Multiplies all income items in this with the given factor.
    /// </summary>
    /// <param name="factor">The factor to apply.</param>
    public void Multiply(float factor)
    {
        for (int i = 0; i < items.Count; i++)
        {
            this.items[i].Amount *= factor;
        }
    }

    /// <summary>
    /// Unlike FindItem, a missing name adds no item and leaves the income unchanged.
    /// </summary>
    public void Multiply(StaticString resourceName, float factor)
    {
        ResourceIncomeItem item;
        if (!this.itemsByResourceName.TryGetValue(resourceName, out item))
        {
            return;
        }

        item.Amount *= factor;
    }

    /// <summary>
    /// Divides all income items in this with the given divisor.
    /// </summary>
    /// <param name="divisor">Must not be zero.</param>
    public void Divide(float divisor)
    {
        // Division is multiplication by the reciprocal, e.g. a divisor of 4 multiplies by 0.25.
        this.Multiply(1f / divisor);
    }

    public void Clean()
    {
        // Walks backwards so that RemoveAt does not shift items that are still to be checked.
        // Zero, negative and near-zero amounts are all dropped.
        for (int i = items.Count - 1; i >= 0; i--)
        {
            if (this.items[i].Amount <= float.Epsilon)
            {
                var name = this.items[i].ResourceDefinitionName;
                itemsByResourceName.Remove(name);
                this.items.RemoveAt(i);
            }
        }
    }

    public void ClearItems()
    {
        this.itemsByResourceName.Clear();
        this.items.Clear();
    }

    /// <summary>
    /// One "amount name" pair per item, separated by spaces; an empty income gives an empty string.
    /// </summary>
    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        for (int i = 0; i < this.items.Count; i++)
        {
            if (stringBuilder.Length > 0)
            {
                stringBuilder.Append(" ");
            }
            stringBuilder.Append(items[i].ToString());
        }
        return stringBuilder.ToString();
    }

    public string ToColorizedString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        for (int i = 0; i < this.items.Count; i++)
        {
            if (stringBuilder.Length > 0)
            {
                stringBuilder.Append(" ");
            }
            stringBuilder.Append(items[i].ToColorizedString());
        }
        return stringBuilder.ToString();
    }
}
