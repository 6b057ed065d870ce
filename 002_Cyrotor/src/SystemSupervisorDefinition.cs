/*
 * Holds a supervisor's policy flags and its list of weighted gains, and scores gain providers
 * against that list. PostDeserialization turns the gains into a name-to-weight lookup.
 * ComputeGainWeight uses that lookup to sum a provider's gains, each multiplied by the weight
 * defined for its name. It must therefore run only after PostDeserialization has filled the
 * lookup.
 */
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using System.Xml.Serialization;

using Diagnostics = Cyrotor.Diagnostics;

/// <summary>
/// Provides a way to serialize supervisor gain provider.
/// </summary>
public class SystemSupervisorDefinition : DatatableElement
{
    public class SystemAutomatonPolicy
    {
        [XmlAttribute]
        public bool CanQueueConstructions { get; set; }

        [XmlAttribute]
        public bool CanMovePopulations { get; set; }
    }
    /// <summary>
    /// Filled by PostDeserialization. It stays null until then, so calling ComputeGainWeight
    /// earlier fails at the lookup.
    /// </summary>
    private Dictionary<Cyrotor.StaticString, float> weightPerGainName;

    public SystemSupervisorDefinition()
    {
    }

    [XmlElement]
    public SystemAutomatonPolicy Policy { get; set; }

    [XmlArray("Gains")]
    [XmlArrayItem("Gain")]
    public SupervisorGain[] Gains { get; set; }

    /// <summary>
    /// Post deserialization method.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();

        this.weightPerGainName = new Dictionary<Cyrotor.StaticString, float>(this.Gains.Length);
        for (int i = 0; i < this.Gains.Length; i++)
        {
            // When a gain name repeats, the first entry's weight is kept and each later duplicate
            // is logged and skipped.
            if (this.weightPerGainName.ContainsKey(this.Gains[i].Name))
            {
                Diagnostics.Log(Diagnostics.Flags.Datatable, "System supervisor '{0}' already defines a gain for '{1}'.", this.Name, this.Gains[i].Name);
                continue;
            }
            this.weightPerGainName.Add(this.Gains[i].Name, this.Gains[i].Weight);
        }
    }

    /// <summary>
    /// Computes the gain weight.
    /// </summary>
    /// <param name="gainProvider"></param>
    /// <returns></returns>
    public float ComputeGainWeight(ISupervisorGainProvider gainProvider, Cyrotor.StaticString tag = null, Cyrotor.StaticString ignoredResource = null)
    {
        if (gainProvider == null)
        {
            throw new System.ArgumentNullException("gainProvider");
        }

        if (gainProvider.SupervisorGains == null)
        {
            return 0;
        }

        float weight = 0f;
        for (int i = 0; i < gainProvider.SupervisorGains.Length; i++)
        {
            SupervisorGain supervisorGain = gainProvider.SupervisorGains[i];

            // A non-empty tag limits the sum to gains carrying that tag. A null or empty tag
            // counts every gain.
            if (!Cyrotor.StaticString.IsNullOrEmpty(tag) && !supervisorGain.Tags.Contains(tag))
            {
                continue;
            }

            if (!Cyrotor.StaticString.IsNullOrEmpty(ignoredResource) && supervisorGain.Name == ignoredResource)
            {
                continue;
            }

            float defGainWeight = 0f;
            // For example, a provider gain of weight 2 whose name is defined with weight 0.5 adds
            // 1. Names missing from the definition add nothing and are logged.
            if (this.weightPerGainName.TryGetValue(supervisorGain.Name, out defGainWeight))
            {
                weight += supervisorGain.Weight * defGainWeight;
            }
            else
            {
                Diagnostics.Log(Diagnostics.Flags.Datatable, "System supervisor '{0}' does not define gain of type '{1}.'", this.Name, supervisorGain.Name);
            }
        }

        return weight;
    }

    public SupervisorGain GetHighestSupervisorGain()
    {
        SupervisorGain highest = null;
        for (int i = 0; i < Gains.Length; i++)
        {
            var gain = Gains[i];
            // The strict comparison keeps the earliest gain on ties. An empty Gains array returns
            // null.
            if (highest == null || gain.Weight > highest.Weight)
            {
                highest = gain;
            }
        }

        return highest;
    }
}
