/*
 * Names a politics experience tier as a range of scores. MinValue and MaxValue default to the
 * float extremes, so an unset bound leaves that side open.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class PoliticsExperienceStatusDefinition : DatatableElement
{
    public static readonly StaticString MinimalExperienceName = (StaticString)"PoliticsExperience0";

    public PoliticsExperienceStatusDefinition()
    {
        this.MinValue = float.MinValue;
        this.MaxValue = float.MaxValue;
    }

    [XmlAttribute("MinValue")]
    [DefaultValue(float.MinValue)]
    public float MinValue { get; set; }

    [XmlAttribute("MaxValue")]
    [DefaultValue(float.MaxValue)]
    public float MaxValue { get; set; }

    /// <summary>
    /// The range is half-open: with MinValue 0 and MaxValue 10, 0 is in range and 10 is not.
    /// </summary>
    public bool InRange(float value)
    {
        return this.MinValue <= value && value < this.MaxValue;
    }
}
