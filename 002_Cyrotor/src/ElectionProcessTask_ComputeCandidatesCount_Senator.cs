/*
 * Sets the Senate candidate count from how representatives are spread across politics. It counts
 * representatives per politics, turns the counts into shares of all representatives, and sorts the
 * shares from highest to lowest. It then counts how many leading shares, at most four, reach the
 * registry's required support. Example: ten representatives split 5, 3 and 2 give 0.5, 0.3 and
 * 0.2; with a required support of 0.25 the count is 2. With no representatives the share list is
 * empty and the count is 0.
 */
using Cyrotor;
using Cyrotor.Unity.Runtime;
using System.Collections;
using System.Collections.Generic;

public class ElectionProcessTask_ComputeCandidatesCount_Senator : ElectionProcessTask
{
    /// <summary>
    /// Registry key for the minimum share of representatives a politics needs to count toward the
    /// Senate candidate total.
    /// </summary>
    private static readonly StaticString RegistryKey_RequiredSupportForPoliticsToEnterSenate =
        "Gameplay/Empire/Agencies/DepartmentOfDomesticAffairs/RequiredSupportForPoliticsToEnterSenate";

    public ElectionProcessTask_ComputeCandidatesCount_Senator(ElectionProcessTaskDefinition taskDefinition)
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
        
        // Get data from representatives
        int numberOfRepresentatives = 0;
        var politicsRepresentativeSupport = new Dictionary<PoliticsDefinition, int>();
        foreach (var representative in electionContext.RepresentativesOwnerContext.Representatives)
        {
            numberOfRepresentatives++;
            if(politicsRepresentativeSupport.ContainsKey(representative.Politics) == false)
            {
                politicsRepresentativeSupport.Add(representative.Politics, 1);
            }else
            {
                politicsRepresentativeSupport[representative.Politics]++;
            }
        }
        
        // Get percentages
        List<float> politicsSortedSupport = new List<float>();
        foreach(KeyValuePair<PoliticsDefinition, int> kvp in politicsRepresentativeSupport)
        {
            // Only the share is kept, not the politics it belongs to, because only the number of
            // qualifying politics is needed.
            politicsSortedSupport.Add(kvp.Value / (float)numberOfRepresentatives);
        }
        
        // Sort the politics decreasingly by support
        politicsSortedSupport.Sort((a, b) => b.CompareTo(a));

        // Find the top 4 politics that have enough support
        int candidateCount = 0;
        int politicsIndex = 0;
        float requiredSupportForPoliticsToEnterSenate = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(RegistryKey_RequiredSupportForPoliticsToEnterSenate);
        while( politicsIndex < politicsSortedSupport.Count && candidateCount < 4)
        {
            // The shares are sorted, so the first one below the threshold ends the scan;
            // politicsIndex advances on every check.
            if(politicsSortedSupport[politicsIndex++] >= requiredSupportForPoliticsToEnterSenate)
            {
                candidateCount++;
            }else
            {
                break;
            }
        }

        // Fill the candidate count
        electionContext.ElectionResult.ResetCandidatesCount(candidateCount);
    }
}
