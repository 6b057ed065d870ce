/*
 * Checks whether the object reached for one named politics has a support level at least equal to a
 * required amount. The amount comes from the element's XML text and the politics name from its
 * Politics attribute. The path is chosen from a shared per-politics table, while the property name
 * stays fixed.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Reflection.Emit;
using System.Xml.Serialization;
using UnityEngine;

public class SupportPrerequisite : Prerequisite
{
    /// <summary>
    /// The same property is read for every politics, and the politics only selects which object is
    /// read.
    /// </summary>
    private static readonly StaticString PropertyName = "SupportLevel";

    public SupportPrerequisite()
    {
    }

    [XmlIgnore]
    public int SupportLevel { get; private set; }

    [XmlText]
    public override string PrerequisiteContent
    {
        get
        {
            return this.SupportLevel.ToString();
        }

        set
        {
            // int.Parse throws on non-integer text, so bad content fails at load time.
            this.SupportLevel = int.Parse(value);
        }
    }

    [XmlIgnore]
    public StaticString PoliticsName { get; private set; }

    [XmlAttribute("Politics")]
    public string XmlSerializablePoliticsName
    {
        get
        {
            return this.PoliticsName;
        }
        
        set
        {
            this.PoliticsName = value;
        }
    }

    public override bool Check(PrerequisiteContext context)
    {
        if (context == null)
        {
            throw new NullReferenceException("context");
        }

        return this.Check(context.SimulationObject);
    }

    public bool Check(SimulationObject simulationObject)
    {
        if (simulationObject == null)
        {
            throw new NullReferenceException("simulationObject");
        }

        // Picks the path registered for this politics name in the shared per-politics table.
        SimulationPath path = DepartmentOfDomesticAffairs.SimulationPathsPerPolitics[this.PoliticsName];
        SimulationObject firstValidatedObject = path.GetFirstValidatedObject(simulationObject);
        // When no object is found the check fails, even if the prerequisite is inverted.
        if (firstValidatedObject == null)
        {
            return false;
        }

        // The value is rounded first, so a support of 2.4 becomes 2 and fails a level of 3.
        bool isChecked = Mathf.RoundToInt(firstValidatedObject.GetPropertyValue(PropertyName)) >= this.SupportLevel;
        if (base.Inverted)
        {
            return !isChecked;
        }

        return isChecked;
    }

    public override string ToString()
    {
        // The politics name is printed first, then the required level.
        return string.Format("{1} {0}", this.SupportLevel, this.PoliticsName);
    }
}
