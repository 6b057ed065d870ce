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


/// <summary>
/// Builds rich-text reports of the politics in a system's council populations, using the game's
/// #colour# ... #REVERT# markup.
/// </summary>
public static class _DebugPsychoTraits
{
    public static string FormatPoliticsScores(ColonizedStarSystem colonizedStarSystem)
    {
        StringBuilder stringBuilder = new StringBuilder();
        foreach (KeyValuePair<StaticString, Population> current in colonizedStarSystem.CouncilPopulationsByAffinity)
        {
            // This is a hard cast, so a council population that is not a PopulationStarSystem
            // throws InvalidCastException.
            PopulationStarSystem populationStarSystem = (PopulationStarSystem)current.Value;
            stringBuilder.AppendFormat("\n\n#00C0FF#{0}#REVERT#\n", populationStarSystem.Affinity.ToString().ToUpper());
            foreach (PopulationActivePolitics current2 in populationStarSystem.ActivePolitics)
            {
                // The score is scaled by population count: a score of 0.25 with 4 population
                // prints 1.00. "*" marks the population's main politics.
                stringBuilder.AppendFormat("  {0}: #00FF00#{1:0.00}#REVERT#{2} (", Gui.Localize(Gui.GetTitle(current2.Politics.Name)), current2.Score * ((float)populationStarSystem.Count), (current2 == populationStarSystem.MainPolitics) ? "*" : string.Empty);
                bool flag = true;
                foreach (KeyValuePair<StaticString, PopulationActivePolitics.ScoreModifier> current3 in current2.ScoreModifiers)
                {
                    // Each modifier prints its unscaled score followed by "x" and the count. Only
                    // the first modifier has no leading ", ".
                    stringBuilder.AppendFormat("{4}#00FF00#+{0:0.00}#REVERT# x{1} from #FFFF80#{2}.{3}#REVERT#", new object[]
					{
						current3.Value.Score,
						populationStarSystem.Count,
						current3.Value.Category,
						current3.Value.Name,
						flag ? string.Empty : ", "
					});
                    // Cleared after the first modifier so every later one is preceded by a comma.
                    flag = false;
                }
                stringBuilder.Append(")\n");
            }
        }
        return stringBuilder.ToString();
    }

    public static string FormatPoliticsScoreFeedback(ColonizedStarSystem colonizedStarSystem)
    {
        StringBuilder stringBuilder = new StringBuilder();
        foreach (KeyValuePair<StaticString, Population> current in colonizedStarSystem.CouncilPopulationsByAffinity)
        {
            // With as, a non-PopulationStarSystem value becomes null and the next line throws
            // NullReferenceException.
            PopulationStarSystem populationStarSystem = current.Value as PopulationStarSystem;
            stringBuilder.AppendFormat("\n\n#00C0FF#{0}#REVERT# ({1})\n", populationStarSystem.Affinity.ToString().ToUpper(), populationStarSystem.Count);
            for (int i = 0; i < populationStarSystem.ActivePolitics.Count; i++)
            {
                PopulationActivePolitics populationActivePolitics = populationStarSystem.ActivePolitics[i];
                // Unlike FormatPoliticsScores, this prints the raw score and its targeted score,
                // without scaling by count.
                stringBuilder.AppendFormat("\n  #80E0FF#{0} ({1})#REVERT#: {2} ({3})\n", new object[]
				{
					Gui.GetLocalizedTitle(populationActivePolitics.Politics.Name),
					populationActivePolitics.Politics.Name.ToString().ToUpper(),
					populationActivePolitics.Score,
					populationActivePolitics.TargetedScore
				});
                foreach (KeyValuePair<StaticString, PopulationActivePolitics.ScoreModifier> current2 in populationActivePolitics.ScoreModifiers)
                {
                    stringBuilder.AppendFormat("    #00FF00#{0}#REVERT# from #FFFF80#{1}.{2}#REVERT#\n", current2.Value.Score.ToString(1, false, true), current2.Value.Category, current2.Value.Name);
                }
            }
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Buckets modifiers by Category, then prints each bucket split again by SubCategory.
    /// </summary>
    private static void GroupByCategory(List<PopulationPoliticalScoreEventModifier> list, ref StringBuilder output)
    {
        Dictionary<StaticString, List<PopulationPoliticalScoreEventModifier>> dictionary = new Dictionary<StaticString, List<PopulationPoliticalScoreEventModifier>>();
        foreach (PopulationPoliticalScoreEventModifier current in list)
        {
            if (!dictionary.ContainsKey(current.Category))
            {
                dictionary.Add(current.Category, new List<PopulationPoliticalScoreEventModifier>());
            }
            dictionary[current.Category].Add(current);
        }
        foreach (KeyValuePair<StaticString, List<PopulationPoliticalScoreEventModifier>> current2 in dictionary)
        {
            output.AppendFormat("  {0}\n", current2.Key);
            _DebugPsychoTraits.GroupBySubCategory(current2.Value, ref output);
        }
    }

    private static void GroupBySubCategory(List<PopulationPoliticalScoreEventModifier> list, ref StringBuilder output)
    {
        Dictionary<StaticString, List<PopulationPoliticalScoreEventModifier>> dictionary = new Dictionary<StaticString, List<PopulationPoliticalScoreEventModifier>>();
        foreach (PopulationPoliticalScoreEventModifier current in list)
        {
            if (!dictionary.ContainsKey(current.SubCategory))
            {
                dictionary.Add(current.SubCategory, new List<PopulationPoliticalScoreEventModifier>());
            }
            dictionary[current.SubCategory].Add(current);
        }
        foreach (KeyValuePair<StaticString, List<PopulationPoliticalScoreEventModifier>> current2 in dictionary)
        {
            // Sums PowerAccordingToPopulation for the subcategory: modifiers of 1.5 and 2 print
            // "+3.5".
            float sum = current2.Value.Sum((PopulationPoliticalScoreEventModifier modifier) => modifier.PowerAccordingToPopulation);
            // Scale and title come from the group's first modifier; every group holds at least
            // one, since groups are created only when a modifier is added.
            output.AppendFormat("    #00FF00#+{0}#REVERT# from #FFFF80#{2}#REVERT# (Scale:{1})\n", sum, current2.Value[0].Definition.Scale, Gui.Localize(Gui.GetTitle(current2.Value[0].SubCategory)));
        }
    }

    /// <summary>
    /// Empire event whose only population event definition is the
    /// PopulationPoliticalEventProselytism entry.
    /// </summary>
    public class EmpireEventProselytism : EmpireEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
    {
        public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
        {
            get
            {
                // The definition is looked up on every enumeration. It stays null when the entry
                // is absent, which AssertNotNull checks.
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
                // The event's Empire fills both the first and the third argument; Instigator fills
                // the second.
                return new PopulationEventRaisingContext((Empire)base.Empire, (Empire)base.Instigator, (Empire)base.Empire);
            }
        }

        public EmpireEventProselytism(Empire empire, Empire instigator) : base(empire, instigator, null)
        {
        }
    }
}
