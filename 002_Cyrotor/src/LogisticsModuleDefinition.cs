/*
 * Describes a support module that collects resources and adds its own post-load check. That check
 * runs after the base checks and requires a "ModuleLogistics" descriptor. The resource names read
 * from XML as plain strings are turned into a StaticString array on first use. HasResource
 * searches that cached array.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

[XmlRoot("LogisticsModule"), XmlType("LogisticsModule")]
public class LogisticsModuleDefinition : SupportModuleDefinition
{
    /// <summary>
    /// Looked up by name at top level and in each category group. When it is missing, an error is
    /// logged rather than an exception thrown.
    /// </summary>
    private static readonly StaticString RequiredSimulationDescriptorName = "ModuleLogistics";

    /// <summary>
    /// Cache filled by CollectibleResources on first read.
    /// </summary>
    private StaticString[] privateCollectibleResources;

    public LogisticsModuleDefinition()
    {
    }

    #region IXmlSerializable Members
    /// <summary>
    /// The base call runs first, so a missing "ClassModuleSupport" descriptor throws before the
    /// logistics checks run. The checks below only log, and loading carries on.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();
        // An error is logged here, but the method does not return, so the descriptor check still
        // runs.
        if (this.CollectibleResources == null)
        {
            Data.LogError("The LogisticsModuleDefinition '{0}' has no Resources.", this.Name);
        }

        bool isFound = false;
        if (XmlSerializableSimulationDescriptorReferences != null)
        {
            for (int i = 0; i < XmlSerializableSimulationDescriptorReferences.Length; i++)
            {
                if (XmlSerializableSimulationDescriptorReferences[i].Name == RequiredSimulationDescriptorName)
                {
                    isFound = true;
                    break;
                }
            }
        }

        // The category groups are searched only when no top-level reference matched. The inner
        // break leaves only the inner loop, but isFound stays true.
        if (!isFound && CategorizedSimulationDescriptors != null)
        {
            for (int i = 0; i < CategorizedSimulationDescriptors.Length; i++)
            {
                for (int j = 0; j < CategorizedSimulationDescriptors[i].XmlSerializableSimulationDescriptorReferences.Length; j++)
                {
                    if (CategorizedSimulationDescriptors[i].XmlSerializableSimulationDescriptorReferences[j].Name == RequiredSimulationDescriptorName)
                    {
                        isFound = true;
                        break;
                    }
                }
            }
        }

        if (!isFound)
        {
            Data.LogError("The LogisticsModuleDefinition '{0}' must provide the descriptor '{1}'.", this.Name, RequiredSimulationDescriptorName);
        }
    }
    #endregion

    #region xml properties
    [XmlIgnore]
    public StaticString[] CollectibleResources
    {
        get
        {
            // The array is built once, from the XML strings, the first time they are non-null.
            // Later changes to XmlSerializableCollectibleResources are not seen. With no Resource
            // elements it stays null.
            if (this.privateCollectibleResources == null && this.XmlSerializableCollectibleResources != null)
            {
                this.privateCollectibleResources = new StaticString[XmlSerializableCollectibleResources.Length];
                for (int i = 0; i < this.privateCollectibleResources.Length; i++)
                {
                    this.privateCollectibleResources[i] = this.XmlSerializableCollectibleResources[i];
                }
            }
            return this.privateCollectibleResources;
        }
    }

    /// <summary>
    /// Each Resource element becomes one string. A definition with none leaves this property null.
    /// </summary>
    [XmlElement(ElementName = "Resource")]
    public string[] XmlSerializableCollectibleResources { get; set; }
    #endregion

    /// <summary>
    /// Linear scan with StaticString equality. It returns false when the definition lists no
    /// resources, for example when it is asked for any name after loading with zero Resource
    /// elements.
    /// </summary>
    public bool HasResource(StaticString resourceDefinitionName)
    {
        if (this.CollectibleResources == null)
        {
            return false;
        }
        for (int i = 0; i < this.CollectibleResources.Length; i++)
        {
            if (this.CollectibleResources[i] == resourceDefinitionName)
            {
                return true;
            }
        }
        return false;
    }
}
