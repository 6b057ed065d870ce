/*
 * Election pipeline steps, each an ElectionProcessTask whose Execute coroutine first runs the base
 * step and stops unless the shared ElectionProcess still reports success. The steps read and write
 * one ElectionResult: candidate-count steps reset how many candidate slots exist, politics steps
 * fill each slot with a PoliticsDefinition, the clamp step eliminates weak candidates, the
 * abstention step clears representative votes, and the support step stores a per-council happiness
 * malus. Party scores come from star-system populations weighted by their size, and a player
 * election action can add a bonus to the chosen politics or to all others. The partial politics
 * steps split the slots into a deterministic front part and a seeded random back part, using the
 * context's deterministic ratio.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Random = Cyrotor.Utilities.Random;

/// <summary>
/// For each councillor, apply malus if he didn't vote for the elu politic.
/// </summary>
public class ElectionProcessTask_ApplySupportMalus : ElectionProcessTask
{
    public ElectionProcessTask_ApplySupportMalus(ElectionProcessTaskDefinition taskDefinition)
        : base(taskDefinition)
    { }

    /// <summary>
    /// Tallies, per council owner GUID, how many representatives sit in that council (slot 0) and
    /// how many of them hold the selected politics (slot 1), then turns the share outside that
    /// politics into a percentage malus. Example: a council with 4 representatives, 1 of them of
    /// the selected politics, gets (1 - 1/4) * 100 = 75; a council made up only of that politics
    /// gets 0.
    /// </summary>
    public override IEnumerator Execute(ElectionProcess electionContext)
    {
        yield return base.Execute(electionContext);
        if (!electionContext.Succeed)
        {
            yield break;
        }
        int candidatesCount = electionContext.ElectionResult.CandidatesCount;
        // With no candidate slots there is nothing to compare against, so no malus is set at all.
        if (candidatesCount == 0)
        {
            yield break;
        }

        // Datas
        ElectionActionInfo actionInfo = electionContext.ElectionActionProvider.ElectionActionInfo;
        Game.AssertNotNull(actionInfo.SelectedPolitics);

        // Compute number of representatives per council
        Dictionary<GameEntityGUID, int[]> representativesByCouncil = new Dictionary<GameEntityGUID, int[]>();
        foreach (Representative representative in electionContext.RepresentativesOwnerContext.Representatives)
        {
            if (!representativesByCouncil.ContainsKey(representative.Council.Owner.GUID))
            {
                // An entry is only created just before its slot 0 is incremented, so slot 0 is at
                // least 1 and the division below never divides by zero.
                representativesByCouncil[representative.Council.Owner.GUID] = new int[2];
            }
            representativesByCouncil[representative.Council.Owner.GUID][0]++;
            if (representative.Politics == actionInfo.SelectedPolitics)
            {
                representativesByCouncil[representative.Council.Owner.GUID][1]++;
            }
        }

        // Compute malus
        Dictionary<GameEntityGUID, float> malusByCouncil = new Dictionary<GameEntityGUID, float>();
        foreach (var pair in representativesByCouncil)
        {
            malusByCouncil[pair.Key] = (1f - (pair.Value[1] / ((float) pair.Value[0]))) * 100f;
        }
        // Councils without any representative get no entry in the dictionary.
        electionContext.ElectionResult.SetSystemHappinessMalus(malusByCouncil);
    }
}

/// <summary>
/// Sort the candidates by support and only keep the best ones, up to the maximum candidate count.
/// </summary>
public class ElectionProcessTask_ClampCandidates_SortBySupport : ElectionProcessTask
{
    public ElectionProcessTask_ClampCandidates_SortBySupport(ElectionProcessTaskDefinition taskDefinition)
        : base(taskDefinition)
    { }

    /// <summary>
    /// Eliminates candidates with near-zero support, orders the candidates from highest to lowest
    /// support, then eliminates every slot past the maximum candidate count.
    /// </summary>
    public override IEnumerator Execute(ElectionProcess electionContext)
    {
        yield return base.Execute(electionContext);
        if (!electionContext.Succeed)
        {
            yield break;
        }
        int candidatesCount = electionContext.ElectionResult.CandidatesCount;
        if (candidatesCount == 0)
        {
            yield break;
        }

        // MOO2 Mod: Remove candidates without support (support of 0).
        for (int i = electionContext.ElectionResult.Candidates.Count - 1; i >= 0; i--)
        {
            // Support below Single.Epsilon, the smallest positive float, is treated as no support.
            if (electionContext.ElectionResult.Candidates[i].Support < Single.Epsilon)
            {
                electionContext.ElectionResult.MarkCandidateAsEliminated(i);
            }
        }

        // Sort candidates by support.
        electionContext.ElectionResult.Candidates.Sort(delegate (ElectionResult.CandidateData a, ElectionResult.CandidateData b)
        {
            // Comparing b to a gives descending order; List.Sort is not stable, so candidates with
            // equal support may end up in any order relative to each other.
            return b.Support.CompareTo(a.Support);
        });

        // Clamp.
        int maxCandidates = electionContext.MaxCandidateProvider.MaxCandidates;
        if (electionContext.ElectionResult.CandidatesCount > maxCandidates)
        {
            // Walks from the last index down to maxCandidates, so slots 0 to maxCandidates - 1,
            // the strongest after sorting, are kept. Example: 7 candidates with a maximum of 5
            // eliminate indices 6 and 5.
            for (int candidateIndex = electionContext.ElectionResult.Candidates.Count - 1; candidateIndex >= maxCandidates; candidateIndex--)
            {
                electionContext.ElectionResult.MarkCandidateAsEliminated(candidateIndex);
            }
        }
    }
}

/// <summary>
/// Compute the number of representatives who will be abstent for each affinity.
/// </summary>
/// <remarks>
/// Use a specific formula for this election type.
/// </remarks>
public class ElectionProcessTask_ComputeAbstention_Proportional : ElectionProcessTask
{
    /// <summary>
    /// Reverse Polish tokens of the abstention formula, parsed once and shared by every instance of
    /// this task.
    /// </summary>
    private static object[] abstentionFromPopulationFormulaTokens;
    /// <summary>
    /// Shared interpreter context; its creation marks the formula as loaded, and it is the lock
    /// object for every evaluation.
    /// </summary>
    private static InterpreterContext abstentionFromPopulationInterpreterContext;

    public ElectionProcessTask_ComputeAbstention_Proportional(ElectionProcessTaskDefinition taskDefinition)
        : base(taskDefinition)
    { }

    /// <summary>
    /// Groups representatives by affinity, asks the formula how many of each group abstain, and
    /// gives that many of the group's representatives a null vote.
    /// </summary>
    public override IEnumerator Execute(ElectionProcess electionContext)
    {
        yield return base.Execute(electionContext);
        if (!electionContext.Succeed)
        {
            yield break;
        }

        Dictionary<StaticString, List<Representative>> representativesPerAffinity = new Dictionary<StaticString, List<Representative>>();
        foreach (Representative representative in electionContext.RepresentativesOwnerContext.Representatives)
        {
            if (!representativesPerAffinity.ContainsKey(representative.Affinity))
            {
                representativesPerAffinity.Add(representative.Affinity, new List<Representative>());
            }
            representativesPerAffinity[representative.Affinity].Add(representative);
        }

        // Reset votes before using them.
        electionContext.ElectionResult.ResetRepresentativeVotes();

        // Votes were reset just above so that nothing from an earlier pass survives; within a
        // group, the first representatives in enumeration order are the ones made to abstain.
        foreach (var item in representativesPerAffinity)
        {
            Population population = electionContext.PopulationOwnerContext.GetPopulationByAffinity(item.Key);
            if (population == null)
            {
                // A missing population logs an error, flags the process as failed and stops the
                // loop; groups handled before it keep the abstentions already set.
                Diagnostics.LogError("No population matching affinity '{0}'", item.Key);
                electionContext.SetError();
                break;
            }
            // The formula result is rounded to a whole count; Mathf.RoundToInt sends halves to the
            // even neighbour, so 2.5 gives 2 and 3.5 gives 4.
            int numberOfAbstentions = Mathf.RoundToInt(ComputeAbsentionFromPopulation(population, item.Value.Count));
            DepartmentOfTheInterior interior = electionContext.Empire.GetAgency<DepartmentOfTheInterior>();
            // The loop also stops at the group size, so a result above the group size makes the
            // whole group abstain, while zero or a negative result makes nobody abstain.
            for (int i = 0; i < item.Value.Count && i < numberOfAbstentions; i++)
            {
                electionContext.ElectionResult.SetRepresentativeVote(item.Value[i], null);
            }
        }
    }

    /// <summary>
    /// Evaluates the configured formula with the population registered as the interpreter's context
    /// object and the group size as NumberOfRepresentatives. The formula text is read from the
    /// runtime registry on the first call only; if tokenizing throws, a warning is logged and,
    /// because the context already exists, parsing is not attempted again on later calls.
    /// </summary>
    private static float ComputeAbsentionFromPopulation(SimulationObject context, float numberOfRepresentatives)
    {
        if (abstentionFromPopulationInterpreterContext == null)
        {
            abstentionFromPopulationInterpreterContext = new InterpreterContext();
            var abstentionFromPopulationFormula = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfDomesticAffairs/ElectionTaskFormulae/ComputeAbstention_Proportional");
            try
            {
                abstentionFromPopulationFormulaTokens = Interpreter.TokenizeToReversePolishNotation(abstentionFromPopulationFormula);
            }
            catch (Exception exception)
            {
                Diagnostics.LogWarning("An exception has been raised while parsing the ComputeAbstention_Proportional formula : {0}", exception.ToString());
            }
        }

        // Registration and execution share one lock because the context is static, so two
        // evaluations cannot overwrite each other's registered values mid-run.
        lock (abstentionFromPopulationInterpreterContext)
        {
            abstentionFromPopulationInterpreterContext.Register(InterpreterContext.ContextName, context);
            abstentionFromPopulationInterpreterContext.Register("NumberOfRepresentatives", numberOfRepresentatives);
            try
            {
                return (float) Interpreter.Execute(abstentionFromPopulationFormulaTokens, abstentionFromPopulationInterpreterContext);
            }
            catch (Exception exception)
            {
                // Any evaluation failure yields 0, which leads to no abstentions for that group.
                Diagnostics.LogWarning("An exception has been raised while executing the ComputeAbstention_Proportional formula : {0}", exception.ToString());
            }
            return 0f;
        }
    }
}

/// <summary>
/// Computes the total number of candidate, while taking the total population count as fixed.
/// </summary>
public class ElectionProcessTask_ComputeCandidateCount_PopulationCentric : ElectionProcessTask
{
    /// <summary>
    /// Name of the simulation property giving the number of candidates per unit of population.
    /// </summary>
    private static readonly StaticString ReadOnlyCandidateCountPerPopulationPropertyName = "CandidateCountPerPopulation";

    public ElectionProcessTask_ComputeCandidateCount_PopulationCentric(ElectionProcessTaskDefinition taskDefinition)
        : base(taskDefinition)
    { }

    /// <summary>
    /// Multiplies the population count by the per-population rate, rounds up and keeps at least one
    /// candidate, then replaces the candidate count. Example: population 7 at a rate of 0.3 gives
    /// 2.1, ceiled to 3; population 0 gives 0, raised to 1.
    /// </summary>
    public override IEnumerator Execute(ElectionProcess electionContext)
    {
        yield return base.Execute(electionContext);
        if (!electionContext.Succeed)
        {
            yield break;
        }

        int populationCount = electionContext.PopulationOwnerContext.PopulationCount;

        float candidatePerPopulation = electionContext.SimulationContext.GetPropertyValue(ReadOnlyCandidateCountPerPopulationPropertyName);
        Game.Assert(candidatePerPopulation > 0f);

        int candidateCount = Mathf.RoundToInt(Mathf.Max(1, Mathf.Ceil(populationCount * candidatePerPopulation)));
        electionContext.ElectionResult.ResetCandidatesCount(candidateCount);
    }
}

/// <summary>
/// Computes the total number of candidate, targetting a fixed quality value.
/// </summary>
public class ElectionProcessTask_ComputeCandidateCount_QualityCentric : ElectionProcessTask
{
    private static readonly StaticString ReadOnlyQualityPropertyName = "Quality";
    private static readonly StaticString ReadOnlyQualityNeededForCandidatePropertyName = "QualityNeededForCandidate";

    public ElectionProcessTask_ComputeCandidateCount_QualityCentric(ElectionProcessTaskDefinition taskDefinition)
        : base(taskDefinition)
    { }

    /// <summary>
    /// Divides the simulation's quality by the quality needed per candidate, rounds up and keeps at
    /// least one, then replaces the candidate count. Example: quality 10 with 4 needed per
    /// candidate gives 2.5, ceiled to 3; quality 0 gives 1.
    /// </summary>
    public override IEnumerator Execute(ElectionProcess electionContext)
    {
        yield return base.Execute(electionContext);
        if (!electionContext.Succeed)
        {
            yield break;
        }

        float quality = electionContext.SimulationContext.GetPropertyValue(ReadOnlyQualityPropertyName);

        float qualityNeededForCandidate = electionContext.SimulationContext.GetPropertyValue(ReadOnlyQualityNeededForCandidatePropertyName);

        int candidateCount = Mathf.RoundToInt(Mathf.Max(1, Mathf.Ceil(quality / qualityNeededForCandidate)));
        electionContext.ElectionResult.ResetCandidatesCount(candidateCount);
    }
}

/// <summary>
/// Compute all the candidate politics according to the full majority.
/// </summary>
/// <remarks>
/// If the sum of all patries score is 0% (for whatever reason), then all parties will have a score equal to 1 instead of 0.
/// </remarks>
public class ElectionProcessTask_ComputeCandidatePolitics_Majority : ElectionProcessTask
{
    public ElectionProcessTask_ComputeCandidatePolitics_Majority(ElectionProcessTaskDefinition taskDefinition)
        : base(taskDefinition)
    { }

    /// <summary>
    /// Scores each available politics, turns the scores into percentage weights plus any
    /// player-action bonus, and gives every candidate slot the one politics with the highest
    /// weight.
    /// </summary>
    public override IEnumerator Execute(ElectionProcess electionContext)
    {
        yield return base.Execute(electionContext);
        if (!electionContext.Succeed)
        {
            yield break;
        }

        Senate senate = electionContext.Empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;

        // Compute politics score
        float totalScore = 0f;
        Dictionary<PoliticsDefinition, float> scorePerPolitics = new Dictionary<PoliticsDefinition, float>();
        for (int i = 0; i < senate.AvailablePolitics.Count; i++)
        {
            float score = 0;
            PoliticsDefinition politicsDefinition = senate.AvailablePolitics[i];
            foreach (Population population in electionContext.PopulationOwnerContext.PopulationsByAffinity.Values)
            {
                if (population is PopulationStarSystem)
                {
                    // A politics' score is the sum, over star-system populations only, of that
                    // population's score for it times its size; other population kinds add
                    // nothing.
                    score += (population as PopulationStarSystem).GetPoliticsScore(politicsDefinition) * population.Count;
                }
            }
            totalScore += score;
            scorePerPolitics.Add(politicsDefinition, score);
        }
        // When all scores are (near) zero, each politics gets 1 and the total becomes the politics
        // count, so every politics receives an equal share instead of a division by zero.
        if (Math.Abs(totalScore) < Single.Epsilon)
        {
            List<PoliticsDefinition> pdHelper = new List<PoliticsDefinition>(scorePerPolitics.Keys);
            for (int i = 0; i < pdHelper.Count; i++)
            {
                scorePerPolitics[pdHelper[i]] = 1f;
                totalScore++;
            }
        }

        // No politics = no candidates..
        if (scorePerPolitics.Count == 0)
        {
            // An empty politics list leaves nothing to elect, so the process is flagged as failed.
            electionContext.SetError();
            yield break;
        }

        // Select the politics with the higher base weight
        float higherBaseWeight = 0f;
        PoliticsDefinition politicsWithHigherBaseWeight = null;
        foreach (var data in scorePerPolitics)
        {
            // Example: scores 30 and 10 give a total of 40 and weights of 75 and 25.
            float baseWeight = (data.Value / totalScore) * 100f;

            // Patch for BonusToWeight.
            ElectionActionInfo eai = electionContext.ElectionActionProvider.ElectionActionInfo;
            if (eai.SelectedPolitics != null)
            {
                // A Self action adds the bonus only to the selected politics; an Others action
                // adds it to every other politics. Example: an Others action on the 75-weight
                // politics with a bonus of 60 lifts the 25-weight one to 85, which then wins. The
                // Max below floors any weight at zero.
                if ((eai.SelectedAction.Target == ElectionActionDefinition.TargetType.Self && data.Key.Name == eai.SelectedPolitics.Name) ||
                    (eai.SelectedAction.Target == ElectionActionDefinition.TargetType.Others && data.Key.Name != eai.SelectedPolitics.Name))
                {
                    baseWeight += eai.SelectedAction.PlayerActionBonus;
                }
            }
            baseWeight = Mathf.Max(0f, baseWeight);

            // Comparing strictly from a start of 0 means a zero weight is never picked, and on
            // ties the first politics enumerated wins.
            if (baseWeight > higherBaseWeight)
            {
                higherBaseWeight = baseWeight;
                politicsWithHigherBaseWeight = data.Key;
            }
        }

        // Safety net. Prevent null argument exception.
        if (politicsWithHigherBaseWeight == null)
        {
            // Reached when every weight is 0 after the bonus and the floor.
            electionContext.SetError();
            yield break;
        }
        // Fill the candidates with the selected politics.
        for (int i = 0; i < electionContext.ElectionResult.CandidatesCount; i++)
        {
            electionContext.ElectionResult.SetCandidatePolitics(i, politicsWithHigherBaseWeight);
        }
    }
}

/// <summary>
/// Compute the candidate politics according to partial proportional.
/// </summary>
/// <remarks>
/// If the sum of all patries score is 0% (for whatever reason), then all parties will have a score equal to 1 instead of 0.
/// </remarks>
public class ElectionProcessTask_ComputeCandidatePolitics_PartialProportional : ElectionProcessTask
{
    public ElectionProcessTask_ComputeCandidatePolitics_PartialProportional(ElectionProcessTaskDefinition taskDefinition)
        : base(taskDefinition)
    { }

    /// <summary>
    /// Normalises each politics' support to shares summing to 1, then fills the first
    /// ceil(CandidatesCount * deterministic ratio) slots one at a time with the largest remaining
    /// quota, so this part of the slate follows support as closely as whole slots allow. Example:
    /// 10 candidates at a ratio of 0.3 give 3 deterministic slots.
    /// </summary>
    public override IEnumerator Execute(ElectionProcess electionContext)
    {
        yield return base.Execute(electionContext);
        if (!electionContext.Succeed)
        {
            yield break;
        }


        PoliticScore[] supportPerPolitics;
        ComputeAvailablePolitics(electionContext, out supportPerPolitics);
        ComputePoliticsScores(electionContext, supportPerPolitics);

        // Compute how much candidates will be affected by this deterministic pass.
        float candidatesRatioToProcess = electionContext.ComputeDeterministicRatio();
        // Compute the candidate count to process deterministically.
        int canditatesToProcess = Mathf.CeilToInt(electionContext.ElectionResult.CandidatesCount * candidatesRatioToProcess);


        // Copy the scores.
        PoliticScore[] repartitionValuePerPolitics = new PoliticScore[supportPerPolitics.Length];
        for (int i = 0; i < repartitionValuePerPolitics.Length; i++)
        {
            // A share times the slot count is that politics' expected number of slots; for example
            // shares 0.5, 0.3 and 0.2 over 4 slots give 2.0, 1.2 and 0.8.
            repartitionValuePerPolitics[i] = new PoliticScore(supportPerPolitics[i].Politics, supportPerPolitics[i].Score * canditatesToProcess);
        }

        // Affect the first few candidates (facing to the candidate count to process)
        for (int candidateIndex = 0; candidateIndex < canditatesToProcess; candidateIndex++)
        {
            float higher = Single.MinValue;
            PoliticsDefinition higherPoliticsDefinition = null;

            // Find the higher amont remaining.
            for (int j = 0; j < repartitionValuePerPolitics.Length; j++)
            {
                // Starting from Single.MinValue guarantees a pick whenever the list is non-empty;
                // with the strict comparison, ties go to the earlier entry.
                if (repartitionValuePerPolitics[j].Score > higher)
                {
                    higher = repartitionValuePerPolitics[j].Score;
                    higherPoliticsDefinition = repartitionValuePerPolitics[j].Politics;
                }
            }
            Game.AssertNotNull(higherPoliticsDefinition);
            electionContext.ElectionResult.SetCandidatePolitics(candidateIndex, higherPoliticsDefinition);
            for (int j = 0; j < repartitionValuePerPolitics.Length; j++)
            {
                // The element is edited through the array index, so the change to this struct
                // stays in the array; editing a local copy would have no effect.
                if (repartitionValuePerPolitics[j].Politics == higherPoliticsDefinition)
                {
                    // The winner's quota drops by 1 - 1/n rather than by a whole slot. With quotas
                    // 2.0, 1.2, 0.8 and n = 4: slot 0 takes A (2.0 becomes 1.25), slot 1 takes A
                    // again (1.25 becomes 0.5), slot 2 takes B (1.2 becomes 0.45), slot 3 takes C
                    // (0.8), giving A, A, B, C.
                    repartitionValuePerPolitics[j].Score -= (1f - 1f / canditatesToProcess);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Creates one zero-score entry per senate politics in senate order; the result reports whether
    /// any exist.
    /// </summary>
    private static bool ComputeAvailablePolitics(ElectionProcess electionContext, out PoliticScore[] supportPerPolitics)
    {
        // Retrieve all the available politics
        Senate senate = electionContext.Empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
        supportPerPolitics = new PoliticScore[senate.AvailablePolitics.Count];
        for (int i = 0; i < senate.AvailablePolitics.Count; i++)
        {
            supportPerPolitics[i] = new PoliticScore(senate.AvailablePolitics[i], 0f);
        }
        return supportPerPolitics.Length > 0;
    }

    /// <summary>
    /// Computes the same population-weighted scores as the majority step, including the equal-score
    /// fallback, then divides each by the total so the shares sum to 1. An empty array leaves
    /// nothing to change.
    /// </summary>
    private static void ComputePoliticsScores(ElectionProcess electionContext, PoliticScore[] supportPerPolitics)
    {
        // Compute politics score
        float totalScore = 0f;
        for (int i = 0; i < supportPerPolitics.Length; i++)
        {
            float score = 0;
            foreach (Population population in electionContext.PopulationOwnerContext.PopulationsByAffinity.Values)
            {
                if (population is PopulationStarSystem)
                {
                    score += (population as PopulationStarSystem).GetPoliticsScore(supportPerPolitics[i].Politics) * population.Count;
                }
            }
            totalScore += score;
            supportPerPolitics[i].Score = score;
        }
        if (Math.Abs(totalScore) < Single.Epsilon)
        {
            for (int i = 0; i < supportPerPolitics.Length; i++)
            {
                supportPerPolitics[i].Score = 1f;
                totalScore++;
            }
        }
        for (int i = 0; i < supportPerPolitics.Length; i++)
        {
            supportPerPolitics[i].Score /= totalScore;
        }
    }

    /// <summary>
    /// Pairs a politics with a mutable score; as a struct it has to be updated in place through the
    /// array.
    /// </summary>
    struct PoliticScore
    {
        public readonly PoliticsDefinition Politics;
        public float Score;

        public PoliticScore(PoliticsDefinition politics, float score)
        {
            this.Politics = politics;
            this.Score = score;
        }
    }
}

/// <summary>
/// Compute all the candidate politics according to partial weighted.
/// </summary>
/// <remarks>
/// If the sum of all patries score is 0% (for whatever reason), then all parties will have a score equal to 1 instead of 0.
/// </remarks>
public class ElectionProcessTask_ComputeCandidatePolitics_PartialWeighted : ElectionProcessTask
{
    /// <summary>
    /// This class handles the politics score.
    /// </summary>
    /// <remarks>
    /// For mod users : Modify this class for your own personal gameplay.
    /// </remarks>
    class PoliticsScore
    {
        /// <summary>
        /// Sum of raw scores over all politics; it is static, so every instance shares it, and
        /// ComputePoliticsScores must set it before ComputePoliticsBaseWeights reads it.
        /// </summary>
        public static float TotalScore;
        /// <summary>
        /// Sum of the clamped base weights, built in ComputePoliticsBaseWeights and used there to
        /// derive each bonus weight.
        /// </summary>
        public static float TotalBaseWeight;

        public PoliticsScore()
        {}

        public float Score { get; set; }
        public float BaseWeight { get; set; }
        public float BonusWeight { get; set; }
        public float PlayerActionBonus { get; set; }
        public float PlayerActionBonusWeightModifier { get; set; }

        public static string StaticToString()
        {
            return string.Format("TotalScore: {0}, TotalBaseWeight: {1}",
                                 TotalScore, TotalBaseWeight);
        }

        /// <summary>
        /// Flooring at zero keeps a negative action bonus from producing a negative interval in the
        /// random draw.
        /// </summary>
        public void Clamp()
        {
            BaseWeight = Mathf.Max(0f, BaseWeight);
        }

        public override string ToString()
        {
            return string.Format("Score: {0}, BaseWeight: {1}, BonusWeight: {2}, PAB: {3}, PABWM: {4}",
                Score, BaseWeight, BonusWeight, PlayerActionBonus, PlayerActionBonusWeightModifier);
        }
    }

    public ElectionProcessTask_ComputeCandidatePolitics_PartialWeighted(ElectionProcessTaskDefinition taskDefinition)
        : base(taskDefinition)
    { }

    /// <summary>
    /// The stages must run in this order, since each one reads what the previous one stored in the
    /// shared dictionary and in the static totals.
    /// </summary>
    public override IEnumerator Execute(ElectionProcess electionContext)
    {
        yield return base.Execute(electionContext);
        if (!electionContext.Succeed)
        {
            yield break;
        }

        Dictionary<PoliticsDefinition, PoliticsScore> availablePoliticScores = new Dictionary<PoliticsDefinition, PoliticsScore>();

        // Compute the available politics from the electionContext.
        if (!ComputeAvailablePolitics(electionContext, availablePoliticScores))
        {
            electionContext.SetError();
            yield break;
        }

        // Compute the politics scores without using the base weigths.
        ComputePoliticsScores(electionContext, availablePoliticScores);

        // Compute the politics base weights.
        ComputePoliticsBaseWeights(electionContext, availablePoliticScores);

        // Compute the candidate politics.
        ComputeElection(electionContext, availablePoliticScores);
    }


    /// <summary>
    /// Adds one fresh score entry per senate politics; Dictionary.Add throws on a duplicate key. A
    /// false result makes Execute flag the process as failed.
    /// </summary>
    private static bool ComputeAvailablePolitics(ElectionProcess electionContext, Dictionary<PoliticsDefinition, PoliticsScore> availablePoliticsScore)
    {
        // Retrieve all the available politics
        Senate senate = electionContext.Empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
        for (int i = 0; i < senate.AvailablePolitics.Count; i++)
        {
            availablePoliticsScore.Add(senate.AvailablePolitics[i], new PoliticsScore());
        }
        return availablePoliticsScore.Count > 0;
    }

    /// <summary>
    /// Stores raw, un-normalised scores; the share is taken against TotalScore when base weights
    /// are computed.
    /// </summary>
    private static void ComputePoliticsScores(ElectionProcess electionContext, Dictionary<PoliticsDefinition, PoliticsScore> availablePoliticsScores)
    {
        // Compute politics score
        PoliticsScore.TotalScore = 0f;
        foreach (PoliticsDefinition politicsDefinition in availablePoliticsScores.Keys)
        {
            float score = 0;
            foreach (Population population in electionContext.PopulationOwnerContext.PopulationsByAffinity.Values)
            {
                if (population is PopulationStarSystem)
                {
                    score += (population as PopulationStarSystem).GetPoliticsScore(politicsDefinition) * population.Count;
                }
            }
            PoliticsScore.TotalScore += score;
            availablePoliticsScores[politicsDefinition].Score = score;
        }
        if (Math.Abs(PoliticsScore.TotalScore) < Single.Epsilon)
        {
            foreach (var politicsScore in availablePoliticsScores.Values)
            {
                politicsScore.Score = 1f;
                PoliticsScore.TotalScore++;
            }
        }
    }

    /// <summary>
    /// With n = ceil(CandidatesCount * (1 - deterministic ratio)) random slots, BaseWeight = (share
    /// * 100 + player bonus) * n, floored at zero. Example: a share of 0.6, no bonus and 4 random
    /// slots give 240. Only politics matching the action's target get the bonus and weight
    /// modifier; the others keep 0 for both.
    /// </summary>
    private static void ComputePoliticsBaseWeights(ElectionProcess electionContext, Dictionary<PoliticsDefinition, PoliticsScore> availablePoliticsScores)
    {
        // Compute base weight
        PoliticsScore.TotalBaseWeight = 0f;

        foreach (KeyValuePair<PoliticsDefinition, PoliticsScore> data in availablePoliticsScores)
        {
            PoliticsScore politicsScore = data.Value;

            // Player Action.
            ElectionActionInfo eai = electionContext.ElectionActionProvider.ElectionActionInfo;
            // The action info is fetched and checked once per politics, so an incomplete action
            // logs one warning for each politics.
            if (eai.SelectedAction == null || eai.SelectedPolitics == null)
            {
                Game.LogWarning("ElectionActionInfo is not correctly set.");
            }
            else if (eai.SelectedAction.Target == ElectionActionDefinition.TargetType.Self && data.Key.Name == eai.SelectedPolitics.Name ||
                     eai.SelectedAction.Target == ElectionActionDefinition.TargetType.Others && data.Key.Name != eai.SelectedPolitics.Name)
            {
                politicsScore.PlayerActionBonus = eai.SelectedAction.PlayerActionBonus;
                politicsScore.PlayerActionBonusWeightModifier = eai.SelectedAction.PlayerActionBonusWeightModifier;
            }

            // Compute the ratio of candidates left to the random pass.
            float candidatesRatioToProcess = 1f - electionContext.ComputeDeterministicRatio();
            // Compute the candidate count to process randomly.
            int canditatesToProcess = Mathf.CeilToInt(electionContext.ElectionResult.CandidatesCount * candidatesRatioToProcess);

            politicsScore.BaseWeight = ((politicsScore.Score / PoliticsScore.TotalScore) * 100 * canditatesToProcess) + (politicsScore.PlayerActionBonus * canditatesToProcess);
            politicsScore.Clamp();
            PoliticsScore.TotalBaseWeight += politicsScore.BaseWeight;
        }

        // Compute bonus to weight.
        foreach (KeyValuePair<PoliticsDefinition, PoliticsScore> data in availablePoliticsScores)
        {
            PoliticsScore politicsScore = data.Value;

            // Every politics receives the same bonus weight, a tenth of the total base weight; it
            // is the base amount a politics' interval grows by each time it is not drawn.
            politicsScore.BonusWeight = (0.1f * PoliticsScore.TotalBaseWeight);
        }
    }

    /// <summary>
    /// Builds cumulative upper bounds from the base weights, then for each of the last
    /// ceil(CandidatesCount * (1 - ratio)) slots draws a seeded random value, picks the first
    /// politics whose bound reaches it, and widens every other politics' interval before the next
    /// draw.
    /// </summary>
    private static void ComputeElection(ElectionProcess electionContext, Dictionary<PoliticsDefinition, PoliticsScore> availablePoliticsScores)
    {

        // Weighting
        float accumulation = 0;
        Dictionary<PoliticsDefinition, float> accumulations = new Dictionary<PoliticsDefinition, float>();
        foreach (KeyValuePair<PoliticsDefinition, PoliticsScore> data in availablePoliticsScores)
        {
            // Each value is the upper bound of that politics' interval; for example base weights
            // 60 and 40 give bounds 60 and 100.
            accumulations.Add(data.Key, data.Value.BaseWeight + accumulation);
            accumulation += data.Value.BaseWeight;
        }
        List<PoliticsDefinition> pbHelper = new List<PoliticsDefinition>(accumulations.Keys);

        // Generate seed
        Game game = ((Game)Services.GetService<IGameService>().Game);
        // The seed adds the galaxy seed, the turn and the provider seed, so the same game state
        // and seed replay the same draws while a new turn changes them.
        int rndSeed = ((int)game.Galaxy.Seed + game.Turn) + electionContext.RandomSeedProvider.RandomSeed;
        Random random = new Random(rndSeed);
        Game.Log("[rseed] " + electionContext.RandomSeedProvider.RandomSeed);

        // Compute the remaining ratio.
        float remainingRatio = 1 - electionContext.ComputeDeterministicRatio();
        // Compute how much candidates still needs to be processed.
        int remainingCandidatesToProcess = Mathf.CeilToInt(electionContext.ElectionResult.CandidatesCount * remainingRatio);
        // Run for the remaining candidates.
        for (int i = electionContext.ElectionResult.CandidatesCount - remainingCandidatesToProcess; i < electionContext.ElectionResult.CandidatesCount; i++)
        {
            // The slots run from CandidatesCount - remaining to the end, behind the front slots.
            // Because bounds grow after every draw, the top of the range is found again each time
            // as the largest bound.
            accumulation = 0f;
            foreach (var data in accumulations)
            {
                if (data.Value > accumulation)
                {
                    accumulation = data.Value;
                }
            }

            // NextDouble lies in [0, 1), so the value falls inside the whole range; if every bound
            // is 0 the value is 0 and the first politics is taken.
            float rndValue = (float)random.NextDouble() * accumulation;
            PoliticsDefinition selectedPolitics = null;
            foreach (KeyValuePair<PoliticsDefinition, float> data in accumulations)
            {
                // Using <= sends a value lying exactly on a bound to the lower interval.
                if (rndValue <= data.Value)
                {
                    selectedPolitics = data.Key;
                    break;
                }
            }
            // MOO2 Bonus to weight redistribution.
            float redistribution = 0f;
            // Walks the politics in order, carrying the total shift so far. The drawn politics
            // only moves by that shift, so its width stays the same; each other politics grows by
            // its own amount plus the shift. Example: bounds A 60, B 100 with bonus weight 10
            // each: drawing A leaves A at 60 and moves B to 110 (B's width 40 becomes 50); drawing
            // B moves A to 70 and B to 110 (A's width becomes 70, B's stays 40).
            for (int j = 0; j < pbHelper.Count; j++)
            {
                PoliticsDefinition politicsDefinition = pbHelper[j];
                if (politicsDefinition == selectedPolitics)
                {
                    accumulations[politicsDefinition] += redistribution;
                    continue;
                }

                PoliticsScore politicsScore = availablePoliticsScores[politicsDefinition];

                // The previous politics' already updated bound serves as this politics' lower
                // edge, and 0 serves for the first.
                float totalWeight = j == 0 ? 0 : accumulations[pbHelper[j - 1]];
                float weight = accumulations[politicsDefinition] + redistribution;

                float formalRedistribution = politicsScore.BonusWeight + politicsScore.PlayerActionBonusWeightModifier;

                // The formal amount normally wins; the second term only matters when a negative
                // modifier would push this bound below the lower edge, and it then keeps the
                // bounds from decreasing.
                float redist = Mathf.Max(formalRedistribution, totalWeight - weight);

                accumulations[politicsDefinition] += redist + redistribution;
                redistribution += redist;
            }

            // If no politics was picked, the first listed politics is used and an error is logged.
            if (selectedPolitics == null)
            {
                selectedPolitics = pbHelper[0];
                Game.LogError("Election process could not select a political party. Falling back on '{0}'.", selectedPolitics.Name);
            }
            electionContext.ElectionResult.SetCandidatePolitics(i, selectedPolitics);
        }
    }
}
