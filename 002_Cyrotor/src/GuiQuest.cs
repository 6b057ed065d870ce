/*
 * Wraps a Quest for display. GuiQuest resolves the quest's QuestGuiElement once, at construction,
 * and then on each call reads the quest's current step and one objective set to build localized
 * titles, objective lines, lore, outcome texts, reward droppables and competitor rankings. Nearly
 * every method calls Quest.GetCurrentStep() again, so results follow the quest's live state rather
 * than a snapshot. GuiQuestObjectiveHint pairs a GuiQuest with one objective set and is the
 * tooltip target that SetupObjectiveTitle assigns: it sends lore back to GuiQuest and reads
 * progress from the set's first objective. GuiRebellionSuppressionAction wraps a
 * RebellionSuppressionAction for tooltips, exposing its duration, its one descriptor and a cost
 * string.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Text;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class GuiQuest : GuiWrapper, IQuestObjectiveProvider, IQuestOutcomeProvider, IQuestRewardsProvider,
                        IQuestRankProvider
{
    /// <summary>
    /// The base wrapper is looked up by quest.GuiElementName. If that element is missing or of
    /// another type, the constructor only logs a warning and leaves questGuiElement null, and most
    /// members below test for that null and fall back to empty text or a transparent texture.
    /// </summary>
    public GuiQuest(Quest quest) : base(quest.GuiElementName)
    {
        this.Quest = quest;
        // The as cast yields null instead of throwing when the base element exists but is not a
        // QuestGuiElement.
        this.questGuiElement = this.guiElement as QuestGuiElement;
        if (this.questGuiElement == null)
        {
            Gui.LogWarning("Could not find a valid QuestGuiElement named " + quest.GuiElementName);
        }
    }

    public Quest Quest { get; private set; }

    public QuestGuiElement QuestGuiElement
    {
        get { return this.questGuiElement; }
    }


    /// <summary>
    /// Returns null when the quest has no current step or when no QuestGuiElement was resolved;
    /// otherwise it looks up the step element by the step's name.
    /// </summary>
    public QuestGuiElement.StepGuiElement CurrentStepGuiElement
    {
        get
        {
            QuestStep currentStep = this.Quest.GetCurrentStep();
            return currentStep != null && this.questGuiElement != null ? QuestGuiElement.GetStepGuiElementByName(currentStep.Name) : null;
        }
    }

    public override string TooltipClass
    {
        get { return "Quest"; }
    }

    public string LocalizedQuestType
    {
        // The quest type's enum name fills the format string, so a Coopetitive quest is localized
        // from "%NotificationQuestTypeCoopetitive".
        get { return Gui.Localize(string.Format(QuestTypeLocalization, Quest.GetQuestType().ToString())); }
    }

    public bool IsInChoice
    {
        get { return this.Quest.IsInChoice(); }
    }

    public bool IsWaitingForUserChoice
    {
        get { return this.Quest.IsWaitingForUserChoice(); }
    }

    public bool IsTeamChoice
    {
        get
        {
            // Only coopetitive quests can be in a team choice. The current step is dereferenced
            // directly, so callers must only read this while the quest has a current step.
            return (this.Quest.GetQuestType() == QuestType.Coopetitive) && Quest.GetCurrentStep().HasChoice();
        }
    }

    public QuestState State
    {
        get { return this.Quest.State; }
    }

    public override string Title
    {
        get
        {
            if (questGuiElement != null)
            {
                return this.Quest.Localize(this.questGuiElement.Title);
            }
            // Without a gui element, the title falls back to the wrapper's name prefixed with the
            // literal "#FF0000#", rather than to an empty string.
            return "#FF0000#" + this.Name;
        }
    }

    public override string Description
    {
        get
        {
            if (this.questGuiElement != null)
            {
                return this.Quest.Localize(this.questGuiElement.Description);
            }
            return string.Empty;
        }
    }

    public override string Category
    {
        get
        {
            return "CategoryQuest";
        }
    }

    public override string SubCategory
    {
        get
        {
            return this.Quest.Category;
        }
    }

    /// <summary>
    /// Always true here; it is virtual so that derived wrappers can return their own value.
    /// </summary>
    public virtual bool IsObjectiveAvailable
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Lazily resolves the game through a weak reference to the game service, fetching it again
    /// whenever the cached reference is null or no longer alive; the asserts check that the fresh
    /// reference exists and is alive before Target is used.
    /// </summary>
    private Game Game
    {
        get
        {
            if (this.gameService == null || !this.gameService.IsAlive)
            {
                this.gameService = Services.GetServiceWeakRef<IGameService>();
                Gui.AssertNotNull(this.gameService);
                Gui.Assert(this.gameService.IsAlive);
            }
            return (Game)this.gameService.Target.Game;
        }
    }


    public static readonly StaticString PendingObjectiveChoiceLocalization = new StaticString("%NarrativeScreenPendingObjectiveChoiceTitle");
    public static readonly StaticString PendingTeamChoiceLocalization = new StaticString("%NarrativeScreenPendingTeamChoiceTitle");
    public static readonly StaticString TeamSelectedLocalization = new StaticString("%NotificationQuestTeamChosen");
    public static readonly StaticString TeamCompleteLocalization = new StaticString("%NotificationQuestTeamComplete");
    public static readonly StaticString HiddenRewardLocalization = new StaticString("%HiddenReward");
    public static readonly string QuestTypeLocalization = "%NotificationQuestType{0}";
    public static readonly int InfiniteDurationThreshold = 1000;
    /// <summary>
    /// Colour passed to Quest.Localize for the objective line built in SetupObjectiveTitle. It is
    /// static but not readonly, so assigning it changes every quest's objective text.
    /// </summary>
    public static Color ObjectiveVariableColor = new Color(0.5f, 0.5f, 0.625f);
    protected QuestGuiElement questGuiElement;


    /// <summary>
    /// Weak reference kept by the Game property; it is refreshed there rather than held strongly by
    /// this wrapper.
    /// </summary>
    private Cyrotor.WeakReference<IGameService> gameService;

    /// <summary>
    /// Factory that callers should use instead of the constructor: quests in the deed category get
    /// a GuiDeed, and every other category gets a plain GuiQuest.
    /// </summary>
    public static GuiQuest Create(Quest quest)
    {
        if (quest.Category == QuestDefinition.CategoryDeed)
        {
            return new GuiDeed(quest);
        }
        return new GuiQuest(quest);
    }

    /// <summary>
    /// Scratch list owned by FindDroppables. That method fills it and clears it again within one
    /// call, so a list does not have to be allocated each time.
    /// </summary>
    private List<QuestReward> rewardsCache = new List<QuestReward>();


    /// <summary>
    /// Turns one reward into droppables for display. A hidden reward is revealed only once the step
    /// is completed; until then it shows as one placeholder. For a visible reward, a non-empty
    /// localization key takes precedence over the reward's own droppables. Example: a hidden reward
    /// on an in-progress step yields one DroppableString holding the localized hidden-reward text.
    /// </summary>
    public static IDroppable[] BuildDroppables(QuestStep step, QuestReward reward)
    {
        if (!reward.Hidden || step.State == QuestState.Completed)
        {
            if (!string.IsNullOrEmpty(reward.LocalizationKey))
            {
                DroppableString droppableString = new DroppableString();
                droppableString.Value = reward.LocalizationKey;
                droppableString.Description = reward.DescriptionLocalizationKey;
                return new DroppableString[]
                {
                    droppableString
                };
            }
            return reward.Droppables;
        }
        return new IDroppable[]
                         {
                             GetUnknownReward()
                         };
    }


    /// <summary>
    /// Writes the title and the word-wrap flag into the label and also returns the title. Title is
    /// read twice, so the quest localizes it twice.
    /// </summary>
    public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
    {
        label.Text = this.Title;
        label.WordWrap = wordWrap;
        return this.Title;
    }


    public override Texture2D GetImage(StaticString size)
    {
        if (this.questGuiElement != null)
        {
            return Gui.GetTexture(this.questGuiElement, size);
        }
        return Gui.GetTransparentTexture();
    }


    /// <summary>
    /// Follows the current step's objective set element to its TeamName, and then that name to an
    /// extended element whose localized title is returned. Any lookup that fails along this chain
    /// gives an empty string.
    /// </summary>
    public string GetLocalizedTeamName(QuestObjectiveSet objectiveSet)
    {
        if (this.QuestGuiElement != null)
        {
            QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = this.QuestGuiElement.GetObjectiveSetGuiElement(this.Quest.GetCurrentStep().Name, objectiveSet.Index);
            ExtendedGuiElement extendedGuiElement = objectiveSetGuiElement != null ? Gui.GetExtendedGuiElement(objectiveSetGuiElement.TeamName) : null;
            if (extendedGuiElement != null)
            {
                return Gui.Localize(extendedGuiElement.Title);
            }

        }
        return string.Empty;
    }


       /// <summary>
       /// Competitive quests list the leader name of each winning quest's empire, separated by ", "
       /// (two winners give "A, B"). Coopetitive quests give the winning team's localized title,
       /// coloured with the team element's colour when colorized is set. Any other quest type
       /// returns an empty string.
       /// </summary>
       public string GetLocalizedWinners(bool colorized = true)
    {
        string localizedWinners = string.Empty;
        QuestType questType = this.Quest.GetQuestType();
        if (questType == QuestType.Competitive)
        {
            Quest[] winners = this.Quest.GetWinners();
            for (int i = 0; i < winners.Length; i++)
            {
                if (i > 0)
                {
                    localizedWinners += ", ";
                }
                GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(winners[i].EmpireIndex);
                localizedWinners += guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, colorized, true, false, "%EmpireYouTitle");
            }
        }
        else if (questType == QuestType.Coopetitive)
        {
            StaticString empireName = this.Quest.GetWinnerTeam();
            Cyrotor.Unity.Gui.ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(empireName);
            if (extendedGuiElement != null)
            {
                string winnerTitle = Gui.Localize(extendedGuiElement.Title);
                localizedWinners += (colorized ? Gui.ColorizeText(winnerTitle, extendedGuiElement.Color) : winnerTitle);
            }
        }
        return localizedWinners;
    }


    /// <summary>
    /// For a coopetitive quest, uses the team-selected text while the quest is in a choice and the
    /// team-complete text otherwise, each filled with the own objective set's team name. Any other
    /// quest type logs a warning and gets an empty string.
    /// </summary>
    public string GetTeamSelectedDescription()
    {
        if (this.Quest.GetQuestType() == QuestType.Coopetitive)
        {
            QuestObjectiveSet ownObjectiveSet = this.Quest.GetCurrentStep().GetOwnObjectiveSet();
            if (this.Quest.IsInChoice())
            {
                return Gui.Localize(TeamSelectedLocalization, GetLocalizedTeamName(ownObjectiveSet));
            }
            return Gui.Localize(TeamCompleteLocalization, GetLocalizedTeamName(ownObjectiveSet));

        }
        Gui.LogWarning("No TeamChosenDescription for {0} because its type is {1}", new object[]
                                                         {
                                                             this.Quest.Name,
                                                             this.Quest.GetQuestType()
                                                         });
        return string.Empty;
    }

    /// <summary>
    /// Both overloads pass through to the wrapped quest's own localization, so quest-specific
    /// variables are resolved by the quest.
    /// </summary>
    public string Localize(string content)
    {
        return this.Quest.Localize(content);
    }


    public string Localize(string content, Color color)
    {
        return this.Quest.Localize(content, color);
    }


    /// <summary>
    /// Clears the caller's list, fills it with the current step's rewards followed by the objective
    /// set's rewards, and then filters it in place. A reward is dropped when its state differs from
    /// the one asked for, or when it has a MinimumRank of zero or more that is below rank. Example:
    /// with rank 2, rewards with MinimumRank 1 are removed, while those with 3 or -1 stay. With the
    /// default rank -1 no reward can fail the rank test, so only the state filters.
    /// </summary>
    public void FindQuestRewards(List<QuestReward> rewards, QuestObjectiveSet objectiveSet, QuestReward.State state, int rank = -1)
    {
        rewards.Clear();
        rewards.AddRange(this.Quest.GetCurrentStep().Rewards);
        rewards.AddRange(objectiveSet.Rewards);
        // The loop runs backwards so that RemoveAt does not shift the entries still to be visited.
        for (int i = rewards.Count - 1; i >= 0; i--)
        {
            QuestReward questReward = rewards[i];
            if (questReward.RewardState != state || (questReward.MinimumRank >= 0 && questReward.MinimumRank < rank))
            {
                rewards.RemoveAt(i);
            }
        }
    }


    /// <summary>
    /// Filters the rewards into rewardsCache and expands each one through BuildDroppables. Each
    /// reward is checked against the current step's state, so hidden rewards stay placeholders
    /// until that step completes. The caller's list is cleared first and receives only this call's
    /// results.
    /// </summary>
    public void FindDroppables(List<IDroppable> droppables, QuestObjectiveSet objectiveSet, QuestReward.State state, int rank = -1)
    {
        QuestStep currentStep = this.Quest.GetCurrentStep();
        this.FindQuestRewards(this.rewardsCache, objectiveSet, state, rank);
        droppables.Clear();
        for (int i = 0; i < this.rewardsCache.Count; i++)
        {
            droppables.AddRange(BuildDroppables(currentStep, this.rewardsCache[i]));
        }
        this.rewardsCache.Clear();
    }

    /// <summary>
    /// Fills an objective label, and optionally an icon and a tooltip, for one objective set. If
    /// the quest or objective set gui element is missing, the label gets the localization of an
    /// empty string, the icon gets a null image and the tint stays white. Objective texts are
    /// joined with a localized "or" or "and", depending on the set's composition, and each may be
    /// followed by a progress count. Example: two Any objectives with progress 3 of 10 give "TextA
    /// (3/10) or TextB ".
    /// </summary>
    public void SetupObjectiveTitle(QuestObjectiveSet objectiveSet, AgePrimitiveImage objectiveIcon, AgePrimitiveLabel objectiveTitle, AgeTooltip objectiveTooltip, bool showEvenInChoice = false, bool showProgress = false)
    {
        StringBuilder stringBuilder = new StringBuilder();
        Texture2D image = null;
        Color tintColor = Color.white;
        if (objectiveTooltip != null)
        {
            // The tooltip is emptied first, so it keeps no content from an earlier call when the
            // quest is finished or lookups fail.
            objectiveTooltip.Content = string.Empty;
        }
        QuestStep currentStep = this.Quest.GetCurrentStep();
        if (this.questGuiElement != null)
        {
            QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = this.questGuiElement.GetObjectiveSetGuiElement(currentStep.Name, objectiveSet.Index);
            if (objectiveSetGuiElement != null)
            {
                GuiQuestObjectiveHint hint = new GuiQuestObjectiveHint(this, objectiveSet);
                // The hint tooltip is attached only while the quest is neither completed nor
                // failed.
                if (objectiveTooltip != null && this.Quest.State != QuestState.Completed && this.Quest.State != QuestState.Failed)
                {
                    objectiveTooltip.Class = hint.TooltipClass;
                    objectiveTooltip.Content = this.Name;
                    objectiveTooltip.Target = hint;
                }
                // Objectives are hidden behind a pending-choice text only while the quest waits
                // for the user's choice, unless the caller forces showEvenInChoice or the quest is
                // in a team choice.
                bool showObjectives = !this.IsWaitingForUserChoice || showEvenInChoice || this.IsTeamChoice;
                if (!showObjectives)
                {
                    stringBuilder.Append(Gui.Localize(this.IsTeamChoice ? PendingTeamChoiceLocalization : PendingObjectiveChoiceLocalization));
                }
                else if (objectiveSet.Objectives != null)
                {
                    for (int i = 0; i < objectiveSet.Objectives.Length; i++)
                    {
                        QuestObjective questObjective = objectiveSet.Objectives[i];
                        QuestGuiElement.ObjectiveGuiElement objectiveGuiElementByName = this.questGuiElement.GetObjectiveGuiElementByName(questObjective.Name);
                        if (objectiveGuiElementByName != null)
                        {
                            stringBuilder.Append(Gui.Localize(objectiveGuiElementByName.Text));
                            stringBuilder.Append(" ");
                            // Progress such as "(3/10) " is added only when the objective has an
                            // end value of zero or more, the step is in progress, the caller asked
                            // for progress, and the objective element does not hide progression
                            // feedback.
                            if (questObjective.Progression.ProgressEndValue >= 0 && currentStep.State == QuestState.InProgress && showProgress && !objectiveGuiElementByName.HideProgressionFeedback)
                            {
                                stringBuilder.Append("(");
                                stringBuilder.Append(questObjective.Progression.CurrentProgress);
                                stringBuilder.Append("/");
                                stringBuilder.Append(questObjective.Progression.ProgressEndValue);
                                stringBuilder.Append(") ");
                            }
                            // The separator follows every objective except the last, so a single
                            // objective gets none.
                            if (objectiveSet.Objectives.Length > 1 &&
                                i < objectiveSet.Objectives.Length - 1)
                            {
                                if (objectiveSet.ObjectiveComposition == QuestObjectiveComposition.Any)
                                {
                                    stringBuilder.Append(Gui.Localize("%QuestObjectiveCompositionOrTitle"));
                                    stringBuilder.Append(" ");
                                }
                                else
                                {
                                    stringBuilder.Append(Gui.Localize("%QuestObjectiveCompositionAndTitle"));
                                    stringBuilder.Append(" ");
                                }
                            }
                        }
                        else
                        {
                            // An objective with no gui element is logged and skipped, and so is
                            // the separator that would follow it.
                            global::Quest.LogWarning("[Quests] the quest gui element named {0} has missing information for step {1}, objective {2}.", new object[]
                                       {
                                           this.Name,
                                           currentStep.Name,
                                           questObjective.Name
                                       });
                        }
                    }
                }
                else
                {
                    // A set with a null Objectives array shows the ignored-quest text instead of a
                    // list.
                    stringBuilder.Append(Gui.Localize("%QuestIgnoredTitle"));
                }
                // The icon comes from the set's politics element, at medium size and tinted with
                // its colour. A politics name that cannot be resolved gives a white texture and a
                // warning. No politics name, or hidden objectives, give a transparent texture.
                if (showObjectives && objectiveSetGuiElement.PoliticsName != null)
                {
                    ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(objectiveSetGuiElement.PoliticsName);
                    if (extendedGuiElement != null)
                    {
                        image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Medium);
                        tintColor = extendedGuiElement.Color;
                    }
                    else
                    {
                        image = Texture2D.whiteTexture;
                        global::Quest.LogWarning("[Quests] Could not find Medium icon texture of Politics {0} GuiElement (used for objective set {1} in quest gui element {2})", new object[]
                                   {
                                       (objectiveSetGuiElement.PoliticsName != null) ? objectiveSetGuiElement.PoliticsName : string.Empty,
                                       objectiveSetGuiElement.Name,
                                       this.guiElement.Name
                                   });
                    }
                }
                else
                {
                    image = Gui.GetTransparentTexture();
                }
            }
        }
        // The assembled string is localized as a whole, with ObjectiveVariableColor, so variables
        // inside the objective texts are resolved in this one pass.
        objectiveTitle.Text = this.Localize(stringBuilder.ToString(), ObjectiveVariableColor);
        if (objectiveIcon != null)
        {
            objectiveIcon.Image = image;
            objectiveIcon.TintColor = tintColor;
        }
    }

    /// <summary>
    /// Chooses the text by the current step's state, not the quest's: the description while in
    /// progress, and the chosen outcome's text when completed or failed, with the second argument
    /// true only for failure. Any other step state throws ArgumentOutOfRangeException. A missing
    /// set element logs a warning and returns an empty string.
    /// </summary>
    public string GetObjectiveLore(QuestObjectiveSet objectiveSet)
    {
        QuestStep currentStep = this.Quest.GetCurrentStep();
        QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = (this.questGuiElement != null) ? this.questGuiElement.GetObjectiveSetGuiElement(currentStep.Name, objectiveSet.Index) : null;
        if (objectiveSetGuiElement != null)
        {
            switch (currentStep.State)
            {
                case QuestState.InProgress:
                    return this.Quest.Localize(objectiveSetGuiElement.Description);
                case QuestState.Completed:
                    return this.Quest.Localize(objectiveSetGuiElement.GetOutcomeText(objectiveSet.GetChosenOutcome(), false));
                case QuestState.Failed:
                    return this.Quest.Localize(objectiveSetGuiElement.GetOutcomeText(objectiveSet.GetChosenOutcome(), true));
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        global::Quest.LogWarning("[Quests] Missing step Gui Element for quest {0}, step {1}", new object[]
                   {
                       this.Name,
                       currentStep.Name
                   });
        return string.Empty;
    }

    /// <summary>
    /// Returns the localized tooltip description of the set's gui element, or logs and returns an
    /// empty string when either gui element is missing.
    /// </summary>
    public string GetObjectiveTooltip(QuestObjectiveSet objectiveSet)
    {
        QuestStep currentStep = this.Quest.GetCurrentStep();
        QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = (this.questGuiElement != null) ? this.questGuiElement.GetObjectiveSetGuiElement(currentStep.Name, objectiveSet.Index) : null;
        if (objectiveSetGuiElement != null)
        {
            return this.Quest.Localize(objectiveSetGuiElement.TooltipDescription);
        }
        global::Quest.LogWarning("[Quests] Missing step Gui Element for quest {0}, step {1}", new object[]
                   {
                       this.Name,
                       currentStep.Name
                   });
        return string.Empty;
    }

    /// <summary>
    /// Unlike GetObjectiveLore, this chooses by the quest's own state: it returns an outcome text
    /// only when the quest is completed or failed, and an empty string otherwise. The set element
    /// is taken by indexing the step's ObjectivesSets with objectiveSet.Index, so that index must
    /// lie within the array.
    /// </summary>
    public string GetOutcomeDescription(QuestObjectiveSet objectiveSet)
    {
        if (this.questGuiElement != null)
        {
            QuestStep currentStep = this.Quest.GetCurrentStep();
            QuestGuiElement.StepGuiElement stepGuiElementByName = this.questGuiElement.GetStepGuiElementByName(currentStep.Name);
            if (stepGuiElementByName == null)
            {
                Gui.LogWarning("No StepGuiElement {0} - {1}", new object[]
                                                         {
                                                             this.questGuiElement.Name,
                                                             currentStep.Name
                                                         });
                return string.Empty;
            }
            QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = stepGuiElementByName.ObjectivesSets[objectiveSet.Index];
            if (objectiveSetGuiElement == null)
            {
                Gui.LogWarning("No QuestObjectiveSet {0} - {1} - ObjectiveSet #{2}", new object[]
                                                         {
                                                             this.questGuiElement.Name,
                                                             currentStep.Name,
                                                             objectiveSet.Index
                                                         });
                return string.Empty;
            }
            switch (this.Quest.State)
            {
                case QuestState.Completed:
                    return this.Localize(objectiveSetGuiElement.GetOutcomeText(objectiveSet.GetChosenOutcome(), false));
                case QuestState.Failed:
                    return this.Localize(objectiveSetGuiElement.GetOutcomeText(objectiveSet.GetChosenOutcome(), true));
            }
        }
        return string.Empty;
    }

    public bool HasMarker()
    {
        return this.Quest.HasMarkers(this.Quest.GetCurrentStep());
    }

    /// <summary>
    /// A null button is ignored. Otherwise the button is shown only when the current step has
    /// markers and is not in a choice, and its activation callback is set again on every call.
    /// </summary>
    public void SetupMarker(AgeControlButton markerButton, GameObject callbackTarget, string callbackMethod)
    {
        if (markerButton != null)
        {
            QuestStep currentStep = Quest.GetCurrentStep();
            markerButton.AgeTransform.Visible = Quest.HasMarkers(currentStep) && !currentStep.IsInChoice();
            markerButton.OnActivateObject = callbackTarget;
            markerButton.OnActivateMethod = callbackMethod;
        }
    }

    /// <summary>
    /// These interface members all work on the current step's own objective set, which is the set
    /// that belongs to this quest's empire side.
    /// </summary>
    QuestState IQuestObjectiveProvider.GetCurrentObjectiveState()
    {
        QuestStep currentStep = Quest.GetCurrentStep();
        QuestObjectiveSet objectiveSet = currentStep.GetOwnObjectiveSet();
        return objectiveSet.State;
    }

    void IQuestObjectiveProvider.SetupCurrentObjective(AgePrimitiveLabel label)
    {
        QuestStep currentStep = this.Quest.GetCurrentStep();
        QuestObjectiveSet ownObjectiveSet = currentStep.GetOwnObjectiveSet();
        // Fills only the label, without icon or tooltip, and shows progress only while the quest
        // is in progress.
        this.SetupObjectiveTitle(ownObjectiveSet, null, label, null, false, Quest.State == QuestState.InProgress);
    }

    string IQuestOutcomeProvider.GetOutcomeDescription()
    {
        QuestStep currentStep = Quest.GetCurrentStep();
        QuestObjectiveSet objectiveSet = currentStep.GetOwnObjectiveSet();
        return GetOutcomeDescription(objectiveSet);
    }

    void IQuestRewardsProvider.FindDroppable(List<IDroppable> result)
    {
        QuestStep currentStep = this.Quest.GetCurrentStep();
        QuestObjectiveSet ownObjectiveSet = currentStep.GetOwnObjectiveSet();
        // Rewards are previewed while the quest is in progress and shown as owned afterwards. The
        // quest's rank feeds the MinimumRank filter in FindQuestRewards.
        QuestReward.State state = Quest.State == QuestState.InProgress ? QuestReward.State.Preview : QuestReward.State.Owned;
        this.FindDroppables(result, ownObjectiveSet, state, Quest.GetRank());
    }

    GuiQuest IQuestRewardsProvider.GetQuest()
    {
        return this;
    }

    /// <summary>
    /// For each participant, counts how many participants have strictly better progress on the
    /// first objective of their own set. Higher is better for Ascending progressions and lower for
    /// Descending ones, and any other type throws. Each pair holds (empire index, count), sorted by
    /// count, so the leader comes first with 0. Ties share a count: ascending progress 5, 8, 8
    /// gives counts 2, 0, 0. List.Sort is not stable, so tied participants may come out in any
    /// order.
    /// </summary>
    public void GetCompetitorsRankedList(List<Pair<int, int>> rankedParticipants)
    {
        // Asserts that the quest is competitive before ranking.
        global::Game.Assert(this.Quest.QuestDefinition.GetQuestType() == QuestType.Competitive);
        rankedParticipants.Clear();
        Quest[] allParticipantQuests = this.Quest.GetAllParticipantQuests();
        for (int i = 0; i < allParticipantQuests.Length; i++)
        {
            Quest quest = allParticipantQuests[i];
            QuestProgressionRange questProgressionRange = quest.GetCurrentStep().GetOwnObjectiveSet().Objectives[0].Progression;
            int betterParticipantCount = 0;
            for (int j = 0; j < allParticipantQuests.Length; j++)
            {
                Quest otherQuest = allParticipantQuests[j];
                QuestProgressionRange otherProgression = otherQuest.GetCurrentStep().GetOwnObjectiveSet().Objectives[0].Progression;
                switch (questProgressionRange.ProgressionType)
                {
                    case QuestProgressionType.Ascending:
                        if (otherProgression.CurrentProgress > questProgressionRange.CurrentProgress)
                        {
                            betterParticipantCount++;
                        }
                        break;
                    case QuestProgressionType.Descending:
                        if (otherProgression.CurrentProgress < questProgressionRange.CurrentProgress)
                        {
                            betterParticipantCount++;
                        }
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
            rankedParticipants.Add(new Pair<int, int>(allParticipantQuests[i].EmpireIndex, betterParticipantCount));
        }
        rankedParticipants.Sort(delegate(Pair<int, int> left, Pair<int, int> right)
        {
            return left.Second.CompareTo(right.Second);
        });
    }

    /// <summary>
    /// Placeholder shown for a hidden reward; its text is localized again each time it is built.
    /// </summary>
    private static IDroppable GetUnknownReward()
    {
        return new DroppableString
        {
            Value = Gui.Localize(HiddenRewardLocalization)
        };
    }
}

/// <summary>
/// Tooltip target for one objective set of a GuiQuest. The constructor dereferences
/// GuiQuest.QuestGuiElement without a check, so it needs a quest whose gui element was resolved, as
/// SetupObjectiveTitle makes sure of. FeedbackType is read once, at construction, from the set's
/// first objective element, and falls back to Default when that element is absent.
/// </summary>
public class GuiQuestObjectiveHint : IQuestObjectiveHintProvider, IQuestProgressionProvider
{
    public GuiQuestObjectiveHint(GuiQuest guiQuest, QuestObjectiveSet questObjectiveSet)
    {
        this.GuiQuest = guiQuest;
        this.QuestObjectiveSet = questObjectiveSet;
        QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = GuiQuest.QuestGuiElement.GetObjectiveSetGuiElement(GuiQuest.Quest.GetCurrentStep().Name, QuestObjectiveSet.Index);
        if (objectiveSetGuiElement != null && objectiveSetGuiElement.Objectives != null && objectiveSetGuiElement.Objectives.Length > 0)
        {
            this.FeedbackType = objectiveSetGuiElement.Objectives[0].ProgressionFeedbackType;
        }
        else
        {
            this.FeedbackType = QuestProgressionFeedbackType.Default;
        }
    }

    public GuiQuest GuiQuest { get; private set; }

    public QuestObjectiveSet QuestObjectiveSet { get; private set; }

    public string TooltipClass
    {
        get
        {
            return "QuestObjectiveHint";
        }
    }

    /// <summary>
    /// Finished quests show their outcome text, which depends on the quest's state; running quests
    /// show the lore, which depends on the step's state.
    /// </summary>
    public string ObjectiveLore
    {
        get
        {
            QuestState state = this.GuiQuest.Quest.State;
            if (state == QuestState.Completed || state == QuestState.Failed)
            {
                return this.GuiQuest.GetOutcomeDescription(this.QuestObjectiveSet);
            }
            return this.GuiQuest.GetObjectiveLore(this.QuestObjectiveSet);
        }
    }


    /// <summary>
    /// Empty once the quest is finished. Otherwise it uses the set element's tooltip description,
    /// and expects that element to exist.
    /// </summary>
    public string ObjectiveGameplay
    {
        get
        {
            QuestState state = this.GuiQuest.Quest.State;
            if (state == QuestState.Completed || state == QuestState.Failed)
            {
                return string.Empty;
            }
            QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = this.GuiQuest.QuestGuiElement.GetObjectiveSetGuiElement(this.GuiQuest.Quest.GetCurrentStep().Name, this.QuestObjectiveSet.Index);
            return this.GuiQuest.Localize(objectiveSetGuiElement.TooltipDescription);
        }
    }

    public QuestProgressionFeedbackType FeedbackType { get; private set; }

    /// <summary>
    /// Overall progress of the set's first objective; the progress members below read the same
    /// objective.
    /// </summary>
    public int TeamProgress
    {
        get
        {
            return this.QuestObjectiveSet.Objectives[0].Progression.CurrentProgress;
        }
    }



    /// <summary>
    /// Indexes the per-empire progress by this quest's empire index, so that index must lie within
    /// CurrentProgressByEmpire.
    /// </summary>
    public int EmpireProgress
    {
        get
        {
            return this.QuestObjectiveSet.Objectives[0].Progression.CurrentProgressByEmpire[this.GuiQuest.Quest.EmpireIndex].Progress;
        }
    }


    public int EmpireProgressStart
    {
        get
        {
            return this.QuestObjectiveSet.Objectives[0].Progression.CurrentProgressByEmpire[this.GuiQuest.Quest.EmpireIndex].ProgressStart;
        }
    }

    /// <summary>
    /// The -1 initializers are overwritten by the out parameters, so when TryGetRank fails the
    /// error is logged and the method returns whatever value TryGetRank assigned. The participation
    /// value is discarded.
    /// </summary>
    public int GetRankWithinTeam()
    {
        int result = -1;
        float participation = -1f;
        if (!this.QuestObjectiveSet.Objectives[0].Progression.TryGetRank(this.GuiQuest.Quest.EmpireIndex, out result, out participation))
        {
            Gui.LogError("Could not retrieve rank of empire {0} for quest {1}", new object[]
                   {
                       this.GuiQuest.Quest.EmpireIndex,
                       this.GuiQuest.Quest.Name
                   });
        }
        return result;
    }



    /// <summary>
    /// Builds a fresh ranking through GetCompetitorsRankedList, which asserts that the quest is
    /// competitive. It returns this empire's count of better competitors (0 for the leader), or -1
    /// if the empire is not listed; if the empire appears more than once, the last match wins.
    /// </summary>
    public int GetTeamRank()
    {
        List<Pair<int, int>> rankedCompetitors = new List<Pair<int, int>>();
        this.GuiQuest.GetCompetitorsRankedList(rankedCompetitors);
        int result = -1;
        for (int i = 0; i < rankedCompetitors.Count; i++)
        {
            Pair<int, int> pair = rankedCompetitors[i];
            if (pair.First == this.GuiQuest.Quest.EmpireIndex)
            {
                result = pair.Second;
            }
        }
        return result;
    }
}


/// <summary>
/// Tooltip wrapper for a rebellion suppression action, named after the action. It exposes the
/// action's total duration, its single simulation descriptor and a cost string.
/// </summary>
public class GuiRebellionSuppressionAction : GuiWrapper, IDescriptorEffectProviderWithDuration,
                                             IFinalCostsProvider
{
    public GuiRebellionSuppressionAction(RebellionSuppressionAction action) : base(action.Name)
    {
        this.Action = action;
    }

    public RebellionSuppressionAction Action { get; private set; }

    /// <summary>
    /// Builds a new StaticString on every read.
    /// </summary>
    public StaticString DefaultClass
    {
        get
        {
            return new StaticString("ClassColonizedStarSystem");
        }
    }

    /// <summary>
    /// Caches the resource element on first use. A lookup that returns null is not cached, so it is
    /// tried again on the next read.
    /// </summary>
    public Cyrotor.Unity.Gui.ExtendedGuiElement ResourceGuiElement
    {
        get
        {
            if (resourceGuiElement == null)
            {
                this.resourceGuiElement = Gui.GetExtendedGuiElement(Action.ResourceName);
            }
            return this.resourceGuiElement;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "RebellionSupressionAction";
        }
    }

    public int Duration
    {
        get
        {
            return Action.GetTotalDuration();
        }
    }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        // Yields exactly one descriptor, the action's own.
        yield return Action.SimulationDescriptor;
    }


    public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
    {
        // Combines the action's cost with the resource symbol coloured in the resource's colour; a
        // cost of 50 gives "50 " followed by the coloured symbol. It needs ResourceGuiElement to
        // resolve to an element.
        return Action.GetCost() + " " + Gui.ColorizeText(this.ResourceGuiElement.SymbolString, this.ResourceGuiElement.Color);
    }

    private Cyrotor.Unity.Gui.ExtendedGuiElement resourceGuiElement;
}
