/*
 * Election task that ranks candidates by support and gives each distinct support level an
 * experience gain, read from a comma-separated registry list; the highest support level gets the
 * first value.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class ElectionProcessTask_ApplyExperienceGain : ElectionProcessTask
{
    public ElectionProcessTask_ApplyExperienceGain(ElectionProcessTaskDefinition taskDefinition) : base(taskDefinition)
    {
        // The list is read once per task object. Entries that fail to parse become 0, so "3,x,1"
        // gives [3, 0, 1].
        string value = Runtime.Registry.GetValue(this.experienceGainsPath);
        string[] gainValues = value.Split(new char[]
        {
            ','
        });
        int gainCount = gainValues.Length;
        this.experienceGains = new int[gainCount];
        for (int i = 0; i < gainCount; i++)
        {
            int experienceGain = 0;
            int.TryParse(gainValues[i], out experienceGain);
            this.experienceGains[i] = experienceGain;
        }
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
        ElectionResult results = electionContext.ElectionResult;
        // Sorts the shared candidate list in place, so later tasks see candidates in descending
        // order of support.
        results.Candidates.Sort(delegate(ElectionResult.CandidateData lhs, ElectionResult.CandidateData rhs)
        {
            return rhs.Support.CompareTo(lhs.Support);
        });
        // Starting at float.MaxValue makes the first candidate open level 0, and equal supports
        // share a level. Example with gains [3, 2, 1] and supports 0.5, 0.5, 0.3, 0.2, 0.1: both
        // 0.5 get 3, 0.3 gets 2 and 0.2 gets 1. The 0.1 candidate reaches level 3 and stops the
        // loop, keeping its previous gain.
        float lastSupport = float.MaxValue;
        int gainIdx = -1;
        for (int i = 0; i < results.Candidates.Count; i++)
        {
            ElectionResult.CandidateData candidateData = results.Candidates[i];
            if (Mathf.Abs(lastSupport - candidateData.Support) > float.Epsilon)
            {
                lastSupport = candidateData.Support;
                gainIdx++;
            }
            if (gainIdx >= this.experienceGains.Length)
            {
                break;
            }
            candidateData.ExperienceGain = this.experienceGains[gainIdx];
        }
        yield break;
    }

    private int[] experienceGains;

    private readonly StaticString experienceGainsPath = "Gameplay/Empire/Agencies/DepartmentOfDomesticAffairs/PoliticsElectionScores";
}
