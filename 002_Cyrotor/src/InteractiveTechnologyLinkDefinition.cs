/*
 * Extends a technology link definition with a list of costs read from XML. The serializer reads
 * Cost and CustomCost elements into an object array, and that array is cast into the ICost array
 * that callers use.
 */
#region
using System;
using System.Linq;
using System.Xml.Serialization;
#endregion

public class InteractiveTechnologyLinkDefinition : TechnologyLinkDefinition, ICostProvider
{
    public InteractiveTechnologyLinkDefinition()
        : base()
    { }

    [XmlIgnore]
    public ICost[] Costs { get; set; }

    /// <summary>
    /// A null array from the serializer leaves Costs null rather than empty.
    /// </summary>
    [XmlElement(ElementName = "Cost", Type = typeof(ConstructionCost))]
    [XmlElement(ElementName = "CustomCost", Type = typeof(CustomConstructionCost))]
    public object[] XmlSerializableCostElements { get { return this.Costs; } set { this.Costs = value?.Cast<ICost>().ToArray(); } }

    [XmlIgnore]
    public IStock[] CurrentStocks
    {
        get { throw new NotImplementedException("CurrentStocks"); }
    }

    public CostReduction[] CostReductions
    {
        get { throw new NotImplementedException("CostReductions"); }
    }

    public float BuyoutCostModifier
    {
        get { throw new NotImplementedException("BuyoutCostModifier"); }
    }
}
