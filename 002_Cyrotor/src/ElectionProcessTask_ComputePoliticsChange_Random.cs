/*
 * Gives each candidate a random chance to switch to a politics held by another candidate, then
 * logs the final line-up. The generator is seeded from the galaxy seed, the turn number and the
 * provider's seed. A candidate switches only when its roll exceeds one minus the senate's
 * CandidateChangePoliticsThresholdModifier. The new politics is drawn from the other candidates'
 * politics that differ from its own, with one entry per candidate, so a politics held by more
 * candidates is more likely to be chosen. A candidate without a politics marks the election as
 * failed and stops the task.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;
using System.Collections;
using System.Collections.Generic;
using System.Text;


public class ElectionProcessTask_ComputePoliticsChange_Random : ElectionProcessTask
{
    public ElectionProcessTask_ComputePoliticsChange_Random(ElectionProcessTaskDefinition taskDefinition)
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
        if (candidatesCount == 0)
        {
            yield break;
        }

        IGameService gameService = Services.GetService<IGameService>();
        Game game = (Game)gameService.Game;
        int seed = (int)game.Galaxy.Seed + game.Turn + electionContext.RandomSeedProvider.RandomSeed;
        Random populationElection = new Random(seed);
        Senate senate = electionContext.Empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
        // Example: a modifier of 0.2 gives a threshold of 0.8, so a roll of 0.85 triggers a switch
        // and a roll of 0.5 does not.
        float threshold = 1f - senate.GetPropertyValue(SimulationProperties.Senate.CandidateChangePoliticsThresholdModifier);

        StringBuilder output = new StringBuilder(electionContext.Empire.Name + "\n");
        List<PoliticsDefinition> availablePolitics = null;
        for (int i = 0; i < electionContext.ElectionResult.CandidatesCount; i++)
        {
            ElectionResult.CandidateData candidate = electionContext.ElectionResult.Candidates[i];
            if (candidate.Politics == null)
            {
                // Slots changed earlier in this loop keep their new politics when this early exit
                // happens.
                electionContext.SetError();
                yield break;
            }

            double roll = populationElection.NextDouble();
            if (roll <= threshold)
            {
                continue;
            }

            if (availablePolitics == null)
            {
                availablePolitics = new List<PoliticsDefinition>();
            }

            for (int j = 0; j < electionContext.ElectionResult.CandidatesCount; j++)
            {
                ElectionResult.CandidateData otherCandidate = electionContext.ElectionResult.Candidates[j];
                if (otherCandidate.Politics != candidate.Politics)
                {
                    availablePolitics.Add(otherCandidate.Politics);
                }
            }

            // When every candidate shares one politics there is nothing to switch to.
            if (availablePolitics.Count == 0)
            {
                continue;
            }

            PoliticsDefinition newCandidatePolitics = availablePolitics[populationElection.Next(0, availablePolitics.Count)];

            output.AppendFormat("# Change politics from '{0}' to '{1}' (Roll={2:0.000}/{3:0.000})\n", candidate.Politics.Name, newCandidatePolitics.Name, roll, threshold);
            // Written before SetCandidatePolitics, so the editor data keeps the politics the
            // candidate had before the switch.
            electionContext.ElectionResult.SetCandidateEditorData(i, "OriginalPolitics", (string)candidate.Politics.Name);
            electionContext.ElectionResult.SetCandidatePolitics(i, newCandidatePolitics);

            // Cleared so the next switching candidate builds its own list.
            availablePolitics.Clear();
        }

        foreach (ElectionResult.CandidateData candidate in electionContext.ElectionResult.Candidates)
        {
            output.AppendFormat("{0} {1}\n", candidate.Affinity, candidate.Politics.Name);
        }

        Game.Log("[SenateV2] (RandomChange) " + output);
    }
}
