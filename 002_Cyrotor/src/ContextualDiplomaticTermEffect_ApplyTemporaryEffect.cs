/*
 * Starts a temporary effect, named by an XML reference, on the choosing empire, the other empire
 * or the exchange context, as Target selects. ApplyEffect finds the development department of the
 * empire involved and starts the effect on the chosen object. GetLocalizedTitle builds the
 * description from the definition's descriptors, with the duration scaled by game speed.
 * FillEffectDescriptions adds that text as its only line.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class ContextualDiplomaticTermEffect_ApplyTemporaryEffect : ContextualDiplomaticTermSubDynamicEffect
{
    /// <summary>
    /// Cache for the resolved definition, filled by the TemporaryEffectDefinition getter.
    /// </summary>
    TemporaryEffectDefinition temporaryEffectDefinition;
    public override bool CheckParameter(Empire empireWithChoice, Empire otherEmpire, object parameter)
    {
        return true;
    }

    public override void FillAvailableParameters(
    Empire firstEmpire,
    Empire empireWithChoice,
    Empire otherEmpire,
    List<object> parameters)
    {
        parameters.Add(null);
    }

    public override void FillEffectDescriptions(
      Empire empireWithChoice,
      Empire otherEmpire,
      IGameEntity context,
      object parameter,
      List<string> effectDescriptions)
    {
        // Forwards with a null exchange and a null choice; the exchange-based overloads read
        // neither.
        ContextualDiplomaticExchange exchange = null;
        this.FillEffectDescriptions(exchange, null, empireWithChoice, otherEmpire, context, effectDescriptions);
    }

    public override void ApplyEffect(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter)
    {
        ContextualDiplomaticExchange exchange = null;
        this.ApplyEffect(exchange, empireWithChoice, otherEmpire, context);
    }

    public override string GetLocalizedTitle(
      Empire empireWithChoice,
      Empire otherEmpire,
      object parameter,
      IGameEntity context)
    {
        float fSpeedMultiplier = empireWithChoice.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);

        // Holds the scaled turn count: Duration times the game speed multiplier, rounded up.
        // Example: 4 turns at 1.25 gives 5.
        int gameSpeedMultiplier = (int)System.Math.Ceiling((double)(this.TemporaryEffectDefinition.Duration * fSpeedMultiplier));
        string durationString = Cyrotor.Unity.Gui.SimulationEffect.EffectDescription.BuildDurationString(gameSpeedMultiplier);

        SimulationEffectParser simulationEffectParser = new SimulationEffectParser();

        List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> simulationEffectDescriptions = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();

        simulationEffectParser.ParseSimulationDescriptors(
            this.TemporaryEffectDefinition.Descriptors, 
            ref simulationEffectDescriptions, 
            this.TemporaryEffectDefinition.DefaultClass, 
            null, 
            null, 
            true, false, 0);


        string outContext = null;
        // Names the receiver of the effect: an empty string for the choosing empire, the other
        // empire's name, or the context's name. It stays null when Target is Context and no
        // context is given.
        switch(this.Target)
        {
            case TemporaryEffectTargetType.CurrentEmpire:
                outContext = string.Empty;
                break;
            case TemporaryEffectTargetType.OtherEmpire:
                outContext = otherEmpire.LocalizedName;
                break;
            case TemporaryEffectTargetType.Context:
                if (context != null)
                {
                    ILocalizedNameProvider disambiguatedContext = context as ILocalizedNameProvider;
                    // A non-null context is expected to provide a localized name.
                    Game.AssertNotNull(disambiguatedContext);
                    outContext = disambiguatedContext.LocalizedName;
                }
                break;
        }
            
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        // One line per descriptor, separated by line breaks, with none after the last.
        for(int index = 0; index < simulationEffectDescriptions.Count; index++)
        {
            var effectDescription = simulationEffectDescriptions[index];
            effectDescription.ReplaceOn(outContext, durationString, stringBuilder);

            if(index < simulationEffectDescriptions.Count - 1)
            {
                stringBuilder.AppendLine();
            }
            
        }

        return stringBuilder.ToString();
    }

    [XmlIgnore]
    public override bool RequiresValidContext
    {
        get
        {
            // Only context-targeted effects need a valid context; the base returns false.
            return this.Target == TemporaryEffectTargetType.Context;
        }
    }

    [XmlAttribute]
    public ContextualDiplomaticTermEffect_ApplyTemporaryEffect.TemporaryEffectTargetType Target { get; set; }


    /// <summary>
    /// Gets the defintion object of the temporray effect.
    /// </summary>
    [XmlIgnore]
    public TemporaryEffectDefinition TemporaryEffectDefinition
    {
        get
        {
            // The reference is resolved only while the cache is empty; after that the cached
            // definition is returned directly.
            if (temporaryEffectDefinition == null)
            {
                this.temporaryEffectDefinition = XmlNamedReference.GetInstanceFromXmlReference<TemporaryEffectDefinition>(XmlSerializableTemporaryEffectReference, ref this.temporaryEffectDefinition);
            }
                
            return this.temporaryEffectDefinition;
        }
    }

    /// <summary>
    /// Get or sets the reference of the definition
    /// </summary>
    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "TemporaryEffectReference")]
    public XmlNamedReference XmlSerializableTemporaryEffectReference { get; set; }


    public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
    {
        DepartmentOfDevelopment departmentOfDevelopment = null;
        SimulationObjectWrapper target = null;
        // Chooses both the department that starts the effect and the simulation object that
        // receives it.
        switch (this.Target)
        {
            case TemporaryEffectTargetType.CurrentEmpire:
                departmentOfDevelopment = empireWithChoice.GetAgency<DepartmentOfDevelopment>();
                target = empireWithChoice;
                break;
            case TemporaryEffectTargetType.OtherEmpire:
                departmentOfDevelopment = otherEmpire.GetAgency<DepartmentOfDevelopment>();
                target = otherEmpire;
                break;
            case TemporaryEffectTargetType.Context:
                // For Context, the department comes from the context's empire, and the effect goes
                // on the context itself, which must be a SimulationObjectWrapper.
                IEmpireProvider disambiguatedContext = context as IEmpireProvider;
                Game.AssertNotNull(disambiguatedContext);
                departmentOfDevelopment = disambiguatedContext.Empire.GetAgency<DepartmentOfDevelopment>();
                target = context as SimulationObjectWrapper;
                Game.AssertNotNull(target);
                break;
            default:
                // Any other target value is rejected with an exception.
                throw new System.ArgumentException("TemporaryEffectTargetType");
        }

        Game.AssertNotNull((object)departmentOfDevelopment);
        departmentOfDevelopment.StartTemporaryEffect(this.TemporaryEffectDefinition, target);
    }

    public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
    {

        // The description is the title text, built with a null parameter because none is used.
        effectDescriptions.Add(GetLocalizedTitle(empireWithChoice, otherEmpire, null, context));
    }

    public enum TemporaryEffectTargetType
    {
      CurrentEmpire,
      OtherEmpire,
        Context
    }
}
