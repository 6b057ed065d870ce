/*
 * Builds colour-tagged debug text about the political scores of a colonized star system's council
 * populations, one section per affinity. FormatPoliticsScores multiplies each active politics
 * score by the population count and lists its score modifiers inline. FormatPoliticsScoreFeedback
 * shows current and targeted scores, with one modifier per line. Two private helpers group
 * political score event modifiers by category, then by subcategory, and print a summed power for
 * each subcategory. A nested empire event supplies the proselytism population event definition and
 * a raising context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;


public static class _DebugPsychoTraits
{
    public static string FormatPoliticsScores(ColonizedStarSystem colonizedStarSystem)
    {
        StringBuilder stringBuilder = new StringBuilder();
        foreach (KeyValuePair<StaticString, Population> councilPopulation in colonizedStarSystem.CouncilPopulationsByAffinity)
        {
            // The direct cast requires every council population to be a PopulationStarSystem, and
            // any other type throws.
            PopulationStarSystem populationStarSystem = (PopulationStarSystem)councilPopulation.Value;
            stringBuilder.AppendFormat("\n\n#00C0FF#{0}#REVERT#\n", populationStarSystem.Affinity.ToString().ToUpper());
            foreach (PopulationActivePolitics activePolitics in populationStarSystem.ActivePolitics)
            {
                // The shown score is score times count: 0.25 with a population of 4 gives 1.00. An
                // asterisk marks the main politics.
                stringBuilder.AppendFormat("  {0}: #00FF00#{1:0.00}#REVERT#{2} (", Gui.Localize(Gui.GetTitle(activePolitics.Politics.Name)), activePolitics.Score * populationStarSystem.Count, (activePolitics == populationStarSystem.MainPolitics) ? "*" : string.Empty);
                bool isFirstModifier = true;
                foreach (KeyValuePair<StaticString, PopulationActivePolitics.ScoreModifier> scoreModifier in activePolitics.ScoreModifiers)
                {
                    // Modifiers are joined inside the parentheses with no comma before the first,
                    // as in "+0.10 x4 from A.B, +0.05 x4 from C.D". The count is printed, not
                    // multiplied in.
                    stringBuilder.AppendFormat("{4}#00FF00#+{0:0.00}#REVERT# x{1} from #FFFF80#{2}.{3}#REVERT#", new object[]
					{
						scoreModifier.Value.Score,
						populationStarSystem.Count,
						scoreModifier.Value.Category,
						scoreModifier.Value.Name,
						isFirstModifier ? string.Empty : ", "
					});
                    isFirstModifier = false;
                }
                stringBuilder.Append(")\n");
            }
        }
        return stringBuilder.ToString();
    }

    public static string FormatPoliticsScoreFeedback(ColonizedStarSystem colonizedStarSystem)
    {
        StringBuilder stringBuilder = new StringBuilder();
        foreach (KeyValuePair<StaticString, Population> councilPopulation in colonizedStarSystem.CouncilPopulationsByAffinity)
        {
            PopulationStarSystem populationStarSystem = councilPopulation.Value as PopulationStarSystem;
            // Unlike FormatPoliticsScores, scores here are shown raw next to the targeted score,
            // and the population count appears once, in the section heading.
            stringBuilder.AppendFormat("\n\n#00C0FF#{0}#REVERT# ({1})\n", populationStarSystem.Affinity.ToString().ToUpper(), populationStarSystem.Count);
            for (int i = 0; i < populationStarSystem.ActivePolitics.Count; i++)
            {
                PopulationActivePolitics populationActivePolitics = populationStarSystem.ActivePolitics[i];
                stringBuilder.AppendFormat("\n  #80E0FF#{0} ({1})#REVERT#: {2} ({3})\n", new object[]
				{
					Gui.GetLocalizedTitle(populationActivePolitics.Politics.Name),
					populationActivePolitics.Politics.Name.ToString().ToUpper(),
					populationActivePolitics.Score,
					populationActivePolitics.TargetedScore
				});
                foreach (KeyValuePair<StaticString, PopulationActivePolitics.ScoreModifier> scoreModifier in populationActivePolitics.ScoreModifiers)
                {
                    stringBuilder.AppendFormat("    #00FF00#{0}#REVERT# from #FFFF80#{1}.{2}#REVERT#\n", scoreModifier.Value.Score.ToString(1, false, true), scoreModifier.Value.Category, scoreModifier.Value.Name);
                }
            }
        }
        return stringBuilder.ToString();
    }

    private static void GroupByCategory(List<PopulationPoliticalScoreEventModifier> list, ref StringBuilder output)
    {
        // Categories print in dictionary enumeration order, each heading followed by its
        // subcategory lines. Modifiers in categories A, A and B give an A block built from two
        // entries and a B block built from one.
        Dictionary<StaticString, List<PopulationPoliticalScoreEventModifier>> modifiersByCategory = new Dictionary<StaticString, List<PopulationPoliticalScoreEventModifier>>();
        foreach (PopulationPoliticalScoreEventModifier modifier in list)
        {
            if (!modifiersByCategory.ContainsKey(modifier.Category))
            {
                modifiersByCategory.Add(modifier.Category, new List<PopulationPoliticalScoreEventModifier>());
            }
            modifiersByCategory[modifier.Category].Add(modifier);
        }
        foreach (KeyValuePair<StaticString, List<PopulationPoliticalScoreEventModifier>> categoryGroup in modifiersByCategory)
        {
            output.AppendFormat("  {0}\n", categoryGroup.Key);
            _DebugPsychoTraits.GroupBySubCategory(categoryGroup.Value, ref output);
        }
    }

    private static void GroupBySubCategory(List<PopulationPoliticalScoreEventModifier> list, ref StringBuilder output)
    {
        Dictionary<StaticString, List<PopulationPoliticalScoreEventModifier>> modifiersBySubCategory = new Dictionary<StaticString, List<PopulationPoliticalScoreEventModifier>>();
        foreach (PopulationPoliticalScoreEventModifier eventModifier in list)
        {
            if (!modifiersBySubCategory.ContainsKey(eventModifier.SubCategory))
            {
                modifiersBySubCategory.Add(eventModifier.SubCategory, new List<PopulationPoliticalScoreEventModifier>());
            }
            modifiersBySubCategory[eventModifier.SubCategory].Add(eventModifier);
        }
        foreach (KeyValuePair<StaticString, List<PopulationPoliticalScoreEventModifier>> subCategoryGroup in modifiersBySubCategory)
        {
            // Each subcategory line sums PowerAccordingToPopulation, so 0.5 and 1.25 give +1.75.
            // The scale and localized title come from the subcategory's first modifier. {2} is the
            // title and {1} the scale, so the scale prints last.
            float sum = subCategoryGroup.Value.Sum((PopulationPoliticalScoreEventModifier modifier) => modifier.PowerAccordingToPopulation);
            output.AppendFormat("    #00FF00#+{0}#REVERT# from #FFFF80#{2}#REVERT# (Scale:{1})\n", sum, subCategoryGroup.Value[0].Definition.Scale, Gui.Localize(Gui.GetTitle(subCategoryGroup.Value[0].SubCategory)));
        }
    }

    public class EmpireEventProselytism : EmpireEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
    {
        public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
        {
            get
            {
                // The definition is looked up by name each time the sequence is enumerated, and
                // the sequence yields exactly one item. AssertNotNull checks that the lookup found
                // it.
                IDatabase<PopulationEventDefinition> db = Databases.GetDatabase<PopulationEventDefinition>(false);
                PopulationEventDefinition def = null;
                db.TryGetValue("PopulationPoliticalEventProselytism", out def);
                Game.AssertNotNull(def);
                yield return def;
            }
        }

        public PopulationEventRaisingContext PopulationEventRaisingContext
        {
            get
            {
                // The event's empire fills both the first and the third slot, and the instigator
                // fills the second.
                return new PopulationEventRaisingContext((Empire)base.Empire, (Empire)base.Instigator, (Empire)base.Empire);
            }
        }

        public EmpireEventProselytism(Empire empire, Empire instigator) : base(empire, instigator, null)
        {
        }
    }
}
