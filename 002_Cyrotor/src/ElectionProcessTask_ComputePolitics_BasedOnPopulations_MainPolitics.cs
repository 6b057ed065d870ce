/*
 * Gives every candidate slot the senate's MainPolitics, then logs each candidate's affinity and
 * politics name under the empire's name. Nothing is done when the election has already failed or
 * there are no slots.
 */
using System.Collections;
using System.Text;

public class ElectionProcessTask_ComputePolitics_BasedOnPopulations_MainPolitics : ElectionProcessTask
{
    public ElectionProcessTask_ComputePolitics_BasedOnPopulations_MainPolitics(ElectionProcessTaskDefinition taskDefinition)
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

        Senate senate = electionContext.Empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
        PoliticsDefinition mostSupportedPolitics = senate.MainPolitics;

        for (int i = 0; i < electionContext.ElectionResult.CandidatesCount; i++)
        {
            // Every slot gets the same politics; there is no draw and no weighting.
            electionContext.ElectionResult.SetCandidatePolitics(i, mostSupportedPolitics);
        }

        StringBuilder output = new StringBuilder(electionContext.Empire.Name + "\n");
        foreach (ElectionResult.CandidateData candidate in electionContext.ElectionResult.Candidates)
        {
            output.AppendFormat("{0} {1}\n", candidate.Affinity, candidate.Politics.Name);
        }

        Game.Log("[SenateV2] (MainPolitics) " + output);
    }
}
