/*
 * Adds a set of simulation descriptors to a target's simulation object when the quest effect is
 * applied, and removes the same set when it is removed. The descriptors are listed in XML as
 * references and resolved to SimulationDescriptor objects on first use through the Descriptors
 * property. Apply and Remove use the same lookup: the context object is first treated as a
 * SimulationObjectWrapper, then as an ISimulationObjectProvider, and any other object is logged as
 * an error and left untouched. After changing descriptors, each method refreshes the target once.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Add/Remove descriptors
/// </summary>
public class QuestEffectAddDescriptorsDefinition : QuestEffectDefinition, IDescriptorEffectProvider
{
    #region Constant Default Values
    public static readonly StaticString DefaultClassReadOnly = (StaticString)"ClassEmpire";
    #endregion

    #region Fields
    /// <summary>
    /// Cache for the resolved descriptors. It stays null until Descriptors first resolves the XML
    /// references.
    /// </summary>
    private SimulationDescriptor[] descriptors;
    #endregion

    #region Default Class
    public QuestEffectAddDescriptorsDefinition()
    {
    }
    #endregion

    #region Properties
    /// <summary>
    /// The default class.
    /// </summary>
    public StaticString DefaultClass
    {
        get
        {
            return TemporaryEffectDefinition.DefaultClassReadOnly;
        }
    }

    /// <summary>
    /// Gets the simulations descriptors references.
    /// </summary>
    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            // Resolves lazily. Once the field is set, the ?? returns it directly. Before that, the
            // field is passed by ref so the helper can store its result in it.
            return this.descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
        }
    }
    #endregion

    #region XML Serialization
    /// <summary>
    /// Filled by the XML serializer from repeated SimulationDescriptorReference elements.
    /// Descriptors reads it only while its cache is still null.
    /// </summary>
    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences
    {
        get;
        set;
    }
    #endregion

    public override void Apply(object context)
    {
        SimulationObject simulationObject = null;
        // The wrapper test comes first. An object that is both a wrapper and a provider is
        // therefore refreshed through the wrapper's Refresh(false), not the bare simulation
        // object's Refresh().
        SimulationObjectWrapper simulationObjectWrapper = context as SimulationObjectWrapper;
        if (simulationObjectWrapper != null)
        {
            simulationObject = simulationObjectWrapper.SimulationObject;
        }
        else
        {
            ISimulationObjectProvider simulationObjectProvider = context as ISimulationObjectProvider;
            if (simulationObjectProvider != null)
            {
                simulationObject = simulationObjectProvider.SimulationObject;
            }
        }
        if (simulationObject != null)
        {
            // All descriptors are added before a single refresh, so the target is refreshed once
            // per application rather than once per descriptor.
            foreach (SimulationDescriptor descriptor in this.GetDescriptors())
            {
                simulationObject.AddDescriptor(descriptor);
            }
            if (simulationObjectWrapper != null)
            {
                simulationObjectWrapper.Refresh(false);
            }
            else
            {
                simulationObject.Refresh();
            }
        }
        else
        {
            Quest.LogError("[Quests][Effects] Unable to apply QuestEffectAddDescriptor : context {0} is invalid. It should be a simulation object wrapper or a simulation object provider", new object[]
            {
                context.ToString()
            });
        }
    }

    public override void Remove(object context)
    {
        SimulationObject simulationObject = null;
        SimulationObjectWrapper simulationObjectWrapper = context as SimulationObjectWrapper;
        if (simulationObjectWrapper != null)
        {
            simulationObject = simulationObjectWrapper.SimulationObject;
        }
        else
        {
            ISimulationObjectProvider simulationObjectProvider = context as ISimulationObjectProvider;
            if (simulationObjectProvider != null)
            {
                simulationObject = simulationObjectProvider.SimulationObject;
            }
        }
        if (simulationObject != null)
        {
            // Removes the same resolved set that Apply adds. The wrapper-or-provider lookup above
            // matches the one in Apply.
            foreach (SimulationDescriptor descriptor in this.GetDescriptors())
            {
                simulationObject.RemoveDescriptor(descriptor);
            }
            if (simulationObjectWrapper != null)
            {
                simulationObjectWrapper.Refresh(false);
            }
            else
            {
                simulationObject.Refresh();
            }
        }
        else
        {
            Quest.LogError("[Quests][Effects] Unable to remove QuestEffectAddDescriptor : context {0} is invalid. It should be a simulation object or a simulation object wrapper", new object[]
            {
                context.ToString()
            });
        }
    }

    /// <summary>
    /// Gives IDescriptorEffectProvider callers the same descriptors that Apply and Remove act on.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.Descriptors;
    }
}
