/*
 * Wraps a simulation property name for the GUI and binds it to the resource property set of the
 * same name. When the database has no such set, it binds to a single item built from the name.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiSimulationProperty : GuiWrapper
{
    /// <summary>
    /// Must be assigned before any instance is built, because the constructor's Bind reads it.
    /// </summary>
    public static IDatabase<GuiResourcePropertySet> ResourcePropertySetsDatabase = null;

    public GuiSimulationProperty(string name) : base(name)
    {
        this.Bind(name);
    }

    // Properties
    public override string Category
    {
        get
        {
            return "CategorySimulationProperty";
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "SimulationProperty";
        }
    }

    // Members
    public GuiResourcePropertySetItem[] Properties
    {
        get;
        set;
    }

    public StaticString StockProperty
    {
        get;
        set;
    }

    public float StockBonus
    {
        get;
        set;
    }

    /// <summary>
    /// Properties comes from the matching database set. An unknown name yields a one-item array for
    /// the name itself.
    /// </summary>
    public void Bind(string name)
    {
        base.Bind(name);
        GuiResourcePropertySet guiResourcePropertySet;
        if (ResourcePropertySetsDatabase.TryGetValue(name, out guiResourcePropertySet))
        {
            this.Properties = guiResourcePropertySet.Properties;
        }
        else
        {
            this.Properties = new GuiResourcePropertySetItem[1]
            {
                new GuiResourcePropertySetItem(name)
            };
        }
    }
}
