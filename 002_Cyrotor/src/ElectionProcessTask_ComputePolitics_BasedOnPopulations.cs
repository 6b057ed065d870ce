/*
 * Fills candidate slots with politics in proportion to how strongly the empire's populations
 * support each one. Each politics in the politics database is scored by summing a formula from the
 * runtime registry over all populations. Politics scoring about zero are dropped. The rest are
 * sorted from high to low and each gets round(candidates × share of total score) slots, at least
 * one and no more than remain, with leftovers going to the top scorer. The formula is tokenized
 * once and kept, with its interpreter context, in static fields that every instance shares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;
using UnityEngine;

public class ElectionProcessTask_ComputePolitics_BasedOnPopulations : ElectionProcessTask
{
    private static object[] politicsScoreByPopulationFormulaTokens;

    private static InterpreterContext politicsScoreByPopulationInterpreterContext;

    public ElectionProcessTask_ComputePolitics_BasedOnPopulations(ElectionProcessTaskDefinition taskDefinition)
        : base(taskDefinition)
    {
    }

    public override IEnumerator Execute(ElectionProcess electionContext)
    {
        yield return base.Execute(electionContext);

        if (!electionContext.Succeed)
        {
            yield break;
        }

        int candidatesCount = electionContext.ElectionResult.CandidatesCount;
        // No slots means nothing to assign; the task ends without an error.
        if (candidatesCount == 0)
        {
            yield break;
        }

        // Scores every politics in the database, not only the senate's available list.
        IDatabase<PoliticsDefinition> politicsDatabase = Databases.GetDatabase<PoliticsDefinition>(false);
        var politics = politicsDatabase.GetValues();
        List<KeyValuePair<PoliticsDefinition, float>> sortedPoliticsScores = new List<KeyValuePair<PoliticsDefinition, float>>(politics.Length);

        float politicsTotalScore = 0f;

        for (int politicsIndex = 0; politicsIndex < politics.Length; politicsIndex++)
        {
            float score = 0f;

            // Compute Politics/Population score
            foreach (var population in electionContext.PopulationOwnerContext.PopulationsByAffinity.Values)
            {
                // The population definition's default score for this politics, looked up by name,
                // is passed to the formula as NaturalAffiliationScore.
                float naturalAffiliationScore = population.PopulationDefinition.GetPoliticsDefaultScore(politics[politicsIndex].Name);
                // Both desire scores are always passed as 0 here.
                float unfulfilledDesireScore = 0f;
                float fulfilledDecireScore = 0f;
                float currentAffiliationScore = 0f;
                
                // Only star-system populations supply a current affiliation score; other
                // populations pass 0.
                if (population is PopulationStarSystem)
                {
                    PopulationStarSystem populationStarSystem = population as PopulationStarSystem;
                    currentAffiliationScore = populationStarSystem.GetPoliticsScore(politics[politicsIndex]);
                }

                score += ComputePoliticsScoreByPopulation((SimulationObject)population, naturalAffiliationScore, unfulfilledDesireScore, fulfilledDecireScore, currentAffiliationScore);
            }

            // A politics whose summed score is within Mathf.Epsilon of zero gets no slot and adds
            // nothing to the total.
            if (Mathf.Abs(score) <= Mathf.Epsilon)
            {
                continue;
            }

            sortedPoliticsScores.Add(new KeyValuePair<PoliticsDefinition, float>(politics[politicsIndex], score));
            politicsTotalScore += score;
        }

        // No politics has a score, so no candidate can be assigned and the election is marked as
        // failed.
        if(sortedPoliticsScores.Count == 0)
        {
            electionContext.SetError();
            yield break;
        }

        // Descending order puts the top scorer at index 0, which receives any leftover slots.
        sortedPoliticsScores.Sort(((left, right) => { return -1 * left.Value.CompareTo(right.Value); }));

        int politicsCurrentIndex = 0;
        int nextCandidateToUpdateIndex = 0;
        int remainingCandidatesCount = candidatesCount;

        while (remainingCandidatesCount > 0 && politicsCurrentIndex < sortedPoliticsScores.Count)
        {
            KeyValuePair<PoliticsDefinition, float> item = sortedPoliticsScores[politicsCurrentIndex];
            float politicsRatio = item.Value / politicsTotalScore;
            // Example: scores 6, 3 and 1 (total 10) with 4 slots give round(2.4) = 2, round(1.2) =
            // 1, and round(0.4) = 0 raised to 1, filling all 4 slots.
            int politicsCandidatesCount = Mathf.RoundToInt(candidatesCount * politicsRatio);
            politicsCandidatesCount = Mathf.Min(Mathf.Max(1, politicsCandidatesCount), remainingCandidatesCount);
            remainingCandidatesCount -= politicsCandidatesCount;

            while (politicsCandidatesCount > 0)
            {
                electionContext.ElectionResult.SetCandidatePolitics(nextCandidateToUpdateIndex, item.Key);
                politicsCandidatesCount--;
                nextCandidateToUpdateIndex++;
            }

            politicsCurrentIndex++;
        }

        // Reached only when every scored politics has been visited and slots are still open; all
        // of them go to the top scorer.
        while (remainingCandidatesCount > 0)
        {
            KeyValuePair<PoliticsDefinition, float> item = sortedPoliticsScores[0];
            while (remainingCandidatesCount > 0)
            {
                electionContext.ElectionResult.SetCandidatePolitics(nextCandidateToUpdateIndex, item.Key);
                remainingCandidatesCount--;
                nextCandidateToUpdateIndex++;
            }
        }
    }

    private static float ComputePoliticsScoreByPopulation(SimulationObject contextSimulationObject, float naturalAffiliationScore, float unfulfilledDesireScore, float fulfilledDesireScore, float currentAffiliationScore)
    {
        // Only the first call reads and parses the formula; the context exists before parsing, so
        // a parse failure is not retried.
        if(politicsScoreByPopulationInterpreterContext == null)
        {
            politicsScoreByPopulationInterpreterContext = new InterpreterContext();
            string formula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfDomesticAffairs/ElectionTaskFormulae/ComputePolitics_BasedOnPopulations");
            
            try
            {
                politicsScoreByPopulationFormulaTokens = Interpreter.TokenizeToReversePolishNotation(formula);
            }
            catch (Exception e)
            {
                Diagnostics.LogError("An exception has been raised while parsing the ComputePolitics_BasedOnPopulations formula : {0}", e.ToString());
            }
        }

        // The five inputs are registered and the formula is evaluated under one lock on the shared
        // context, so the values of one evaluation are not mixed with those of another.
        lock(politicsScoreByPopulationInterpreterContext)
        {
            politicsScoreByPopulationInterpreterContext.Register(InterpreterContext.ContextName, contextSimulationObject);
            politicsScoreByPopulationInterpreterContext.Register("NaturalAffiliationScore", naturalAffiliationScore);
            politicsScoreByPopulationInterpreterContext.Register("UnfulfilledDesireScore", unfulfilledDesireScore);
            politicsScoreByPopulationInterpreterContext.Register("FulfilledDesireScore", fulfilledDesireScore);
            politicsScoreByPopulationInterpreterContext.Register("CurrentAffiliationScore", currentAffiliationScore);

            try
            {
                return (float) Interpreter.Execute(politicsScoreByPopulationFormulaTokens, politicsScoreByPopulationInterpreterContext);
            }
            catch (Exception e)
            {
                Diagnostics.LogError("An exception has been raised while executing the ComputePolitics_BasedOnPopulations formula : {0}", e.ToString());
            }

            // Reached only after an evaluation exception, so that population adds 0 to the
            // politics score.
            return 0f;
        }
    }
}
