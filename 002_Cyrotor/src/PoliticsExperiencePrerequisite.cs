using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Reflection.Emit;
using System.Xml.Serialization;
using UnityEngine;

public class PoliticsExperiencePrerequisite : Prerequisite
{
    /// <summary>
    /// Relative path up to the senate of the owning major empire, where the experience score is
    /// read.
    /// </summary>
    private static SimulationPath simulationPath = new SimulationPath("../ClassEmpire,EmpireTypeMajor/ClassSenate");

    public PoliticsExperiencePrerequisite()
    {
    }

    [XmlIgnore]
    public int PoliticsExperienceRequired { get; private set; }
    
    [XmlText]
    public override string PrerequisiteContent
    {
        get
        {
            return this.PoliticsExperienceRequired.ToString();
        }

        // int.Parse throws on XML text that is not a whole number or is out of int range.
        set
        {
            this.PoliticsExperienceRequired = int.Parse(value);
        }
    }
    
    [XmlIgnore]
    public StaticString PropertyName
    {
        get
        {
            // Built lazily from PoliticsName and cached until the politics name is set again.
            if (this.propertyName == null)
            {
                this.propertyName = string.Format(SimulationProperties.Senate.PoliticsExperienceScore, this.PoliticsName);
            }

            return this.propertyName;
        }
    }
    
    private StaticString propertyName;
    
    [XmlIgnore]
    public StaticString PoliticsName { get; private set; }
    
    [XmlAttribute("Politics")]
    public string XmlSerializablePoliticsName
    {
        get
        {
            return this.PoliticsName;
        }

        private set
        {
            this.PoliticsName = value;
            // Clears the cache so that PropertyName is rebuilt for the new politics name.
            this.propertyName = null;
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

        var firstValidatedObject = simulationPath.GetFirstValidatedObject(simulationObject);
        // If no senate is reached, the check fails even when Inverted is set.
        if (firstValidatedObject == null)
        {
            return false;
        }

        // The score is rounded before the comparison. For example, 4.6 becomes 5 and meets a
        // requirement of 5.
        var isChecked = Mathf.RoundToInt(firstValidatedObject.GetPropertyValue(this.PropertyName)) >= this.PoliticsExperienceRequired;
        if (base.Inverted)
        {
            return !isChecked;
        }

        return isChecked;
    }

    public override string ToString()
    {
        // Shows the politics name first, then the required amount.
        return string.Format("{1} {0}", this.PoliticsExperienceRequired, this.PoliticsName);
    }
}
