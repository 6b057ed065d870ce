/*
 * Abstract base for effects attached to a contextual diplomatic term choice. Subclasses must apply
 * the effect and append their description lines, and they may require a context, be hidden, or add
 * validation.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public abstract class ContextualDiplomaticTermEffect
{
    // Methods
    public abstract void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context);
    public abstract void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions);

    // Properties
    [XmlIgnore]
    public virtual bool RequiresValidContext
    {
        // Effects are context-free by default; a subclass overrides this when it needs an entity
        // to act on.
        get
        {
            return false;
        }
    }

    /// <summary>
    /// XmlSerializer omits these attributes when they equal the declared default; DefaultValue does
    /// not itself set the property.
    /// </summary>
    [DefaultValue(false), XmlAttribute]
    public bool Hidden { get; set; }

    [DefaultValue("CategoryTreaty"), XmlAttribute]
    public string GuiCategory { get; set; }

    // Methods
    public virtual void PostDeserialization(ContextualDiplomaticTermDefinition definition)
    {
    }

    public virtual bool IsValid(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<FailureInfo> failureInfos)
    {
        // The base accepts every exchange and adds no failure infos.
        return true;
    }
}
