/*
 * Turns an election survey event into a notification for the election survey window, keeping each
 * politics' support score and the politics with the highest support. When score normalization
 * failed, only a failure flag is set and a fixed failure description is shown. The flag and the
 * strongest politics are saved as attributes, and the score dictionary as an element.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Serialization;

public class NotificationElectionSurvey : GuiNotification
{
    #region Fields

    private StaticString strongestPolitics;

    private Dictionary<StaticString, float> scorePerPolitics = new Dictionary<StaticString, float>();

    #endregion

    #region Constructors

    public NotificationElectionSurvey()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<ElectionSurveyNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    #endregion

    #region Properties

    public bool SurveyFailed { get; private set; }

    #endregion

    #region Methods

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        base.Bind(gameEvent);

        // A direct cast, so an event of another type throws InvalidCastException; the base Bind
        // result is not checked.
        EventElectionSurvey eventElectionSurvey = (EventElectionSurvey)gameEvent;
        ElectionResult electionResult = eventElectionSurvey.ElectionResult;

        if (electionResult.ScoreNormalizeFailed)
        {
            this.SurveyFailed = true;
            this.strongestPolitics = StaticString.Empty;
            return true;
        }

        Gui.Assert(electionResult.CandidatesCount > 0);
        this.strongestPolitics = StaticString.Empty;

        // Because the maximum starts at 0, only positive support can win, and on ties the first
        // candidate with the highest value keeps the lead. For supports 0.2, 0.5 and 0.5 the
        // second candidate wins.
        float maxValue = 0f;
        for (int i = 0; i < electionResult.Candidates.Count; i++)
        {
            ElectionResult.CandidateData candidateData = electionResult.Candidates[i];

            // Dictionary.Add throws on a repeated key, so each candidate's politics name must be
            // unique.
            this.scorePerPolitics.Add(candidateData.Politics.Name, candidateData.Support);

            if (candidateData.Support > maxValue)
            {
                maxValue = candidateData.Support;
                this.strongestPolitics = candidateData.Politics.Name;
            }
        }

        Gui.Assert(!StaticString.IsNullOrEmpty(this.strongestPolitics));
        return true;
    }

    public override string GetDescription()
    {
        if (this.SurveyFailed)
        {
            return "%NotificationFailedSurveyDescription";
        }

        // The base description is the localization key; its argument is the strongest politics'
        // localized title, shown in that politics' color.
        return Gui.Localize(base.GetDescription(), Gui.ColorizeText(Gui.Localize(Gui.GetTitle(this.strongestPolitics)), Gui.GetColor(this.strongestPolitics, false)));
    }

    public IEnumerable<KeyValuePair<StaticString, float>> EnumerateScoresPerPolitics()
    {
        return this.scorePerPolitics;
    }
    #endregion

    #region Persistency

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        this.SurveyFailed = serializer.SerializeAttribute<bool>("SurveyFailed", this.SurveyFailed);
        this.strongestPolitics = serializer.SerializeAttribute<StaticString>("StrongestPolitics", this.strongestPolitics);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.scorePerPolitics = serializer.SerializeElement<StaticString, float>("ScorePerPolitics", this.scorePerPolitics);
    }
    #endregion
}
