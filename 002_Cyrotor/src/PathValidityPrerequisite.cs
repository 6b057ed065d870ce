/*
 * Base for prerequisites that test a simulation object against a simulation path. The XML text is
 * a descriptor reference. Setting it builds a SimulationPath from the subclass's DescriptorPath
 * and that reference, joined by a comma. Check evaluates that path on the context's simulation
 * object and flips the result when Inverted is set.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public abstract class PathValidityPrerequisite : Prerequisite
{
    private SimulationPath simulationPath;

    public PathValidityPrerequisite()
    {

    }

    public PathValidityPrerequisite(string descriptorReference, bool inverted, params string[] flags)
        : base(inverted, flags)
    {
        // This runs before a derived constructor body, and the setter reads DescriptorPath, so
        // that override must not depend on fields the body sets.
        PrerequisiteContent = descriptorReference;
    }

    [XmlIgnore]
    public StaticString SimulationDescriptorReference { get; private set; }

    [XmlIgnore]
    protected abstract string DescriptorPath { get; }

    [XmlText]
    public override string PrerequisiteContent
    {
        get
        {
            // With no reference yet, the content reads back as empty rather than null.
            if (this.SimulationDescriptorReference == null)
            {
                return string.Empty;
            }

            return this.SimulationDescriptorReference.ToString();
        }

        set
        {
            this.SimulationDescriptorReference = value;
            // Example: a DescriptorPath of P and a reference R give the path text "P,R".
            this.simulationPath = new SimulationPath(string.Format("{0},{1}", this.DescriptorPath, value));
        }
    }

    public bool Check(SimulationObject simulationObject)
    {
        if (simulationObject == null)
        {
            throw new ArgumentNullException("simulationObject");
        }

        // Only reachable before any content is set; such a prerequisite passes.
        if (this.simulationPath == null)
        {
            Diagnostics.LogError("Invalid technology prerequisite.");
            return true;
        }

        bool valid = this.simulationPath.IsSimulationObjectValid(simulationObject);
        if (this.Inverted)
        {
            return !valid;
        }

        return valid;
    }

    public override bool Check(PrerequisiteContext context)
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }

        return this.Check(context.SimulationObject);
    }

    public override string ToString()
    {
        if (this.simulationPath == null)
        {
            return "Empty prerequisite";
        }

        return this.simulationPath.ToString();
    }
}
