/*
 * Gives each candidate slot a population affinity in proportion to how many people each population
 * holds. Populations are sorted by size, largest first. Each in turn receives round(candidates ×
 * its share of the empire's population count) slots, at least one and no more than the slots still
 * open, filled at consecutive slot indices. Any slots still open after every population has been
 * visited go to the largest population.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;
using System.Collections;

using System.Collections.Generic;
using UnityEngine;

public class ElectionProcessTask_ComputeFactions_Proportional : ElectionProcessTask
{
    public ElectionProcessTask_ComputeFactions_Proportional(ElectionProcessTaskDefinition taskDefinition)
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
        // With no candidate slots there is nothing to assign, and this is not treated as an error.
        if (candidatesCount == 0)
        {
            yield break;
        }

        List<Population> sortedPopulations = new List<Population>(electionContext.PopulationOwnerContext.PopulationsByAffinity.Values);
        
        // Populations are not set
        if(sortedPopulations.Count == 0)
        {
            electionContext.SetError();
            yield break;
        }
        
        // Negating the comparison sorts by descending count, so larger populations are served
        // first and the largest receives any leftovers.
        sortedPopulations.Sort(((left, right) => { return -1 * left.Count.CompareTo(right.Count); }));
        int populationCount = electionContext.PopulationOwnerContext.PopulationCount;

        int populationCurrentIndex = 0;
        int nextCandidateToUpdateIndex = 0;
        int remainingCandidatesCount = candidatesCount;
        
        // Assign a number of candidates to a faction based on its population proportion in the empire
        while (remainingCandidatesCount > 0 && populationCurrentIndex < sortedPopulations.Count)
        {
            Population population = sortedPopulations[populationCurrentIndex];

            // The ratio divides by the context's PopulationCount, not by a sum over this list.
            float populationRatio = population.Count / (float)populationCount;
            int populationCandidatesCount = Mathf.RoundToInt(candidatesCount * populationRatio);
            // Example: 10 slots and populations of 34, 33 and 33 out of 100 give 3, 3 and 3,
            // leaving one slot for the largest population. The lower bound of 1 means a small
            // population still takes a slot while any remain.
            populationCandidatesCount = Mathf.Min(Mathf.Max(1, populationCandidatesCount), remainingCandidatesCount);
            remainingCandidatesCount -= populationCandidatesCount;

            while (populationCandidatesCount > 0)
            {
                electionContext.ElectionResult.SetCandidateAffinity(nextCandidateToUpdateIndex, population.Affinity);
                populationCandidatesCount--;
                nextCandidateToUpdateIndex++;
            }

            populationCurrentIndex++;
        }

        // If there are still some candidates in the pool, we will add them to the ones with the most population
        while (remainingCandidatesCount > 0)
        {
            Population mostPopulatedPopulation = sortedPopulations[0];
            while (remainingCandidatesCount > 0)
            {
                electionContext.ElectionResult.SetCandidateAffinity(nextCandidateToUpdateIndex, mostPopulatedPopulation.Affinity);
                remainingCandidatesCount--;
                nextCandidateToUpdateIndex++;
            }
        }
    }
}
