/*
 * Keeps quests sorted into lists by state (InProgress, Completed and Failed) and tracks one active
 * quest chosen among them. Start registers a quest under its current state, and Complete moves it
 * from its old list to its finished state. Each raises JournalChange and, when the active quest
 * changes, ActiveQuestChange. Only the active quest's GUID is serialized; the quest object is
 * looked up lazily through the quest repository, and the lists are filled through Start, Complete
 * or Refresh.
 */
using Cyrotor.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Represents a journal of both <i>completed</i> and <i>in-progress</i> (and hence, <i>active</i>) quests.
/// A quest may exist in a journal without being active through, for example, quests that have been deactivated by other actions.
/// </summary>
public class QuestJournal : ISerializable
{
    /// <summary>
    /// Cached active quest. After deserialization it is null while the GUID is set, until the
    /// ActiveQuest getter resolves it.
    /// </summary>
    private Quest activeQuest;

    /// <summary>
    /// Zero means no active quest; this GUID is the only journal value SerializeAttributes reads or
    /// writes.
    /// </summary>
    private GameEntityGUID activeQuestGUID = GameEntityGUID.Zero;

    /// <summary>
    /// After ClearQuests the map holds exactly three lists, for Completed, Failed and InProgress.
    /// NotStarted has none, so the indexer returns null for it and direct lookups with it throw
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<QuestState, List<Quest>> quests;

    public QuestJournal()
    {
        this.quests = new Dictionary<QuestState, List<Quest>>();

        // Builds the three state lists, which Start, Complete and Refresh index into without
        // checking.
        this.ClearQuests();
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.activeQuestGUID = serializer.SerializeAttribute("ActiveQuestGUID", this.activeQuestGUID);
    }

    /// <summary>
    /// Writes and reads no elements, so the quest lists are not part of the serialized journal.
    /// </summary>
    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public event EventHandler<QuestJournalChangeEventArgs> ActiveQuestChange;

    public event EventHandler<QuestJournalChangeEventArgs> JournalChange;

    public event EventHandler<QuestJournalChangeEventArgs> QuestVisibilityChange;

    /// <summary>
    /// Chooses among visible in-progress quests whose definition is a TutorialDefinition. The
    /// highest layer wins and, within a layer, the highest priority; layers below UnderScreens are
    /// never picked, and on equal priority the earlier quest stays. Priorities 5 then 7 in one
    /// layer pick the second, while a higher layer wins even with a lower priority.
    /// </summary>
    public Quest ActiveTutorial
    {
        get
        {
            var quests = this[QuestState.InProgress];
            if (quests == null)
            {
                return null;
            }

            var currentLayer = TutorialDefinition.TutorialPopupLayer.UnderScreens;
            var currentPriority = int.MinValue;
            Quest currentQuest = null;

            for (int i = 0; i < quests.Count; i++)
            {
                var quest = quests[i];
                if (!quest.Visible)
                {
                    continue;
                }

                var tutorialDefinition = quest.QuestDefinition as TutorialDefinition;
                if (tutorialDefinition == null)
                {
                    continue;
                }

                if (tutorialDefinition.Layer < currentLayer)
                {
                    continue;
                }

                if (tutorialDefinition.Layer > currentLayer ||
                    tutorialDefinition.Priority > currentPriority)
                {
                    currentQuest = quests[i];
                    currentPriority = tutorialDefinition.Priority;
                    currentLayer = tutorialDefinition.Layer;
                }
            }

            return currentQuest;
        }
    }

    public Quest ActiveQuest
    {
        get
        {
            // Resolves the cached quest from the repository when only the GUID is known. If the
            // service is missing or the lookup fails, the result stays null and the lookup is
            // tried again on the next read.
            if (this.activeQuest == null && this.activeQuestGUID != GameEntityGUID.Zero)
            {
                var questRepository = Cyrotor.Unity.Framework.Services.GetService<IQuestRepositoryService>();
                if (questRepository != null)
                {
                    questRepository.TryGetValue(this.activeQuestGUID, out this.activeQuest);
                }
            }

            return this.activeQuest;
        }

        set
        {
            // Assigning the current value does nothing and raises no event. A quest that is
            // NotStarted, Completed or Failed is refused with a warning and the active quest stays
            // unchanged, while null clears both the cache and the GUID.
            if (this.activeQuest != value)
            {
                if (!(value == null))
                {
                    switch (value.State)
                    {
                        case QuestState.NotStarted:
                            Cyrotor.Diagnostics.LogWarning("Cannot set active quest (name: '{0}') because it is not yet in progress (state: '{1}')", 
                                value.QuestDefinition.Name, 
                                value.State);
                            return;
                        case QuestState.Completed:
                        case QuestState.Failed:
                            Cyrotor.Diagnostics.LogWarning("Cannot set active quest (name: '{0}') because it is no longer in progress (state: '{1}')", 
                                value.QuestDefinition.Name, 
                                value.State);
                            return;
                        case QuestState.InProgress:
                            break;
                        default:
                            break;
                    }

                    this.activeQuestGUID = value.GUID;
                }
                else
                {
                    this.activeQuestGUID = GameEntityGUID.Zero;
                }

                this.activeQuest = value;
                this.OnActiveQuestChange(new QuestJournalChangeEventArgs(this.activeQuest));
            }
        }
    }

    /// <summary>
    /// Returns a read-only view over the live list, so later Start or Complete calls show through
    /// it; Read behaves the same.
    /// </summary>
    public ReadOnlyCollection<Quest> this[QuestState questState]
    {
        get
        {
            List<Quest> questsInState;
            return this.quests.TryGetValue(questState, out questsInState) ? questsInState.AsReadOnly() : null;
        }
    }

    public ReadOnlyCollection<Quest> Read(QuestState questState)
    {
        List<Quest> questsInState;
        return this.quests.TryGetValue(questState, out questsInState) ? questsInState.AsReadOnly() : null;
    }

    /// <summary>
    /// Counts quests in one state, optionally leaving out narrative events and hidden definitions.
    /// A state without a list, such as NotStarted, gives 0.
    /// </summary>
    public int GetQuestCount(QuestState questState, bool ignoreHidden = false, bool ignoreEvents = false)
    {
        int count = 0;
        List<Quest> quests;
        if (this.quests.TryGetValue(questState, out quests))
        {
            for (int i = 0; i < quests.Count; i++)
            {
                var quest = quests[i];

                if (ignoreEvents && quest.QuestDefinition.Category == QuestDefinition.CategoryNarrativeEvent)
                {
                    continue;
                }

                if (ignoreHidden && quest.QuestDefinition.Hidden)
                {
                    continue;
                }

                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// True as soon as any list, in any state, holds a quest whose participant is active and whose
    /// definition exists and is not hidden.
    /// </summary>
    public bool HasVisibleQuests()
    {
        if (this.quests == null)
        {
            return false;
        }

        foreach (var pair in this.quests)
        {
            if (pair.Value != null && pair.Value.Count > 0)
            {
                var questsInState = pair.Value;
                for (int i = 0; i < questsInState.Count; i++)
                {
                    if (questsInState[i].IsParticipantActive &&
                        questsInState[i].QuestDefinition != null &&
                        !questsInState[i].QuestDefinition.Hidden)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Registers a quest that is already InProgress, Completed or Failed in the list of its state;
    /// a NotStarted quest is only logged.
    /// </summary>
    public void Start(Quest quest)
    {
        if (quest == null)
        {
            throw new ArgumentNullException("quest");
        }

        switch (quest.State)
        {
            case QuestState.InProgress:
            case QuestState.Completed:
            case QuestState.Failed:
                // A GUID already present in any list stops the registration with an error, so
                // Start never puts one quest in two lists.
                foreach (var pair in this.quests)
                {
                    if (pair.Value.Exists(iterator => iterator.GUID == quest.GUID))
                    {
                        Cyrotor.Diagnostics.LogError("Quest (name: '{0}') has already been registered.", quest.QuestDefinition.Name);
                        return;
                    }
                }

                var questsInState = this.quests[quest.State];
                if (!questsInState.Contains(quest))
                {
                    questsInState.Add(quest);

                    this.OnChange(new QuestJournalChangeEventArgs(quest));

                    // Pins the new quest when nothing is active or its definition forces pinning,
                    // unless it is hidden or a narrative event. The ActiveQuest setter still
                    // refuses a quest that is not InProgress.
                    if ((this.ActiveQuest == null) || quest.QuestDefinition.ForcePin)
                    {
                        if ((quest.QuestDefinition.Hidden == false) && (quest.Category != QuestDefinition.CategoryNarrativeEvent))
                        {
                            this.ActiveQuest = quest;
                        }
                    }
                }
                break;
            case QuestState.NotStarted:
                Cyrotor.Diagnostics.LogError("Quest (name: '{0}') has not started yet.", quest.QuestDefinition.Name);
                break;
        }
    }

    /// <summary>
    /// Moves a Completed or Failed quest out of every list holding its GUID into the list of its
    /// final state and raises JournalChange. InProgress or NotStarted quests are only logged.
    /// </summary>
    public void Complete(Quest quest)
    {
        if (quest == null)
        {
            throw new ArgumentNullException("quest");
        }

        switch (quest.State)
        {
            case QuestState.Completed:
            case QuestState.Failed:
                // A quest that was not in progress only causes a warning; the move still happens.
                var inProgress = this.quests[QuestState.InProgress];
                if (!inProgress.Contains(quest))
                {
                    Cyrotor.Diagnostics.LogWarning("Quest (name: '{0}') has not been registered as being in progress.", quest.QuestDefinition.Name);
                }

                foreach (var pair in this.quests)
                {
                    if (pair.Value.Exists(iterator => iterator.GUID == quest.GUID))
                    {
                        pair.Value.Remove(quest);
                        // Finding the quest in a different finished state is an error, but the
                        // quest is removed from there anyway.
                        if (pair.Key != QuestState.InProgress && quest.State != pair.Key)
                        {
                            Cyrotor.Diagnostics.LogError("Quest (name: '{0}') was already registered as being in the different state '{1}'.", 
                                quest.QuestDefinition.Name, 
                                pair.Key.ToString());
                        }
                    }
                }

                inProgress = this.quests[quest.State];
                inProgress.Add(quest);
                this.OnChange(new QuestJournalChangeEventArgs(quest));

                // The completed quest has already left the InProgress list, so the search for a
                // replacement cannot pick it again. Scanning from the end picks the most recently
                // added visible quest that is not a narrative event, and if none qualifies the
                // active quest is cleared.
                if (quest == this.ActiveQuest)
                {
                    var inProgressQuests = this.quests[QuestState.InProgress];
                    if (inProgressQuests.Count > 0)
                    {
                        Quest newActiveQuest = null;
                        for (var i = inProgressQuests.Count - 1; i >= 0; i--)
                        {
                            var availableQuest = inProgressQuests[i];
                            if (availableQuest.QuestDefinition.Hidden == false && ((availableQuest.Category != QuestDefinition.CategoryNarrativeEvent)))
                            {
                                newActiveQuest = availableQuest;
                                break;
                            }
                        }

                        this.ActiveQuest = newActiveQuest;
                    }
                    else
                    {
                        this.ActiveQuest = null;
                    }
                }
                break;
            case QuestState.NotStarted:
            case QuestState.InProgress:
                Cyrotor.Diagnostics.LogError("Quest (name: '{0}') has not completed yet.", quest.QuestDefinition.Name);
                break;
        }
    }

    /// <summary>
    /// Gets a quest by name, returning the most recently started one, whether or not it's still in progress.
    /// </summary>
    /// <param name="name">Quest Name</param>
    /// <returns>Quest</returns>
    public Quest GetMostRecentQuestByName(Cyrotor.StaticString name)
    {
        int latestStartTurn = -2; // Must start lower than -1 since quests may be started on turn -1
        Quest found = null;

        foreach (var pair in this.quests)
        {
            var questsInState = pair.Value;
            for (int index = 0; index < questsInState.Count; index++)
            {
                var quest = questsInState[index];
                // A match is replaced only by a strictly later start turn, so among equal turns
                // the first one met during enumeration is kept.
                if (quest.Name == name && quest.TurnWhenStarted > latestStartTurn)
                {
                    found = quest;
                    latestStartTurn = quest.TurnWhenStarted;
                }
            }
        }

        return found;
    }

    /// <summary>
    /// Refreshes the journal by assigning the quests to their respective category.
    /// </summary>
    public void Refresh(IEnumerable<Quest> quests)
    {
        // Adds each quest to the list of its state without clearing, checking duplicates, raising
        // events or touching the active quest. A NotStarted quest has no list, so its lookup
        // throws and the quest is logged and skipped.
        foreach (var quest in quests)
        {
            try
            {
                this.quests[quest.State].Add(quest);
            }
            catch (Exception exception)
            {
                Cyrotor.Diagnostics.LogException(exception);
                Cyrotor.Diagnostics.LogError("Fail to add quest {0} with state {1}.", quest.Name, quest.State.ToString());
            }
        }
    }

    /// <summary>
    /// Resets to three empty lists and no active quest, without raising ActiveQuestChange or
    /// JournalChange.
    /// </summary>
    public void ClearQuests()
    {
        this.quests.Clear();
        this.quests.Add(QuestState.Completed, new List<Quest>());
        this.quests.Add(QuestState.Failed, new List<Quest>());
        this.quests.Add(QuestState.InProgress, new List<Quest>());

        this.activeQuest = null;
        this.activeQuestGUID = GameEntityGUID.Zero;
    }

    /// <summary>
    /// Raises QuestVisibilityChange on every call, even when the flag already had that value;
    /// SetQuestManualVisible does the same for the manual flag.
    /// </summary>
    public void SetQuestAutomaticVisible(Quest quest, bool visible)
    {
        quest.AutomaticVisible = visible;
        if (this.QuestVisibilityChange != null)
        {
            this.QuestVisibilityChange(this, new QuestJournalChangeEventArgs(quest));
        }
    }

    /// <summary>
    /// Lazily yields quests of a category across all state lists; a null subCategory matches any
    /// subcategory.
    /// </summary>
    public IEnumerable<Quest> GetQuestByCategory(Cyrotor.StaticString category, Cyrotor.StaticString subCategory = null)
    {
        foreach (var kvp in this.quests)
        {
            for (int index = 0; index < kvp.Value.Count; ++index)
            {
                var quest = kvp.Value[index];
                if (quest.Category == category)
                {
                    if (subCategory == null || quest.SubCategory == subCategory)
                    {
                        yield return quest;
                    }
                }
            }
        }
    }

    public void SetQuestManualVisible(Quest quest, bool visible)
    {
        quest.ManualVisible = visible;
        if (this.QuestVisibilityChange != null)
        {
            this.QuestVisibilityChange(this, new QuestJournalChangeEventArgs(quest));
        }
    }

    private void OnActiveQuestChange(QuestJournalChangeEventArgs e)
    {
        if (this.ActiveQuestChange != null)
        {
            this.ActiveQuestChange(this, e);
        }
    }

    private void OnChange(QuestJournalChangeEventArgs e)
    {
        if (this.JournalChange != null)
        {
            this.JournalChange(this, e);
        }
    }
}
