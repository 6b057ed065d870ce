/*
 * Picks a politics for each candidate slot by a seeded weighted draw over the politics the
 * empire's senate has available. Execute builds one PoliticsScore per available politics, then
 * three steps fill it in order: population-weighted scores, then base weights scaled by candidate
 * count plus any player election-action bonus, then the draw. The draw turns base weights into
 * cumulative bands and, after each pick, widens the bands of the politics not picked. The order
 * matters because each step reads totals or fields the previous step wrote, including the static
 * TotalScore and TotalBaseWeight that every instance shares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;
using UnityEngine;

public class ElectionProcessTask_ComputeCandidatePolitics_Weighted : ElectionProcessTask
{
    public ElectionProcessTask_ComputeCandidatePolitics_Weighted(ElectionProcessTaskDefinition taskDefinition) : base(taskDefinition)
    {
    }

    public override IEnumerator Execute(ElectionProcess electionContext)
    {
        yield return base.Execute(electionContext);

        if (!electionContext.Succeed)
        {
            yield break;
        }

        Dictionary<PoliticsDefinition, PoliticsScore> availablePoliticsScores = new Dictionary<PoliticsDefinition, PoliticsScore>();
        // An empty senate list leaves nothing to weight, so the election is marked as failed
        // instead of continuing.
        if (!ComputeAvailablePolitics(electionContext, availablePoliticsScores))
        {
            electionContext.SetError();
            yield break;
        }

        ComputePoliticsScores(electionContext, availablePoliticsScores);

        ComputePoliticsBaseWeights(electionContext, availablePoliticsScores);

        ComputeElection(electionContext, availablePoliticsScores);
    }

    private static bool ComputeAvailablePolitics(ElectionProcess electionContext, Dictionary<PoliticsDefinition, PoliticsScore> availablePoliticsScores)
    {
        Senate senate = electionContext.Empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
        for (int i = 0; i < senate.AvailablePolitics.Count; ++i)
        {
            availablePoliticsScores.Add(senate.AvailablePolitics[i], new PoliticsScore());
        }

        return availablePoliticsScores.Count > 0;
    }

    private static void ComputePoliticsScores(ElectionProcess electionContext, Dictionary<PoliticsDefinition, PoliticsScore> availablePoliticsScores)
    {
        // TotalScore is static, so it is reset here before this election adds into it;
        // ComputePoliticsBaseWeights divides by it afterwards.
        PoliticsScore.TotalScore = 0f;
        foreach (var availablePoliticsScore in availablePoliticsScores.Keys)
        {
            float thisPoliticsTotalScore = 0f;
            foreach (var population in electionContext.PopulationOwnerContext.PopulationsByAffinity.Values)
            {
                PopulationStarSystem starSystemPopulation = population as PopulationStarSystem;

                if (starSystemPopulation != null)
                {
                    // Each star-system population adds its score for this politics multiplied by
                    // its head count; populations of other types add nothing.
                    thisPoliticsTotalScore += starSystemPopulation.GetPoliticsScore(availablePoliticsScore) * starSystemPopulation.Count;
                }
            }
            PoliticsScore.TotalScore += thisPoliticsTotalScore;

            availablePoliticsScores[availablePoliticsScore].Score = thisPoliticsTotalScore;
        }

        // A zero total would make the division in ComputePoliticsBaseWeights undefined, so every
        // politics gets score 1 and an equal share; with three politics the total becomes 3 and
        // each share is 1/3.
        if (Math.Abs(PoliticsScore.TotalScore) < float.Epsilon)
        {
            foreach (var item in availablePoliticsScores.Values)
            {
                item.Score = 1f;
                PoliticsScore.TotalScore += 1f;
            }
        }
    }

    private static void ComputePoliticsBaseWeights(ElectionProcess electionContext, Dictionary<PoliticsDefinition, PoliticsScore> availablePoliticsScores)
    {
        PoliticsScore.TotalBaseWeight = 0f;
        foreach (var item in availablePoliticsScores)
        {
            ElectionProcessTask_ComputeCandidatePolitics_Weighted.PoliticsScore politicsScore = item.Value;

            var electionActionInfo = electionContext.ElectionActionProvider.ElectionActionInfo;
            // Without a selected action and politics only a warning is logged; the base weight
            // below is still computed, with the bonus fields left at zero.
            if(electionActionInfo.SelectedAction == null || electionActionInfo.SelectedPolitics == null)
            {
                Game.LogWarning("ElectionActionInfo is not correctly set.");
            }
            else if((electionActionInfo.SelectedAction.Target == ElectionActionDefinition.TargetType.Self 
                    && item.Key.Name == electionActionInfo.SelectedPolitics.Name)
                        || (electionActionInfo.SelectedAction.Target == ElectionActionDefinition.TargetType.Others
                            && item.Key.Name != electionActionInfo.SelectedPolitics.Name))
            {
                // The bonus applies to the chosen politics when the action targets Self, and to
                // every other politics when it targets Others.
                politicsScore.PlayerActionBonus = electionActionInfo.SelectedAction.PlayerActionBonus;
                politicsScore.PlayerActionBonusWeightModifier = electionActionInfo.SelectedAction.PlayerActionBonusWeightModifier;
            }

            // Share of the total score times 100 times the candidate count, plus the bonus times
            // the candidate count. Example with scores 3 and 1, two candidates and no bonus:
            // 3/4*100*2 = 150 and 1/4*100*2 = 50, so TotalBaseWeight ends at 200.
            politicsScore.BaseWeight = (politicsScore.Score / PoliticsScore.TotalScore) * 100 * electionContext.ElectionResult.CandidatesCount
                + politicsScore.PlayerActionBonus * electionContext.ElectionResult.CandidatesCount;
            // Clamp keeps the weight at zero or above, so a negative bonus cannot give a politics
            // a negative band.
            politicsScore.Clamp();

            PoliticsScore.TotalBaseWeight += politicsScore.BaseWeight;
        }

        foreach (var item in availablePoliticsScores)
        {
            var politicsScore = item.Value;

            // Every politics gets the same bonus weight, a tenth of the summed base weights; in
            // the example above that is 20 each. This needs a second loop because the total is
            // only known once the first loop finishes.
            politicsScore.BonusWeight = 0.1f * PoliticsScore.TotalBaseWeight;
        }
    }

    private static void ComputeElection(ElectionProcess electionContext, Dictionary<PoliticsDefinition, PoliticsScore> availablePoliticsScores)
    {
        float totalScores = 0;
        var politicsWeights = new Dictionary<PoliticsDefinition, float>();
        foreach (var item in availablePoliticsScores)
        {
            // Stores cumulative upper bounds rather than raw weights: base weights 150 and 50
            // become the bands 0–150 and 150–200.
            politicsWeights.Add(item.Key, item.Value.BaseWeight + totalScores);
            totalScores += item.Value.BaseWeight;
        }

        List<PoliticsDefinition> politicsUIDs = new List<PoliticsDefinition>(politicsWeights.Keys);
        var gameService = Services.GetService<IGameService>();
        Game game = (Game)gameService.Game;
        // The seed mixes the galaxy seed, the turn number and the provider's seed, so the same
        // inputs on the same turn replay the same draws.
        int seed = (int)game.Galaxy.Seed + game.Turn + electionContext.RandomSeedProvider.RandomSeed;
        Cyrotor.Utilities.Random populationElection = new Cyrotor.Utilities.Random(seed);

        Game.Log("[rseed] " + electionContext.RandomSeedProvider.RandomSeed);
        for (int i = 0; i < electionContext.ElectionResult.CandidatesCount; i++)
        {
            totalScores = 0f;
            // The largest bound is the current end of the band range and scales the random value.
            foreach (var item in politicsWeights)
            {
                if (item.Value > totalScores)
                {
                    totalScores = item.Value;
                }   
            }

            var rndValue = (float)populationElection.NextDouble() * totalScores;
            PoliticsDefinition selectedPolitics = null;
            // The first politics whose upper bound reaches the random value wins, which gives each
            // politics a chance in proportion to its band width.
            foreach (var politicsWeight in politicsWeights)
            {
                if(rndValue <= politicsWeight.Value)
                {
                    selectedPolitics = politicsWeight.Key;
                    break;
                }
            }

            // After each draw, every politics not picked has its band widened by at least its
            // BonusWeight plus PlayerActionBonusWeightModifier, and later bounds move up by what
            // earlier entries gained. The picked politics only moves. With bands 0–150 and 150–200
            // and a bonus of 20, picking the first leaves it at 0–150 and moves the second to
            // 150–220, so a repeat pick becomes less likely.
            var localBonusWeightConsumed = 0f;
            for(int j = 0; j < politicsUIDs.Count; ++j)
            {
                var politics = politicsUIDs[j];
                
                if (politics == selectedPolitics)
                {
                   politicsWeights[politics] += localBonusWeightConsumed;
                    continue;
                }

                var politicsScore = availablePoliticsScores[politics];
                // The entry at j - 1 has already been updated in this pass, so its value is the
                // new lower edge of this band.
                var previousWeight = j == 0 ? 0.0f : politicsWeights[politicsUIDs[j - 1]];
                var currentWeight = politicsWeights[politics] + localBonusWeightConsumed;
                var totalWeight = politicsScore.BonusWeight + politicsScore.PlayerActionBonusWeightModifier;
                // Taking at least previousWeight minus currentWeight keeps the new bound no lower
                // than the previous one, so the bounds stay in ascending order.
                var localAddedBonus = Mathf.Max(totalWeight, previousWeight - currentWeight);

                politicsWeights[politics] += localAddedBonus + localBonusWeightConsumed;

                localBonusWeightConsumed += localAddedBonus;
            }

            // This check runs after the weight update, so when no band matched, every politics has
            // already received its bonus before the first one is used as the fallback.
            if (selectedPolitics == null)
            {
                selectedPolitics = politicsUIDs[0];

                Game.LogError("Election process could not select a political party. Falling back on '{0}'.", selectedPolitics.Name);
            }
            
            electionContext.ElectionResult.SetCandidatePolitics(i, selectedPolitics);
        }
    }

    /// <summary>
    /// Holds the working values of one politics for one election; the two static totals are shared
    /// by all instances and are reset by the compute steps before use.
    /// </summary>
    private class PoliticsScore
    {
        public static float TotalScore;
        public static float TotalBaseWeight;

        public float Score { get; set; }

        public float BaseWeight { get; set; }

        public float BonusWeight { get; set; }

        public float PlayerActionBonus { get; set; }

        public float PlayerActionBonusWeightModifier { get; set; }

        public static string StaticToString()
        {
            return string.Format("TotalScore: {0}, TotalBaseWeight: {1}", TotalScore, TotalBaseWeight);
        }

        public void Clamp()
        {
            // Negative base weights are raised to zero; no other field is changed.
            this.BaseWeight = Mathf.Max(0, this.BaseWeight);
        }

        public override string ToString()
        {
            return string.Format("Score: {0}, BaseWeight: {1}, BonusWeight: {2}, PAB: {3}, PABWM: {4}", Score, BaseWeight, BonusWeight, PlayerActionBonus, PlayerActionBonusWeightModifier);
        }
    }
}
