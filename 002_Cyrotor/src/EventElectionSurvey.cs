using System.Text;
using Cyrotor.Unity.Game;

/// <summary>
/// This event is used to deliver an election survey with the support of each politics.
/// </summary>
public class EventElectionSurvey : Cyrotor.Unity.Event.EmpireEvent
{
    #region Constructors

    /// <summary>
    /// Holds the result by reference, so later changes to it show in the event.
    /// </summary>
    public EventElectionSurvey(Empire empire, ElectionResult electionResult) : base(empire) 
    { 
        this.ElectionResult = electionResult;
    }

    #endregion
    #region Public Methods
    public ElectionResult ElectionResult { get; private set; }
    #endregion

    public override string ToString()
    {
        var result = new StringBuilder();

        for (int i = 0; i < this.ElectionResult.CandidatesCount; i++)
        {
            ElectionResult.CandidateData data = this.ElectionResult.Candidates[i];
            // Support is a fraction shown as a percent with two decimals: 0.375 prints 37.50%.
            result.AppendFormat("{0}: {1:0.00}%\n", data.Politics, data.Support * 100);
        }

        return result.ToString();
    }
}
