/*
 * Describes a datatable entry, loaded from XML, that lists the items an advertisement may feature
 * and what advertising costs. The Item elements are read as plain strings and converted once to
 * StaticString the first time Items is read. Each cost part is a CustomConstructionCost that
 * DepartmentOfTheTreasury turns into a figure for a given empire, and GetTotalCost combines those
 * figures.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class MarketplaceAdvertisementDefinition : DatatableElement
{
    private StaticString[] privateItems;

    public MarketplaceAdvertisementDefinition()
    {
    }

    [XmlElement]
    public CustomConstructionCost BaseCost { get; set; }

    [XmlElement]
    public CustomConstructionCost CostPerTurn { get; set; }

    [XmlElement]
    public CustomConstructionCost NotificationCost { get; set; }

    [XmlIgnore]
    public StaticString[] Items
    {
        get
        {
            // The cache is built only once. If no Item elements were loaded, Items stays null, and
            // PostDeserialization reports that as an error.
            if (this.privateItems == null && this.XmlSerializableItems != null)
            {
                this.privateItems = new StaticString[this.XmlSerializableItems.Length];
                for (int i = 0; i < this.privateItems.Length; i++)
                {
                    this.privateItems[i] = (StaticString)this.XmlSerializableItems[i];
                }
            }

            return this.privateItems;
        }
    }

    [XmlElement("Item")]
    public string[] XmlSerializableItems { get; set; }

    /// <summary>
    /// Adds the base cost, the per-turn cost times turns, and the notification cost only when it is
    /// requested. For example, base 10, per turn 2 and notification 5, over 3 turns with a
    /// notification, gives 10 + 6 + 5 = 21.
    /// </summary>
    public float GetTotalCost(Empire empire, int turns, bool notification)
    {
        float total = 0;

        total += this.GetBaseCost(empire);
        total += this.GetCostPerTurn(empire) * turns;

        if (notification)
        {
            total += this.GetNotificationCost(empire);
        }

        return total;
    }

    public float GetBaseCost(Empire empire)
    {
        return DepartmentOfTheTreasury.GetProductionCost(empire, this.BaseCost);
    }

    public float GetCostPerTurn(Empire empire)
    {
        return DepartmentOfTheTreasury.GetProductionCost(empire, this.CostPerTurn);
    }

    public float GetNotificationCost(Empire empire)
    {
        return DepartmentOfTheTreasury.GetProductionCost(empire, this.NotificationCost);
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // A missing item list is logged as an error; no empty array is put in its place.
        if (this.Items == null)
        {
            Data.LogError("{0} {1} has no items", this.GetType(), this.Name);
        }
    }
}
