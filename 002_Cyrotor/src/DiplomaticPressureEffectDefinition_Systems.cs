/*
 * Defines a turn-limited pressure effect that applies descriptors to the initiator's colonized
 * systems bordering the target empire and to fleets docked there. Descriptor lists come from XML
 * references and are resolved lazily into cached arrays. FillSystems decides which systems
 * qualify, and CreateDiplomaticPressureEffect wraps this definition in a
 * DiplomaticPressureEffect_Systems.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

public class DiplomaticPressureEffectDefinition_Systems : DiplomaticPressureEffectDefinition_Turns
{
    /// <summary>
    /// Resolved-descriptor cache, null until the system descriptor property is first read.
    /// </summary>
    private SimulationDescriptor[] systemDescriptors;

    private SimulationDescriptor[] fleetDescriptors;

    public DiplomaticPressureEffectDefinition_Systems()
    {
    }

    [XmlIgnore]
    public SimulationDescriptor[] SystemDescriptors
    {
        get
        {
            // The cache field is passed by ref so the resolver can store its result; while it
            // remains null, every read calls the resolver again.
            return this.systemDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSystemDescriptorReferences, ref this.systemDescriptors);
        }
    }

    [XmlIgnore]
    public SimulationDescriptor[] FleetDescriptors
    {
        get
        {
            return this.fleetDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableFleetDescriptorReferences, ref this.fleetDescriptors);
        }
    }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SystemDescriptor")]
    public SimulationDescriptorReference[] XmlSerializableSystemDescriptorReferences { get; set; }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "FleetDescriptor")]
    public SimulationDescriptorReference[] XmlSerializableFleetDescriptorReferences { get; set; }

    public override DiplomaticPressureEffect CreateDiplomaticPressureEffect(params object[] args)
    {
        // At least two arguments are required, and any beyond the two empires are ignored.
        if (args.Length < 2)
        {
            throw new ArgumentException("Expecting 2 arguments.");
        }

        Empire initiatorEmpire = args[0] as Empire;
        Empire targetEmpire = args[1] as Empire;
        if (initiatorEmpire == null || targetEmpire == null)
        {
            throw new ArgumentException("Expecting arguments of type (Empire, Empire).");
        }

        return new DiplomaticPressureEffect_Systems(this, new DiplomaticPressureEffectContext(initiatorEmpire, targetEmpire));
    }

    /// <summary>
    /// Appends each initiator system that has at least one neighbour owned by the target and not in
    /// the Lost state, without clearing the list first. Example: a system bordering two target
    /// systems is added once, thanks to alreadyAdded.
    /// </summary>
    public void FillSystems(Empire initiatorEmpire, Empire targetEmpire, List<ColonizedStarSystem> ownerSystems)
    {
        DepartmentOfTheInterior departmentOfTheInterior = initiatorEmpire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);
        for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem system = departmentOfTheInterior.ColonizedStarSystems[i];
            bool alreadyAdded = false;
            foreach (ColonizedStarSystem neighbour in system.GetNeighbours(initiatorEmpire))
            {
                if ((neighbour.State == StarSystemState.Lost) || (neighbour.Empire != targetEmpire))
                {
                    continue;
                }

                if (!alreadyAdded)
                {
                    ownerSystems.Add(system);
                    alreadyAdded = true;
                }
            }
        }
    }
}
