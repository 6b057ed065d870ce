/*
 * Data-table entry for a temporary effect, read from XML: its simulation path, base duration,
 * descriptors, categories and flags. Effects are built through CreateTemporaryEffect, which a
 * subclass can override to return another effect type. GetDuration scales the duration by the
 * empire's game speed with the same rounding that TemporaryEffect uses.
 */
using Cyrotor;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

public class TemporaryEffectDefinition : DatatableElement, ICategoryProvider, IDescriptorEffectProvider
{
  /// <summary>
  /// Class name that DefaultClass returns for every instance.
  /// </summary>
  public static readonly StaticString DefaultClassReadOnly = new StaticString("ClassEmpire");
  private SimulationDescriptor[] descriptors;

  [XmlAttribute("Silent")]
  [DefaultValue(false)]
  public bool Silent { get; set; }

  [XmlIgnore]
  public virtual StaticString Category { get; protected set; }

  /// <summary>
  /// String form used for XML, while Category holds the StaticString; SubCategory below works the
  /// same way.
  /// </summary>
  [XmlAttribute("Category")]
  public string XmlSerializableCategory
  {
    get
    {
      return (string) this.Category;
    }
    set
    {
      this.Category = (StaticString) value;
    }
  }

  [XmlIgnore]
  public virtual StaticString SubCategory { get; protected set; }

  [XmlAttribute("SubCategory")]
  public string XmlSerializableSubCategory
  {
    get
    {
      return (string) this.SubCategory;
    }
    set
    {
      this.SubCategory = (StaticString) value;
    }
  }

  [XmlIgnore]
  public SimulationPath Path { get; protected set; }

  /// <summary>
  /// The path is written as its string form and parsed into a SimulationPath when read.
  /// </summary>
  [XmlElement(ElementName = "Path", Type = typeof (string))]
  public string XmlSerializablePath
  {
    get
    {
      return this.Path.ToString();
    }
    set
    {
      this.Path = new SimulationPath(value);
    }
  }

  /// <summary>
  /// Base turn count before game speed scaling.
  /// </summary>
  [XmlAttribute("Duration")]
  public int Duration { get; set; }

  [XmlAttribute("StopOnWar")]
  [DefaultValue(false)]
  public bool StopOnWar { get; set; }

  /// <summary>
  /// DefaultValue only tells the XML serializer which value to leave out when writing. It does not
  /// give the property an initial value, so Hidden starts as false until the XML sets it.
  /// </summary>
  [XmlAttribute("Hidden")]
  [DefaultValue(true)]
  public bool Hidden { get; set; }

  public StaticString DefaultClass
  {
    get
    {
      return TemporaryEffectDefinition.DefaultClassReadOnly;
    }
  }

  /// <summary>
  /// Built from the XML references on the first access, with the descriptors field passed by ref to
  /// the helper, whose result is returned.
  /// </summary>
  [XmlIgnore]
  public SimulationDescriptor[] Descriptors
  {
    get
    {
      if (this.descriptors == null)
        return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
      return this.descriptors;
    }
  }

  [XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof (SimulationDescriptorReference))]
  public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

  internal bool DisplayInDebugUI { get; set; }

  public virtual TemporaryEffect CreateTemporaryEffect(SimulationObjectWrapper context, float durationMultiplier, params object[] parameters)
  {
    return new TemporaryEffect(this, context, durationMultiplier);
  }

  /// <summary>
  /// Example: Duration 4 at multiplier 1.25 gives 5, and at 1.1 gives 4.4, which is rounded up to
  /// 5.
  /// </summary>
  public int GetDuration(Empire empire)
  {
    return (int) Math.Ceiling((double) (this.Duration * empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier)));
  }

  /// <summary>
  /// Goes through Descriptors, so the first call resolves the XML references.
  /// </summary>
  public IEnumerable<SimulationDescriptor> GetDescriptors()
  {
    return this.Descriptors;
  }
}
