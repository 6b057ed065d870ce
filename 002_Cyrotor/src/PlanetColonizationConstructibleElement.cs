/*
 * Describes a planet-colonization constructible that sets its category and default class in the
 * constructor and needs a PlanetType, read from an XML attribute and checked after
 * deserialization.
 */
using System.Xml.Serialization;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Defines a <see cref="IndustryConstructibleElement"/>
/// </summary>
public class PlanetColonizationConstructibleElement : IndustryConstructibleElement
{
    #region StaticString readonly string

    public static readonly string ReadOnlyCategory = "CategoryPlanetColonization";

    #endregion

    #region StaticString readonly

    public static readonly string ReadOnlyDefaultClass = "ClassStarSystem";

    #endregion

    public PlanetColonizationConstructibleElement()
    {
        this.Category = ReadOnlyCategory;
        this.DefaultClass = ReadOnlyDefaultClass;
    }

    public override int AdditionalGUIDsCount
    {
        get { return 1; }
    }

    #region XML Serialization

    [XmlIgnore]
    public StaticString PlanetType { get; private set; }

    /// <summary>
    /// The string attribute and the StaticString PlanetType are one value: the getter reads
    /// PlanetType and the setter writes it.
    /// </summary>
    [XmlAttribute("PlanetType")]
    public string XmlSerializablePlanetType
    {
        get { return this.PlanetType; }
        set { this.PlanetType = value; }
    }

    #endregion

    #region Overiden from DatabaseElement

    public override void PostDeserialization()
    {
        base.PostDeserialization();
        // An absent or empty attribute is only logged, and PlanetType is left as it is.
        if (string.IsNullOrEmpty(this.XmlSerializablePlanetType))
        {
            Data.LogError("{0} {1} has an invalid PlanetType", this.GetType(), this.Name);
        }
    }

    #endregion
}
