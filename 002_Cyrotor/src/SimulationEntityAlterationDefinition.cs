/*
 * Applies or removes a simulation descriptor, named by reference in XML, on a game entity as an
 * alteration. The descriptor is resolved from the descriptor database on first use and then cached
 * in a field. ApplyAlteration and RemoveAlteration both try the entity first as a
 * SimulationObjectWrapper and otherwise fall back to an ISimulationObjectProvider that has a
 * simulation object. They refresh afterwards only when asked, and entities with neither get a
 * warning.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class SimulationEntityAlterationDefinition : EntityAlterationDefinition
{
    /// <summary>
    /// Cache for the resolved descriptor; once set, the getter returns it without consulting the
    /// database again, even if the reference is later set to another value.
    /// </summary>
    private SimulationDescriptor descriptor;
    public SimulationEntityAlterationDefinition()
        : base()
    { }

    /// <summary>
    /// Returns null and logs an error when the database is not loaded or does not hold
    /// SimulationDescriptorReference; both methods below treat null as nothing to apply or remove.
    /// </summary>
    [XmlIgnore]
    public SimulationDescriptor SimulationDescriptor
    {
        get
        {
            if (this.descriptor != null)
                return this.descriptor;

            IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
            if (simulationDescriptorDatabase == null)
            {
                Game.LogError("The simulation descriptor database is not loaded.");
                return null;
            }

            // TryGetValue writes straight into the cache field, so a successful lookup is cached
            // by this single call.
            if (!simulationDescriptorDatabase.TryGetValue(this.SimulationDescriptorReference, out this.descriptor))
            {
                Diagnostics.LogError(Diagnostics.Flags.Simulation, "Can't retrieve the simulation descriptor {0} from database.", this.SimulationDescriptorReference);
                return null;
            }

            return this.descriptor;
        }
    }

    [XmlIgnore]
    public StaticString SimulationDescriptorReference { get; protected set; }

    /// <summary>
    /// String mirror of SimulationDescriptorReference for XML, read from the DescriptorReference
    /// attribute.
    /// </summary>
    [XmlAttribute(AttributeName = "DescriptorReference")]
    public string XmlSerializableSimulationDescriptorReference
    {
        get { return this.SimulationDescriptorReference; }
        set { this.SimulationDescriptorReference = value; }
    }

    /// <summary>
    /// Refuses serializable descriptors with a warning. A null entity takes the fallback path and
    /// ends in the no-simulation-object warning, since casting null with as gives null.
    /// </summary>
    public override void ApplyAlteration(IGameEntity gameEntity, bool refresh)
    {
        if (this.SimulationDescriptor == null)
        {
            Diagnostics.LogWarning(Diagnostics.Flags.Simulation, "Can't apply the simulation entity alteration because there is no descriptor set.");
            return;
        }

        if (this.SimulationDescriptor.IsSerializable)
        {
            Diagnostics.LogWarning(Diagnostics.Flags.Simulation, "{0} should not be applied as an Alteration as it is Serializable.", this.SimulationDescriptor.Name);
            return;
        }

        SimulationObjectWrapper simulationObjectWrapper = gameEntity as SimulationObjectWrapper;
        if (simulationObjectWrapper != null)
        {
            // The wrapper receives the descriptor through its own AddDescriptor; Refresh is called
            // only when refresh is true, so several alterations can be added before a single
            // refresh.
            simulationObjectWrapper.AddDescriptor(this.SimulationDescriptor, false);
            if (refresh)
            {
                simulationObjectWrapper.Refresh(false);
            }
        }
        else
        {
            ISimulationObjectProvider simulationObjectProvider = gameEntity as ISimulationObjectProvider;
            if (simulationObjectProvider != null && simulationObjectProvider.SimulationObject != null)
            {
                simulationObjectProvider.SimulationObject.AddDescriptor(this.SimulationDescriptor);
                if (refresh)
                {
                    simulationObjectProvider.SimulationObject.Refresh();
                }
            }
            else
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Simulation, "Can't apply the simulation entity alteration because the game entity does not have any simulation object. Check your filters.");
            }
        }
    }

    /// <summary>
    /// Unlike ApplyAlteration, a null entity throws ArgumentNullException here instead of reaching
    /// the warning path.
    /// </summary>
    public override void RemoveAlteration(IGameEntity gameEntity, bool refresh)
    {
        if (gameEntity == null)
        {
            throw new ArgumentNullException("gameEntity");
        }

        if (this.SimulationDescriptor == null)
        {
            Diagnostics.LogWarning(Diagnostics.Flags.Simulation, "Can't remove the simulation entity alteration because there is no descriptor set.");
            return;
        }

        SimulationObjectWrapper simulationObjectWrapper = gameEntity as SimulationObjectWrapper;
        if (simulationObjectWrapper != null)
        {
            // A wrapper without a simulation object is skipped silently with no warning, unlike
            // the provider path below.
            if (simulationObjectWrapper.SimulationObject == null)
            {
                return;
            }
            else
            {
                simulationObjectWrapper.RemoveDescriptor(this.SimulationDescriptor);
                if (refresh)
                {
                    simulationObjectWrapper.Refresh(false);
                }
            }
        }
        else
        {
            ISimulationObjectProvider simulationObjectProvider = gameEntity as ISimulationObjectProvider;
            if (simulationObjectProvider != null && simulationObjectProvider.SimulationObject != null)
            {
                simulationObjectProvider.SimulationObject.RemoveDescriptor(this.SimulationDescriptor);
                if (refresh)
                {
                    simulationObjectProvider.SimulationObject.Refresh();
                }
            }
            else
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Simulation, "Can't remove the simulation entity alteration because the game entity does not have any simulation object. Check your filters.");
            }
        }
    }
}
