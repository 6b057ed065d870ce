/*
 * Abstract datatable entry for one quest effect. Subclasses implement Apply and Remove on an
 * untyped context object that a QuestEffectContext hands them.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A quest effect definition.
/// </summary>
public abstract class QuestEffectDefinition : DatatableElement
{
    #region Fields
    private SimulationDescriptor[] descriptors;
    #endregion

    #region Default Class
    protected QuestEffectDefinition()
    {
    }
    #endregion

    #region XmlSerializable Members
    /// <summary>
    /// QuestEffect adds this to the current turn to set the effect's target turn.
    /// </summary>
    [XmlAttribute("Duration")]
    [System.ComponentModel.DefaultValue(-1)]
    public int Duration
    {
        get;
        set;
    }
    #endregion

    public abstract void Apply(object context);
    
    public abstract void Remove(object context);

}
