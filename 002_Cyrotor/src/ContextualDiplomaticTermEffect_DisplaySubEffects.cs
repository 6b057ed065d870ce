/*
 * Effect with no action of its own that lists, under a localized heading, the visible effects of
 * the follow-up term a choice leads to. The heading text comes from the Description XML attribute.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Localization;

public class ContextualDiplomaticTermEffect_DisplaySubEffects : ContextualDiplomaticTermEffect
{
    // Properties
    [XmlIgnore]
    public StaticString Description { get; private set; }

    /// <summary>
    /// Converts between the XML string attribute and the StaticString property in both directions.
    /// </summary>
    [XmlAttribute("Description")]
    public string XmlSerializableDescription
    {
        get { return (string)this.Description; }
        set { this.Description = (StaticString)value; }
    }

    // Methods
    public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
    {
        // A choice without a resulting term adds nothing, not even the heading.
        if (choice.ResultingTermDefinition == null)
        {
            return;
        }

        effectDescriptions.Add(AgeLocalizer.Instance.LocalizeString((string)this.Description));

        for (int resultingChoiceIndex = 0; resultingChoiceIndex < choice.ResultingTermDefinition.Choices.Length; resultingChoiceIndex++)
        {
            ContextualDiplomaticTermChoice resultingChoice = choice.ResultingTermDefinition.Choices[resultingChoiceIndex];
            for (int effectIndex = 0; effectIndex < resultingChoice.Effects.Length; effectIndex++)
            {
                if (!resultingChoice.Effects[effectIndex].Hidden)
                {
                    // Sub-effects are described with the two empires swapped, so otherEmpire is
                    // passed as the empire with the choice; hidden effects are skipped.
                    resultingChoice.Effects[effectIndex].FillEffectDescriptions(exchange, resultingChoice, otherEmpire, empireWithChoice, context, effectDescriptions);
                }
            }
        }
    }

    /// <summary>
    /// Applying this effect changes nothing.
    /// </summary>
    public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
    {
    }
}
