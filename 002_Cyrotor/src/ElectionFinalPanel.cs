/*
 * Shows the election results: winning senators with their support and incoming vote redirections,
 * recently unlocked laws, and campaign action outcomes. Show takes an ElectionResult from args[0]
 * and copies each candidate's figures into a GUID-keyed dictionary, along with the redirection
 * array. It also builds the outcome lines, adds a happiness malus line when unhappiness is
 * nonzero, and stops the election music. Refresh rebuilds the senator cards from these copies, so
 * Show must run first; Hide clears them. OnNextStepCb acknowledges the election and closes the
 * election window.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class ElectionFinalPanel : ElectionPanel
{
    /// <summary>
    /// Copy of one candidate's result figures, kept so the senator cards can be rebuilt on any
    /// Refresh.
    /// </summary>
    public class CandidateDataOffline
    {
        public float IntermediateSupport;

        public float FinalSupport;

        public int ExperienceGain;

        public CandidateDataOffline(float intermediateSupport, float support, int experienceGain)
        {
            IntermediateSupport = intermediateSupport;
            FinalSupport = support;
            ExperienceGain = experienceGain;
        }
    }

    private static readonly StaticString ReadOnlySystemHappinessMalusKey = "%SystemHappinessMalus";

    public Transform WinnerSenatorCardPrefab;

    public Transform UnlockedLawLinePrefab;

    public Transform ElectionActionOutcomeLinePrefab;

    public AgeTransform WinnerSenatorCardsTable;

    public AgeTransform UnlockedLawsGroup;

    public AgePrimitiveLabel NoNewLawsLabel;

    public AgeTransform UnlockedLawLinesTable;

    public AgeControlScrollView UnlockedLawScrollView;

    public AgeTransform ElectionActionOutcomesGroup;

    public AgeTransform ElectionActionOutcomesTable;

    public AgePrimitiveLabel ActionOutcomesLabel;

    public AgePrimitiveLabel NoActionOutcomesLabel;

    private Senate Senate { get; set; }

    private DepartmentOfDomesticAffairs departmentOfDomesticAffairs;

    /// <summary>
    /// Keyed by candidate GUID. BindWinnerSenatorCard indexes it by senator.GUID, so a senator
    /// missing from the result's candidates would throw KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<GameEntityGUID, CandidateDataOffline> candidateToData = new Dictionary<GameEntityGUID, CandidateDataOffline>();

    /// <summary>
    /// Scratch list shared by all senator cards and cleared for each card before it is filled.
    /// </summary>
    private readonly List<ElectionResult.VoteRedirection> filteredRedirections = new List<ElectionResult.VoteRedirection>();

    private List<LawDefinition> unlockedLaws;

    private List<GuiElectionActionOutcome> electionActionOutcomes;

    private ElectionResult.VoteRedirection[] voteRedirections;

    public override void Show(ElectionModalWindow.ElectionGuiReadyHandler onGuiReady, params object[] args)
    {
        base.Show(onGuiReady, args);
        GuiGovernment guiGovernment = Gui.GuiWrapperProviderService.GetGuiGovernment(Gui.PlayerEmpire.GetSenat().Government.Definition.Name);
        // The title is replaced when the player's government cannot redirect votes.
        if (!guiGovernment.CanRedirectVotes(Gui.PlayerEmpire))
        {
            PanelTitleLabel.Text = "%ElectionFinalPanelNoVoteRedirectionTitle";
        }
        ElectionResult electionResult = args[0] as ElectionResult;
        departmentOfDomesticAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>();
        Senate senate = departmentOfDomesticAffairs.Senate;
        unlockedLaws = senate.GetRecentlyUnlockedLaws(true);
        ElectionActionOutcome.OutcomeResult outcomeResult = departmentOfDomesticAffairs.Election.ElectionActionInfo.OutcomeResult;
        electionActionOutcomes = new List<GuiElectionActionOutcome>(outcomeResult.Count);
        // One outcome line per entry in the outcome result, each carrying its own success flag
        // from Succeed(i).
        for (int i = 0; i < outcomeResult.Count; i++)
        {
            electionActionOutcomes.Add(new GuiElectionActionOutcome(outcomeResult.ElectionAction, outcomeResult[i], outcomeResult.Succeed(i)));
        }
        float unhappyPopulationPercent = senate.GetPropertyValue(SimulationProperties.Empire.UnhappyPopulationPercent);
        // The malus line is added only when the percentage is not effectively zero. The absolute
        // value is compared, so negative percentages also produce a line.
        if (Mathf.Abs(unhappyPopulationPercent) > float.Epsilon)
        {
            string happinessMalusText = Gui.Localize(ReadOnlySystemHappinessMalusKey, unhappyPopulationPercent.ToString(0, false, false));
            electionActionOutcomes.Add(new GuiElectionActionOutcome(outcomeResult.ElectionAction, happinessMalusText));
        }
        voteRedirections = electionResult.VoteRedirections.ToArray();
        // Cleared first because Dictionary.Add throws on a key that is already present.
        candidateToData.Clear();
        for (int j = 0; j < electionResult.CandidatesCount; j++)
        {
            ElectionResult.CandidateData candidateData = electionResult.Candidates[j];
            candidateToData.Add(candidateData.GUID, new CandidateDataOffline(candidateData.TransitionalSupport, candidateData.Support, candidateData.ExperienceGain));
        }
        Senate = senate;
        Gui.PlaySound(552767407u);
        // The stop event is sent once and the flag reset, so later panels do not send it again.
        if (ElectionModalWindow.ElectionMusicPlaying)
        {
            IAudioModulesService audioModulesService = Services.GetService<IAudioModulesService>();
            audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.ElectionStop);
            ElectionModalWindow.ElectionMusicPlaying = false;
        }
        Gui.PlaySound(3489468506u);
    }

    public override void Hide(bool instant)
    {
        base.Hide(instant);
        voteRedirections = null;
        candidateToData.Clear();
        filteredRedirections.Clear();
        departmentOfDomesticAffairs = null;
        WinnerSenatorCard[] winnerSenatorCards = WinnerSenatorCardsTable.GetComponentsInChildren<WinnerSenatorCard>();
        for (int i = 0; i < winnerSenatorCards.Length; i++)
        {
            winnerSenatorCards[i].Unbind();
        }
        Senate = null;
        Gui.PlaySound(793554696u);
    }

    protected override void Refresh()
    {
        base.Refresh();
        // Refresh does nothing before Show or after Hide, since the department reference is null
        // then.
        if (departmentOfDomesticAffairs == null)
        {
            return;
        }
        Senate senate = departmentOfDomesticAffairs.Senate;
        // Existing cards are unbound before the table is rebound to the current senators.
        WinnerSenatorCard[] winnerSenatorCards = WinnerSenatorCardsTable.GetComponentsInChildren<WinnerSenatorCard>();
        for (int i = 0; i < winnerSenatorCards.Length; i++)
        {
            winnerSenatorCards[i].Unbind();
        }
        WinnerSenatorCardsTable.ReserveChildren(senate.Senators.Count, WinnerSenatorCardPrefab, "WinnerSenatorCard");
        WinnerSenatorCardsTable.RefreshChildrenIList(senate.Senators, BindWinnerSenatorCard);
        WinnerSenatorCardsTable.ArrangeChildren();
        WinnerSenatorCardsTable.CenterOnParentHorizontally();
        // Either the unlocked law list or the no-new-laws label is shown, never both.
        if (unlockedLaws.Count > 0)
        {
            UnlockedLawsGroup.Visible = true;
            NoNewLawsLabel.Visible = false;
            UnlockedLawLinesTable.ReserveChildren(unlockedLaws.Count, UnlockedLawLinePrefab, "UnlockedLawLine");
            UnlockedLawLinesTable.RefreshChildrenIList(unlockedLaws, BindUnlockedLawCard);
            UnlockedLawLinesTable.ArrangeChildren();
            UnlockedLawScrollView.OnPositionRecomputed();
        }
        else
        {
            UnlockedLawsGroup.Visible = false;
            NoNewLawsLabel.Visible = true;
        }
        if (electionActionOutcomes.Count > 0)
        {
            NoActionOutcomesLabel.Visible = false;
            ElectionActionOutcomesGroup.Visible = true;
            ElectionActionDefinition selectedAction = departmentOfDomesticAffairs.Election.ElectionActionInfo.SelectedAction;
            // The tooltip names the action the player selected before the vote.
            ActionOutcomesLabel.AgeTransform.AgeTooltip.Content = Gui.Localize("%ActionOutcomesDescription", Gui.Localize(Gui.GetTitle(selectedAction.Name)));
            ElectionActionOutcomesTable.ReserveChildren(electionActionOutcomes.Count, ElectionActionOutcomeLinePrefab, "ActionOutcomeLine");
            ElectionActionOutcomesTable.RefreshChildrenIList(electionActionOutcomes, BindElectionActionOutcomeLine);
        }
        else
        {
            ElectionActionOutcomesGroup.Visible = false;
            NoActionOutcomesLabel.Visible = true;
            ElectionActionDefinition noOutcomeAction = departmentOfDomesticAffairs.Election.ElectionActionInfo.SelectedAction;
            // No-action and default actions get a generic tooltip; any other action is named in
            // it.
            if (noOutcomeAction.Category == ElectionActionDefinition.ReadOnlyNoActionCategory || noOutcomeAction.Category == ElectionActionDefinition.ReadOnlyDefaultCategory)
            {
                NoActionOutcomesLabel.AgeTransform.AgeTooltip.Content = Gui.Localize("%ActionNoOutcomeNoActionDescription");
            }
            else
            {
                NoActionOutcomesLabel.AgeTransform.AgeTooltip.Content = Gui.Localize("%ActionNoOutcomeDescription", Gui.Localize(Gui.GetTitle(noOutcomeAction.Name)));
            }
        }
    }

    /// <summary>
    /// Under a dictatorship the card gets an empty redirection list. Otherwise it gets the
    /// redirections whose target is this senator's politics. For example, with redirections A to B,
    /// C to B and B to A, the senator of B receives the first two.
    /// </summary>
    private void BindWinnerSenatorCard(AgeTransform tableItem, Senator senator, int index)
    {
        WinnerSenatorCard component = tableItem.GetComponent<WinnerSenatorCard>();
        if (component != null)
        {
            component.Bind(senator);
            filteredRedirections.Clear();
            if (Senate.Government.Definition.Name != GovernmentDefinition.ReadOnlyDictatorshipName)
            {
                for (int i = 0; i < voteRedirections.Length; i++)
                {
                    if (voteRedirections[i].To == senator.Politics)
                    {
                        filteredRedirections.Add(voteRedirections[i]);
                    }
                }
            }
            component.Refresh(candidateToData[senator.GUID], filteredRedirections);
        }
    }

    private void BindUnlockedLawCard(AgeTransform tableItem, LawDefinition lawDefinition, int index)
    {
        LawCard component = tableItem.GetComponent<LawCard>();
        if (component != null)
        {
            component.Bind(Gui.GuiWrapperProviderService.GetGuiLaw(lawDefinition.Name), Senate, true, false);
            component.AgeTransform.FadeOnDisable = false;
            component.Toggle.Enable = false;
        }
    }

    private void BindElectionActionOutcomeLine(AgeTransform tableItem, GuiElectionActionOutcome guiOutcome, int index)
    {
        var line = tableItem.GetComponent<ElectionActionOutcomeLine>();
        // Asserts that the prefab carries an outcome line before binding the wrapper to it.
        Gui.AssertNotNull(line);
        line.Bind(guiOutcome);
    }

    /// <summary>
    /// Moves the election to the Acknowledged state before closing the window. The tutorial event
    /// here carries the value 3.
    /// </summary>
    private void OnNextStepCb(GameObject obj = null)
    {
        if (departmentOfDomesticAffairs != null)
        {
            departmentOfDomesticAffairs.Election.ChangeState(Election.ElectionProcessingState.Acknowledged);
        }
        Gui.GuiService.HideWindow<ElectionModalWindow>(false);
        IEventService eventService = Services.GetService<IEventService>();
        eventService?.Notify(new EventTutorial_ElectionStepValidated(Gui.PlayerEmpire, 3));
    }

    private void AddPortraitToRenderer(WinnerSenatorCard winnerSenatorCard)
    {
        Gui.LogWarning("No portrait to show.");
    }
}
