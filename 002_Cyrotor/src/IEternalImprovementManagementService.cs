/*
 * Service contract that takes StarSystemImprovement objects through register and unregister calls,
 * returns them for a given ColonizedStarSystem, and answers a bool query about one StarSystemNode.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IEternalImprovementManagementService : IService
{
    void RegisterEternalImprovement(StarSystemImprovement eternalImprovement);

    void UnregisterEternalImprovement(StarSystemImprovement eternalImprovement);

    IEnumerable<StarSystemImprovement> GetEternalImprovements(ColonizedStarSystem colonizedStarSystem);

    bool IsMarketplaceBuiltOnSystem(StarSystemNode systemNode);
}
