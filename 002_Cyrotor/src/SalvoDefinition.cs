/*
 * Datatable entry read from XML as a Salvo element. It tells whether the salvo can be targeted,
 * lists its simulation descriptors as XML references, and gives projectile prefab choices.
 * GetProjectilePrefabName walks the prefab selections in order and returns the first one whose
 * prerequisites pass, or else the fallback name. GetDescriptors enumerates the descriptors
 * resolved from the references by a helper that receives the private descriptors field by
 * reference.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

[XmlRoot("Salvo")]
[XmlType("Salvo")]
public class SalvoDefinition : DatatableElement, IDescriptorEffectProvider
{
    // PROPERTIES
    public Cyrotor.StaticString DefaultClass { get { return defaultClass; } }
    /// <summary>
    /// The constructor also sets this to false, and DefaultValue(false) lets XmlSerializer leave
    /// the attribute out when it writes false.
    /// </summary>
    [XmlAttribute("AvailableAsTarget")]
    [DefaultValue(false)]
    public bool AvailableAsTarget { get; set; }

    /// <summary>
    /// Gets the descriptors.
    /// </summary>
    /// <value>The descriptors.</value>
    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get { return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors); }
    }

    [XmlElement(typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    [XmlElement(typeof(ProjectilePrefabSelection), ElementName = "ProjectilePrefab")]
    public ProjectilePrefabSelection[] ProjectilePrefabs { get; set; }

    [XmlElement("ProjectilePrefabFallback")]
    public string ProjectilePrefabFallback { get; set; }

    // FIELDS
    private static Cyrotor.StaticString defaultClass = "ClassSalvo";
    private SimulationDescriptor[] descriptors;

    // METHODS
    public SalvoDefinition()
    {
        AvailableAsTarget = false;
    }

    /// <summary>
    /// Order matters: with selection A whose prerequisites fail and selection B with none, B's name
    /// is returned. If nothing passes or the array is null, ProjectilePrefabFallback is returned,
    /// and it may itself be null.
    /// </summary>
    public string GetProjectilePrefabName(PrerequisiteContext prerequisiteContext)
    {
        if (this.ProjectilePrefabs != null)
        {
            for (int index = 0; index < this.ProjectilePrefabs.Length; index++)
            {
                if (this.ProjectilePrefabs[index].IsValid(prerequisiteContext))
                {
                    return this.ProjectilePrefabs[index].PrefabName;
                }
            }
        }
        return this.ProjectilePrefabFallback;
    }
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        var index = 0;
        // The Descriptors property is read on every step, so the resolving helper runs once per
        // element and once more for the final length check.
        while (index < this.Descriptors.Length)
        {
            yield return this.Descriptors[index];
            index++;
        }
    }

    public class ProjectilePrefabSelection : IPrerequisiteProvider
    {
        public ProjectilePrefabSelection()
        {
        }

        [XmlElement(typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
        [XmlElement(typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
        public Prerequisite[] Prerequisites { get; set; }

        [XmlElement("PrefabName")]
        public string PrefabName { get; set; }

        public bool IsValid(PrerequisiteContext prerequisiteContext)
        {
            // A selection without prerequisites always matches, even with a null context, while
            // one with prerequisites fails when the context is null.
            if (this.Prerequisites == null)
            {
                return true;
            }
            if (prerequisiteContext == null)
            {
                return false;
            }
            // Every prerequisite must pass, and the first one that fails ends the check.
            for (int index = 0; index < this.Prerequisites.Length; index++)
            {
                if (!this.Prerequisites[index].Check(prerequisiteContext))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
