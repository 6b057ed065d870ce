/*
 * Describes a curiosity-expedition constructible whose category and default class are set in the
 * constructor and whose ignored context tags are a fixed pair of class names.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// Defines a <see cref="IndustryConstructibleElement"/>.
/// </summary>
public class PlanetCuriosityExpeditionDefinition : IndustryConstructibleElement
{
    public PlanetCuriosityExpeditionDefinition()
    {
        // The static fields used here are declared further down, but static initializers run
        // before any instance constructor, so they are already set.
        this.Category = ReadOnlyCategory;
        this.DefaultClass = ReadOnlyDefaultClass;
    }

    #region Overrides of IndustryConstructibleElement

    public override Tags IgnoreContextTags
    {
        get
        {
            return ReadOnlyIgnoreContextTags;
        }
    }

    #endregion

    public static readonly string ReadOnlyCategory = "CategoryPlanetCuriosityExpedition";
    public static readonly string ReadOnlyDefaultClass = "ClassPlanet";
    public static readonly Tags ReadOnlyIgnoreContextTags = new Tags(new object[] { "ClassPlanet", "ClassColonizedPlanet" });

    [XmlAttribute]
    public int Priority { get; set; }

    [XmlAttribute]
    public string TargetType { get; set; }

    [XmlAttribute, DefaultValue(false)]
    public bool CanTargetUncolonizedPlanets { get; set; }
}
