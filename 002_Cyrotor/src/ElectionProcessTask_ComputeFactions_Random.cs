/*
 * Assigns each candidate slot an affinity drawn at random from the keys of the
 * populations-by-affinity map. The generator is seeded from the galaxy seed, the turn number and
 * the provider's seed, so the same inputs on one turn give the same assignment. Population sizes
 * do not weight the draw.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ElectionProcessTask_ComputeFactions_Random : ElectionProcessTask
{
    public ElectionProcessTask_ComputeFactions_Random(ElectionProcessTaskDefinition taskDefinition)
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
        // Zero slots ends the task without marking an error.
        if (candidatesCount == 0)
        {
            yield break;
        }

        IGameService gameService = Services.GetService<IGameService>();
        Game game = (Game)gameService.Game;
        int seed = (int)game.Galaxy.Seed + game.Turn + electionContext.RandomSeedProvider.RandomSeed;
        Cyrotor.Utilities.Random populationElection = new Cyrotor.Utilities.Random(seed);

        List<StaticString> affinities = new List<StaticString>(electionContext.PopulationOwnerContext.PopulationsByAffinity.Keys);
        for (int i = 0; i < electionContext.ElectionResult.CandidatesCount; i++)
        {
            electionContext.ElectionResult.SetCandidateAffinity(i, affinities[populationElection.Next(0, affinities.Count)]);
        }
    }
}
