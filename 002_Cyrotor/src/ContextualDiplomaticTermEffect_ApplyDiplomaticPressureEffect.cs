/*
 * Applies a diplomatic pressure effect, named by an XML reference, from one party of a contextual
 * exchange onto a set of major empires chosen by Target. The parameterised sub-effect overrides
 * ignore their parameter and forward to the exchange-based overloads with a null exchange.
 * FillEffectDescriptions builds the player-facing lines: pressure type keys, initiator descriptors
 * with a duration scaled by game speed, and, for system-based definitions, the system and fleet
 * descriptors. GetLocalizedTitle joins those lines, and ApplyEffect hands the effect to the
 * foreign affairs department of whichever empire Target names as the initiator.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

/// <summary>
/// This object itself is passed as the IDiplomaticPressureEffectProvider to
/// ApplyDiplomaticPressureEffect, rather than the bare definition.
/// </summary>
public class ContextualDiplomaticTermEffect_ApplyDiplomaticPressureEffect : ContextualDiplomaticTermSubDynamicEffect, IDiplomaticPressureEffectProvider
{
  /// <summary>
  /// Cache behind DiplomaticPressureEffectDefinition, filled from the XML reference.
  /// </summary>
  DiplomaticPressureEffectDefinition diplomaticPressureEffectDefinition;
    private static readonly StaticString ReadOnlyDefaultClass = (StaticString)"ClassDiplomaticEmpire";
    /// <summary>
    /// The default class and ignored context tags are shared by every descriptor parse in this
    /// type.
    /// </summary>
    private static readonly Tags ReadOnlyIgnoreContextTags = new Tags("ClassDiplomaticEmpire", "ClassEmpire", "ClassGarrisonFleet");

    public override bool CheckParameter(Empire empireWithChoice, Empire otherEmpire, object parameter)
    {
        // No parameter is used, so any parameter is accepted.
        return true;
    }

    public override void FillAvailableParameters(
    Empire firstEmpire,
    Empire empireWithChoice,
    Empire otherEmpire,
    List<object> parameters)
    {
        // Exactly one null parameter is added, so the term is always offered.
        parameters.Add(null);
    }

    public override void FillEffectDescriptions(
      Empire empireWithChoice,
      Empire otherEmpire,
      IGameEntity context,
      object parameter,
      List<string> effectDescriptions)
    {
        ContextualDiplomaticExchange exchange = null;
        // Forwards with a null exchange and a null choice; the exchange-based overload reads
        // neither.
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
        // Collects the same lines as FillEffectDescriptions and joins them with ", ", which gives
        // an empty title when there are no lines.
        List<string> stringList = new List<string>();
        ContextualDiplomaticExchange exchange = null;
        this.FillEffectDescriptions(exchange, null, empireWithChoice, otherEmpire, context, stringList);
        StringBuilder stringBuilder = new StringBuilder();
        for (int index = 0; index < stringList.Count; ++index)
        {
            if (stringBuilder.Length > 0)
                stringBuilder.Append(", ");
            stringBuilder.Append(stringList[index]);
        }
        return stringBuilder.ToString();
    }

    [XmlElement("DiplomaticPressureEffectReference")]
    public XmlNamedReference XmlSerializableDiplomaticPressureEffectDefinition { get; set; }

    [XmlIgnore]
    public DiplomaticPressureEffectDefinition DiplomaticPressureEffectDefinition
    {
      get
      {
        // Passes the cache field by ref so the helper can fill and reuse it.
        return XmlNamedReference.GetInstanceFromXmlReference<DiplomaticPressureEffectDefinition>(this.XmlSerializableDiplomaticPressureEffectDefinition, ref this.diplomaticPressureEffectDefinition);
      }
    }

    [XmlAttribute]
    public ContextualDiplomaticTermEffect_ApplyDiplomaticPressureEffect.DiplomaticEffectTargetType Target { get; set; }

    [XmlIgnore]
    private StaticString DefaultClass
    {
        get
        {
            return ContextualDiplomaticTermEffect_ApplyDiplomaticPressureEffect.ReadOnlyDefaultClass;
        }
    }

    [XmlIgnore]
    private Tags IgnoreContextTags
    {
        get
        {
            return ContextualDiplomaticTermEffect_ApplyDiplomaticPressureEffect.ReadOnlyIgnoreContextTags;
        }
    }

    public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
    {
        Game.AssertNotNull((object)this.DiplomaticPressureEffectDefinition);
        // Only turn-based definitions are supported, because the duration below is read through
        // the _Turns type.
        Game.Assert(this.DiplomaticPressureEffectDefinition is DiplomaticPressureEffectDefinition_Turns, "{0} DiplomaticPressureEffects must be of type DiplomaticPressureEffectDefinition_Turns. {1} isn't.", this.GetType(), this.DiplomaticPressureEffectDefinition.Name);
        DiplomaticPressureEffectDefinition.EffectType outMilitaryValue;
        DiplomaticPressureEffectDefinition.EffectType outMilitaryTargetValue;
        // The two out values decide which pressure title keys are added; None skips that key.
        this.DiplomaticPressureEffectDefinition.GetPressureEffectTypes(out outMilitaryValue, out outMilitaryTargetValue);
        if (outMilitaryValue != DiplomaticPressureEffectDefinition.EffectType.None)
            effectDescriptions.Add(string.Format("%ContextualDiplomacyPressureEffect{0}On{1}Title", outMilitaryValue, this.Target));
        if (outMilitaryTargetValue != DiplomaticPressureEffectDefinition.EffectType.None)
            effectDescriptions.Add(string.Format("%ContextualDiplomacyPressureEffect{0}On{1}TargetTitle", outMilitaryTargetValue, this.Target));

        // Fill descriptions.
        SimulationEffectParser simulationEffectParser = new SimulationEffectParser();

        float gameSpeedMultiplier = empireWithChoice.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
        // The duration is scaled by the empire's game speed multiplier and rounded up. Example: 7
        // turns at 1.5 gives 10.5, which becomes 11.
        int durationInTurns = (int)System.Math.Ceiling((double)(((DiplomaticPressureEffectDefinition_Turns)(object)this.DiplomaticPressureEffectDefinition).Duration * gameSpeedMultiplier));
        string durationString = Cyrotor.Unity.Gui.SimulationEffect.EffectDescription.BuildDurationString(durationInTurns);

        List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> simulationEffectDescriptions = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();

        // Parses the descriptors applied to the initiator, passing the scaled turn count.
        simulationEffectParser.ParseSimulationDescriptors(
            this.DiplomaticPressureEffectDefinition.DescriptorsOnInitiator, 
            ref simulationEffectDescriptions, 
            DefaultClass, 
            IgnoreContextTags, 
            null, 
            true, 
            false, 
            durationInTurns
            );

        // The list is passed by ref, so it is checked for null before use.
        if(simulationEffectDescriptions != null)
        {
            var onContentString = AgeLocalizer.Instance.LocalizeString(string.Format("%ContextualDiplomaticTermEffect_DiplomaticPressureEffect{0}", this.Target));

            for (int simulationEffectDescriptionIndex = 0; simulationEffectDescriptionIndex < simulationEffectDescriptions.Count; simulationEffectDescriptionIndex++)
            {
                var simulationEffectDescription = simulationEffectDescriptions[simulationEffectDescriptionIndex];

                // Each line is a localized descriptor text followed by the localized suffix for
                // Target, then run through ContextualDiplomaticExchange.Format with both empires
                // and the context.
                string effectDescription =  AgeLocalizer.Instance.LocalizeString(simulationEffectDescription.ToString()) + onContentString;
                effectDescriptions.Add(ContextualDiplomaticExchange.Format(empireWithChoice, otherEmpire, context, effectDescription));
            }
        }

    
        // System-based definitions add extra lines for the affected systems and fleets.
        DiplomaticPressureEffectDefinition_Systems diplomaticPressureEffectDefinitionSystems = this.DiplomaticPressureEffectDefinition as DiplomaticPressureEffectDefinition_Systems;
        if (diplomaticPressureEffectDefinitionSystems != null)
        {
            List<ColonizedStarSystem> starSystems = new List<ColonizedStarSystem>();
            diplomaticPressureEffectDefinitionSystems.FillSystems(empireWithChoice, otherEmpire, starSystems);

            string starSystemsString = string.Empty;
            // Builds a parenthesised, comma-separated list of system names such as "(Alpha,
            // Beta)"; with no systems the string stays empty.
            if (starSystems.Count > 0)
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                stringBuilder.Append("(");

                for(int starSystemIndex = 0; starSystemIndex < starSystems.Count; starSystemIndex++)
                {
                    stringBuilder.Append(starSystems[starSystemIndex].LocalizedName);

                    if(starSystemIndex < starSystems.Count - 1)
                    {
                        stringBuilder.Append(", ");
                    }
                }

                stringBuilder.Append(")");
                starSystemsString = stringBuilder.ToString();
            }

            // Both calls reuse the parser's list. ParsePressureDescriptors clears it first, so the
            // initiator lines above are not repeated.
            ParsePressureDescriptors("%ContextualDiplomacyPressureEffectSystemsSystemFormat", otherEmpire.LocalizedName, starSystemsString, durationString,  diplomaticPressureEffectDefinitionSystems.SystemDescriptors, simulationEffectParser, simulationEffectDescriptions, effectDescriptions);
            ParsePressureDescriptors("%ContextualDiplomacyPressureEffectSystemsFleetFormat", otherEmpire.LocalizedName, starSystemsString, durationString, diplomaticPressureEffectDefinitionSystems.FleetDescriptors, simulationEffectParser, simulationEffectDescriptions, effectDescriptions);
        }
    }

    public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
    {
        // Same definition type check as in FillEffectDescriptions.
        Game.AssertNotNull((object)this.DiplomaticPressureEffectDefinition);
        Game.Assert(this.DiplomaticPressureEffectDefinition is DiplomaticPressureEffectDefinition_Turns, "{0} DiplomaticPressureEffects must be of type DiplomaticPressureEffectDefinition_Turns. {1} isn't.", this.GetType(), this.DiplomaticPressureEffectDefinition.Name);
        DepartmentOfForeignAffairs empireWithChoiceForeignAffairs = empireWithChoice.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull((object) empireWithChoiceForeignAffairs);
        DepartmentOfForeignAffairs otherEmpireForeignAffairs = otherEmpire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull((object) otherEmpireForeignAffairs);
        IGameService gameService = Services.GetService<IGameService>();
        Game.AssertNotNull((object) gameService);
        Game game = gameService.Game as Game;
        Game.AssertNotNull((object) game);
        // Target picks both the initiating empire and the receivers; a value without a case
        // applies nothing.
        switch (this.Target)
        {
            // Only the single pair: empireWithChoice on otherEmpire.
            case ContextualDiplomaticTermEffect_ApplyDiplomaticPressureEffect.DiplomaticEffectTargetType.CurrentEmpire:
                empireWithChoiceForeignAffairs.ApplyDiplomaticPressureEffect(this, empireWithChoice, otherEmpire);
                break;
            case ContextualDiplomaticTermEffect_ApplyDiplomaticPressureEffect.DiplomaticEffectTargetType.CurrentEmpireOnOtherEmpires:
                // Receivers are every major empire except the two parties to the exchange.
                foreach (MajorEmpire enumerableMajorEmpire in game.EnumerableMajorEmpires)
                {
                    if (enumerableMajorEmpire != empireWithChoice && enumerableMajorEmpire != otherEmpire)
                        empireWithChoiceForeignAffairs.ApplyDiplomaticPressureEffect(this, empireWithChoice, enumerableMajorEmpire);
                }
                break;
            case ContextualDiplomaticTermEffect_ApplyDiplomaticPressureEffect.DiplomaticEffectTargetType.OtherEmpireOnOtherEmpires:
                foreach (MajorEmpire enumerableMajorEmpire in game.EnumerableMajorEmpires)
                {
                    if (enumerableMajorEmpire != empireWithChoice && enumerableMajorEmpire != otherEmpire)
                        otherEmpireForeignAffairs.ApplyDiplomaticPressureEffect(this, otherEmpire, enumerableMajorEmpire);
                }
                break;
            // Like CurrentEmpireOnOtherEmpires, but otherEmpire is included; only the initiator
            // itself is excluded.
            case ContextualDiplomaticTermEffect_ApplyDiplomaticPressureEffect.DiplomaticEffectTargetType.CurrentEmpireOnOtherEmpiresAndOtherEmpire:
                foreach (MajorEmpire enumerableMajorEmpire in game.EnumerableMajorEmpires)
                {
                    if (enumerableMajorEmpire != empireWithChoice)
                        empireWithChoiceForeignAffairs.ApplyDiplomaticPressureEffect(this, empireWithChoice, enumerableMajorEmpire);
                }
                break;
            // otherEmpire initiates on every major empire except itself, with empireWithChoice
            // included.
            case ContextualDiplomaticTermEffect_ApplyDiplomaticPressureEffect.DiplomaticEffectTargetType.OtherEmpireOnOtherEmpiresAndChooserEmpire:
                foreach (MajorEmpire enumerableMajorEmpire in game.EnumerableMajorEmpires)
                {
                    if (enumerableMajorEmpire != otherEmpire)
                        otherEmpireForeignAffairs.ApplyDiplomaticPressureEffect(this, otherEmpire, enumerableMajorEmpire);
                }
                break;
        }
    }

    /// <summary>
    /// Parses one descriptor array and appends a single multi-line description. It appends nothing
    /// when the descriptors are null or yield no entries.
    /// </summary>
    private void ParsePressureDescriptors(string content, string empireName, string systemsList, string durationString,
                                            Cyrotor.Unity.Simulation.SimulationDescriptor[] descriptors, 
                                            SimulationEffectParser simulationEffectParser, 
                                            List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> simulationEffectDescriptions, 
                                            List<string> effectDescriptions)
    {
        if (descriptors == null)
        {
            return;
        }

        // Clearing first keeps entries from earlier parses out of this line.
        simulationEffectDescriptions.Clear();
        simulationEffectParser.ParseSimulationDescriptors(descriptors, ref simulationEffectDescriptions, DefaultClass, IgnoreContextTags, null, true, false, 0, 1f);

        if(simulationEffectDescriptions.Count > 0)
        {
            // The localized format receives the empire name and the systems list as format
            // arguments 0 and 1.
            string fleetContent = string.Format(AgeLocalizer.Instance.LocalizeString(content), empireName, systemsList);

            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            for(int index = 0; index < simulationEffectDescriptions.Count; index++)
            {
                var effectDescription = simulationEffectDescriptions[index];
                // ReplaceOn is given the formatted prefix, the duration text and the shared
                // builder; entries are separated by line breaks, with none after the last.
                effectDescription.ReplaceOn(fleetContent, durationString, stringBuilder);

                if(index < simulationEffectDescriptions.Count - 1)
                {
                    stringBuilder.AppendLine();
                }
            }

            effectDescriptions.Add(stringBuilder.ToString());
        }
    }

    /// <summary>
    /// Sets who applies the pressure and on whom; the value is read from the Target XML attribute.
    /// </summary>
    public enum DiplomaticEffectTargetType
    {
        CurrentEmpire,
        CurrentEmpireOnOtherEmpires,
        OtherEmpireOnOtherEmpires,
        CurrentEmpireOnOtherEmpiresAndOtherEmpire,
        OtherEmpireOnOtherEmpiresAndChooserEmpire
    }
}
