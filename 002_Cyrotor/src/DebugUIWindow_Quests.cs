/*
 * Lists every quest definition known to the QuestManager, sorted by name and filtered by a
 * case-insensitive substring over the fields chosen with toggles. Each row has server-side debug
 * controls to grant rewards, start, fail, complete or inspect a quest. BuildContext resolves the
 * quest manager, the active player's DepartmentOfInternalAffairs and the game. It returns false if
 * any of them is missing, and RenderWindowBody relies on all three. Start finds the child windows
 * for per-quest variables, global variables and probabilities, which this window binds and shows.
 * The filter text is kept in PlayerPrefs. The per-empire ignore toggles choose which empires
 * receive multiplayer quest triggers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class DebugUIWindow_Quests : DebugUIWindow_Draggable
{
    private Vector2 scrollPosition = Vector2.zero;
    private string filter = string.Empty;
    private bool isReloadingDatabase = false;
    /// <summary>
    /// Indexed by major empire Index. A true entry excludes that empire from
    /// GetSelectedEmpiresIndexes.
    /// </summary>
    private bool[] ignoredEmpires;
    private QuestManager questManager;
    private DepartmentOfInternalAffairs departmentOfInternalAffairs;
    private Game game;
    private DebugUIWindow_QuestVariables questVariableWindow;
    private DebugUIWindow_QuestGlobalVariables questGlobalVariableWindow;
    private DebugUIWindow_QuestProbabilities questProbabilitiesWindow;
    /// <summary>
    /// Cache of localized titles by quest name. Empty strings are stored too, so each name is
    /// resolved once.
    /// </summary>
    private Dictionary<StaticString, string> localizedTitlesByName = new Dictionary<StaticString, string>();
    private Color enabledColor;
    private Color disabledColor;
    private bool searchCategory = false;
    private bool searchSubCategory = false;
    private bool searchName = true;
    private bool searchLocalizedName = true;
    /// <summary>
    /// Last filter written to PlayerPrefs, so the preference is saved only when the text actually
    /// changes.
    /// </summary>
    private string filterBefore = string.Empty;

    #region DebugUIWindow overrides

    public override bool BuildContext()
    {
        if (!base.BuildContext())
        {
            return false;
        }
        var questService = Cyrotor.Unity.Framework.Services.GetService<IQuestManagementService>();
        this.questManager = questService as QuestManager;
        if (this.questManager == null)
        {
            return false;
        }
        var playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
        if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
        {
            return false;
        }
        var empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        if (empire == null)
        {
            return false;
        }
        this.departmentOfInternalAffairs = empire.GetAgency<DepartmentOfInternalAffairs>();
        if (this.departmentOfInternalAffairs == null)
        {
            return false;
        }
        var gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        if (gameService == null)
        {
            return false;
        }
        this.game = gameService.Game as Game;
        if (this.game == null)
        {
            return false;
        }
        // The array is reallocated only when the major empire count differs, so toggles survive
        // repeated context builds.
        if (this.ignoredEmpires == null || this.ignoredEmpires.Length != this.game.MajorEmpiresCount)
        {
            this.ignoredEmpires = new bool[this.game.MajorEmpiresCount];
        }
        return true;
    }

    protected override void Awake()
    {
        base.Awake();
        this.size = new Vector2(1220f, 600);
    }

    protected override IEnumerator Start()
    {
        this.questVariableWindow = this.transform.GetComponentInChildren<DebugUIWindow_QuestVariables>();
        this.questGlobalVariableWindow = this.transform.GetComponentInChildren<DebugUIWindow_QuestGlobalVariables>();
        this.questProbabilitiesWindow = this.transform.GetComponentInChildren<DebugUIWindow_QuestProbabilities>();
        // Hides the variables window only if it is already visible; see HideQuestVariables.
        this.HideQuestVariables();
        // filterBefore stays empty here, so a stored non-empty filter is written back once on the
        // first frame.
        this.filter = PlayerPrefs.GetString(this.GetPlayerPrefKey("Filter"), string.Empty);
        return base.Start();
    }

    protected override void RenderWindowBody()
    {
        GUI.skin = DebugUIController.ContentSkin;

        // Captures the color in effect at the start of each pass, so later rows and buttons can
        // restore it after tinting.
        this.enabledColor = GUI.color;
        this.disabledColor = new Color(0.7f, 0.7f, 0.7f, 0.5f);

        GUILayout.BeginHorizontal();
        GUILayout.Label("Find: ", GUILayout.Width(50f));
        this.filter = GUILayout.TextField(this.filter);
        // The clear button appears only while there is text to clear.
        if (!string.IsNullOrEmpty(this.filter) && GUILayout.Button("<color=#ff0000>x</color>", GUILayout.Width(30f)))
        {
            this.filter = string.Empty;
        }
        if (this.filter != this.filterBefore)
        {
            PlayerPrefs.SetString(this.GetPlayerPrefKey("Filter"), this.filter);
            this.filterBefore = this.filter;
        }
        // The search toggles are drawn with the shared skin, then the content skin is restored for
        // the rest of the row.
        GUI.skin = DebugUIController.SharedSkin;
        this.searchName = GUILayout.Toggle(this.searchName, "Name", GUILayout.Width(65f));
        this.searchLocalizedName = GUILayout.Toggle(this.searchLocalizedName, "LocalizedName", GUILayout.Width(110f));
        this.searchCategory = GUILayout.Toggle(this.searchCategory, "Category", GUILayout.Width(80f));
        this.searchSubCategory = GUILayout.Toggle(this.searchSubCategory, "SubCategory", GUILayout.Width(95f));
        GUI.skin = DebugUIController.ContentSkin;
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal("Box");
        GUILayout.Label("Quest name", GUILayout.Width(250f));
        GUILayout.Label("Localized name", GUILayout.Width(250f));
        GUILayout.Label("Category", GUILayout.Width(120f));
        GUILayout.Label("Subcategory", GUILayout.Width(120f));
        GUILayout.Label("Occurences", GUILayout.Width(100f));
        GUILayout.Label("State", GUILayout.Width(100f));
        GUILayout.Label("Actions", GUILayout.Width(220f));
        GUILayout.EndHorizontal();

        if (!this.isReloadingDatabase)
        {
            this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition);

            // Copied into a new list before sorting, so the manager's own collection keeps its
            // order.
            List<QuestDefinition> sortedQuestDefinitions = new List<QuestDefinition>(this.questManager.QuestDefinitions);
            sortedQuestDefinitions.Sort(SortQuestDefinitionsByName);
            for (int i = 0; i < sortedQuestDefinitions.Count; i++)
            {
                QuestDefinition questDefinition = sortedQuestDefinitions[i];
                Quest quest = this.departmentOfInternalAffairs.QuestJournal.GetMostRecentQuestByName(questDefinition.Name);
                QuestOccurrence questOccurence = this.questManager.GetQuestOccurence(questDefinition.Name);
                if (questDefinition == null)
                {
                    continue;
                }
                string localizedTitle = this.GetQuestLocalizedTitle(questDefinition.Name);
                bool shouldDisplay = true;
                // An empty filter shows every quest. Otherwise a row shows if any enabled field
                // contains the filter, case-insensitively, so "tut" matches a name like
                // "TutorialIntro". With every toggle off, a non-empty filter hides all rows.
                if (!string.IsNullOrEmpty(this.filter))
                {
                    shouldDisplay = false;
                    if (this.searchName && questDefinition.Name.ToString().ToLowerInvariant().Contains(this.filter.ToLowerInvariant()))
                    {
                        shouldDisplay = true;
                    }
                    if (this.searchLocalizedName && !string.IsNullOrEmpty(localizedTitle) && localizedTitle.ToLowerInvariant().Contains(this.filter.ToLowerInvariant()))
                    {
                        shouldDisplay = true;
                    }
                    if (this.searchCategory && !StaticString.IsNullOrEmpty(questDefinition.Category) && questDefinition.Category.ToString().ToLowerInvariant().Contains(this.filter.ToLowerInvariant()))
                    {
                        shouldDisplay = true;
                    }
                    if (this.searchSubCategory && !StaticString.IsNullOrEmpty(questDefinition.SubCategory) && questDefinition.SubCategory.ToString().ToLowerInvariant().Contains(this.filter.ToLowerInvariant()))
                    {
                        shouldDisplay = true;
                    }
                }
                if (shouldDisplay)
                {
                    this.DrawQuest(quest, questDefinition, questOccurence, localizedTitle);
                }
            }

            GUILayout.EndScrollView();

            GUI.color = this.enabledColor;

            GUILayout.BeginHorizontal();
            GUILayout.Label("Multiplayer quests:", GUILayout.Width(200f));
            // Clicking an empire's button flips its ignore flag; ignored empires are drawn at half
            // alpha.
            foreach (var majorEmpire in this.game.EnumerableMajorEmpires)
            {
                var color = majorEmpire.Color;
                if (this.ignoredEmpires[majorEmpire.Index])
                {
                    color.a = 0.5f;
                }
                GUI.color = color;
                if (GUILayout.Button(majorEmpire.Name))
                {
                    this.ignoredEmpires[majorEmpire.Index] = !this.ignoredEmpires[majorEmpire.Index];
                }
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUI.color = this.enabledColor;
            GUILayout.Label("Global Variables:", GUILayout.Width(200f));
            // Each button binds and opens the global-variables window for that empire.
            foreach (var majorEmpire in this.game.EnumerableMajorEmpires)
            {
                var color = majorEmpire.Color;
                GUI.color = color;
                if (GUILayout.Button(majorEmpire.Name))
                {
                    this.ShowQuestGlobalVariables(majorEmpire.Index);
                }
            }
            GUILayout.EndHorizontal();
        }
        else
        {
            GUILayout.FlexibleSpace();
            var text = "Reloading";
            // Second % 3 gives 0 to 2, and the loop runs one more time than that, so the label
            // cycles through one, two and three dots.
            int dotCount = (DateTime.Now.Second % 3);
            for (int i = 0; i <= dotCount; i++)
            {
                text += ".";
            }
            GUIStyle labelStyle = new GUIStyle();
            labelStyle.alignment = TextAnchor.MiddleCenter;
            labelStyle.normal.textColor = Color.white;
            GUILayout.Label(text, labelStyle);
            GUILayout.FlexibleSpace();
        }

        GUI.color = this.enabledColor;

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Reload DB", GUILayout.Width(150f)))
        {
            // Runs as a coroutine; isReloadingDatabase hides the quest list until it finishes.
            this.StartCoroutine(this.ReloadDatabase());
        }
        if (GUILayout.Button("Clear all", GUILayout.Width(150f)))
        {
            // Clears quests in the manager, then dismisses the quest notifications already shown
            // to the player.
            this.questManager.DebugClearQuests();
            ClearQuestNotifications();
        }
        if (GUILayout.Button("Probabilities", GUILayout.Width(150f)))
        {
            this.ShowQuestProbabilities();
        }
        GUILayout.Label("This tool can only be used by server. Also, quest completing is ''fake''.", GUILayout.Width(550f));
        GUILayout.EndHorizontal();

        GUI.skin = null;
    }

    #endregion

    #region DebugUIWindow_QuestsManager

    /// <summary>
    /// Orders definitions by Name using its CompareTo.
    /// </summary>
    private static int SortQuestDefinitionsByName(QuestDefinition definition1, QuestDefinition definition2)
    {
        return definition1.Name.CompareTo(definition2.Name);
    }

    /// <summary>
    /// Draws one row. The state comes from the most recent journal quest with this name, or
    /// NotStarted if there is none. Only InProgress counts as started, and a quest in a choice gets
    /// " (choice)" appended to its state label.
    /// </summary>
    private void DrawQuest(Quest quest, QuestDefinition questDefinition, QuestOccurrence questOccurence, string localizedTitle)
    {
        bool isStarted = false;
        bool isInChoice = false;
        QuestState state;
        if (quest != null)
        {
            state = quest.State;
            isStarted = (state == QuestState.InProgress);
        }
        else
        {
            state = QuestState.NotStarted;
        }
        string questStateLabel = state.ToString();
        if (quest != null && quest.IsInChoice())
        {
            isInChoice = true;
            questStateLabel += " (choice)";
        }

        GUILayout.BeginHorizontal(GUILayout.Width(1040));

        GUI.color = this.enabledColor;
        GUILayout.Label(questDefinition.Name, GUILayout.Width(250f));
        GUILayout.Label(localizedTitle, GUILayout.Width(250f));

        string category = "-";
        string subCategory = "-";
        if (!StaticString.IsNullOrEmpty(questDefinition.Category))
        {
            category = questDefinition.Category;
        }
        if (!StaticString.IsNullOrEmpty(questDefinition.SubCategory))
        {
            subCategory = questDefinition.SubCategory;
        }
        GUILayout.Label(category, GUILayout.Width(120f));
        GUILayout.Label(subCategory, GUILayout.Width(120f));

        // Occurrence counts are read for the local player's empire index; with no occurrence
        // record both counts show 0.
        if (questOccurence != null)
        {
            GUILayout.Label("You:" + questOccurence.NumberOfOccurrencesForThisEmpireSoFar[Gui.PlayerEmpire.Index] + " All:" + questOccurence.NumberOfOccurrencesThisGame, GUILayout.Width(100f));
        }
        else
        {
            GUILayout.Label("You:" + "0" + " All:" + "0", GUILayout.Width(100f));
        }
        
        GUILayout.Label(questStateLabel, GUILayout.Width(100f));

        // Action buttons appear only when the player empire has a server controller; otherwise the
        // row ends with a red "Server-only" label.
        if (Gui.PlayerEmpire.PlayerControllers.Server != null)
        {
            // Tinting only dims the buttons; they stay clickable, and each handler re-checks
            // isStarted itself.
            GUI.color = (isStarted ? this.disabledColor : this.enabledColor);

            IQuestManagementService questManagementService = Cyrotor.Unity.Framework.Services.GetService<IQuestManagementService>();

            if(GUILayout.Button("$$", GUILayout.Width(30f)))
            {
                if (!isStarted)
                {
                    this.questManager.DebugUnlockRewardsFromQuest(questDefinition, Gui.PlayerEmpire);
                }
            }

            if (GUILayout.Button("Start", GUILayout.Width(50f)))
            {
                if (!isStarted)
                {
                    // Tutorials use the tutorial trigger. Solo quests are triggered for the local
                    // player only, and the rest for every empire not marked ignored.
                    if (questDefinition is TutorialDefinition)
                        questManagementService.TryTriggerTutorial((TutorialDefinition)questDefinition, null, null, Gui.PlayerEmpire, true);

                    else if (questDefinition.QuestTriggeringContext.Type == QuestTriggeringContextType.Solo)
                        questManagementService.TryTriggerQuest(questDefinition.Name, new int[] { Gui.PlayerEmpire.Index }, -1, null, null, true);
                    else
                        questManagementService.TryTriggerQuest(questDefinition.Name, this.GetSelectedEmpiresIndexes(), -1, null, null, true);
                }
            }

            // Fail and Complete look enabled only when the quest is running and not waiting on a
            // choice, matching the checks in their handlers.
            GUI.color = (isStarted && !isInChoice ? this.enabledColor : this.disabledColor);

            if (questDefinition.QuestTriggeringContext.Type == QuestTriggeringContextType.Solo)
            {
                QuestExecutable activeQuest = this.questManager.GetMostRecentQuestExecutable(questDefinition.Name, Gui.PlayerEmpire.Index);
                if (GUILayout.Button("Fail", GUILayout.Width(48f)))
                {
                    if (isStarted && !isInChoice)
                    {
                        // Fail forces completion with empire index -1, while Complete passes the
                        // player's index. Both go as an OrderForceQuestCompletion posted through
                        // the server controller.
                        var orderForceQuestCompletion = new OrderForceQuestCompletion(
                            activeQuest.QuestInstanceID,
                            -1,
                            true);
                        Gui.PlayerEmpire.PlayerControllers.Server.PostOrder(orderForceQuestCompletion);
                    }
                }
                if (GUILayout.Button("Complete", GUILayout.Width(72f)))
                {
                    if (isStarted && !isInChoice)
                    {
                        var orderForceQuestCompletion = new OrderForceQuestCompletion(
                            activeQuest.QuestInstanceID,
                            Gui.PlayerEmpire.Index,
                            true);
                        Gui.PlayerEmpire.PlayerControllers.Server.PostOrder(orderForceQuestCompletion);
                    }
                }
                // Unclicked, the else branch runs every frame and closes the variables window once
                // this quest stops running while the window is still bound to its instance.
                if (this.questVariableWindow != null)
                {
                    GUI.color = (isStarted ? this.enabledColor : this.disabledColor);
                    if (GUILayout.Button("+", GUILayout.Width(30f)))
                    {
                        if (isStarted)
                        {
                            this.ShowQuestVariables(activeQuest, Gui.PlayerEmpire.Index);
                        }
                    }
                    else if (!isStarted && activeQuest != null && this.questVariableWindow.InstanceID == activeQuest.QuestInstanceID)
                    {
                        this.HideQuestVariables();
                    }
                }
            }
            else
            {
                // Non-solo quests get one column per major empire. The numbered button
                // force-completes that empire's executable and is dimmed when the empire has none.
                foreach (var majorEmpire in this.game.EnumerableMajorEmpires)
                {
                    QuestExecutable activeQuest = this.questManager.GetQuestExecutable(questDefinition.Name, majorEmpire.Index);
                    bool hasQuest = (activeQuest != null);
                    {
                        var color = majorEmpire.Color;
                        if (!hasQuest)
                        {
                            color.a *= 0.5f;
                        }
                        GUILayout.BeginVertical();
                        GUI.color = color;
                        if (GUILayout.Button(majorEmpire.Index.ToString()))
                        {
                            if (hasQuest)
                            {
                                // create a list of predefined states to fake the completion
                                var questStates = new QuestState[activeQuest.Quests.Length];
                                for (int i = 0; i < questStates.Length; i++)
                                {
                                    questStates[i] = QuestState.Completed;
                                }
                                OrderForceQuestCompletion orderForceQuestCompletion = new OrderForceQuestCompletion(
                                    activeQuest.QuestInstanceID,
                                    majorEmpire.Index,
                                    true);
                                Gui.PlayerEmpire.PlayerControllers.Server.PostOrder(orderForceQuestCompletion);
                            }
                        }
                        // The "+" tint follows the local player's quest state, while the click
                        // itself opens variables for whichever empire holds an executable.
                        GUI.color = (isStarted ? this.enabledColor : this.disabledColor);
                        if (GUILayout.Button("+"))
                        {
                            if (hasQuest)
                            {
                                this.ShowQuestVariables(activeQuest, majorEmpire.Index);
                            }
                        }
                        else if (!isStarted && activeQuest != null && this.questVariableWindow.InstanceID == activeQuest.QuestInstanceID)
                        {
                            this.HideQuestVariables();
                        }
                        GUILayout.EndVertical();
                    }
                }
            }
        }
        else
        {
            GUI.color = new Color(1f, 0f, 0f, 0.3f);
            GUILayout.Label("Server-only");
        }
        GUILayout.EndHorizontal();
    }

    private void ClearQuestNotifications()
    {
        // Quest notifications are collected first and dismissed in a second pass, so the first
        // loop never walks the list while dismissals happen. CanForceDismiss is set before each
        // dismissal.
        var guiNotifications = Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications();
        var guiQuestNotifications = new List<NotificationQuest>();
        for (int i = 0; i < guiNotifications.Count; i++)
        {
            if (guiNotifications[i] is NotificationQuest)
            {

                guiQuestNotifications.Add(guiNotifications[i] as NotificationQuest);
            }
        }
        for (int i = 0; i < guiQuestNotifications.Count; i++)
        {
            guiQuestNotifications[i].CanForceDismiss = true;
            Gui.GuiNotificationService.DismissGuiNotification(guiQuestNotifications[i], false);
        }
    }

    /// <summary>
    /// Returns the indexes of major empires not marked ignored. With three empires and empire 1
    /// ignored, the result is {0, 2}.
    /// </summary>
    private int[] GetSelectedEmpiresIndexes()
    {
        var selectedEmpiresIndexes = new List<int>();
        foreach (var majorEmpire in this.game.EnumerableMajorEmpires)
        {
            if (!this.ignoredEmpires[majorEmpire.Index])
            {
                selectedEmpiresIndexes.Add(majorEmpire.Index);
            }
        }
        return selectedEmpiresIndexes.ToArray();
    }

    /// <summary>
    /// Does nothing when no global-variables child window was found in Start.
    /// </summary>
    private void ShowQuestGlobalVariables(int empireIndex)
    {
        if (this.questGlobalVariableWindow != null)
        {
            this.questGlobalVariableWindow.BindEmpire(empireIndex);
            this.questGlobalVariableWindow.Setvisible(true);
        }
    }

    /// <summary>
    /// Binds by instance ID and empire, so the variables window fetches the quest itself on each
    /// pass.
    /// </summary>
    private void ShowQuestVariables(QuestExecutable executable, int empireIndex)
    {
        if (this.questVariableWindow != null)
        {
            this.questVariableWindow.BindQuestExecutable(executable.QuestInstanceID, empireIndex);
            this.questVariableWindow.Setvisible(true);
        }
    }

    private void ShowQuestProbabilities()
    {
        if (this.questProbabilitiesWindow != null)
        {
            this.questProbabilitiesWindow.Setvisible(true);
        }
    }

    /// <summary>
    /// Unbinding clears the variables window's edit buffer and its binding before it is hidden.
    /// </summary>
    private void HideQuestVariables()
    {
        if (this.questVariableWindow != null && this.questVariableWindow.IsVisible)
        {
            this.questVariableWindow.Unbind();
            this.questVariableWindow.Setvisible(false);
        }
    }

    /// <summary>
    /// The flag is raised and notifications are cleared before the reload is awaited, and the flag
    /// is lowered after it, so the list is hidden for the whole reload.
    /// </summary>
    private IEnumerator ReloadDatabase()
    {
        this.isReloadingDatabase = true;
        this.ClearQuestNotifications();
        yield return this.questManager.DebugReloadDatabase();
        this.isReloadingDatabase = false;
    }

    /// <summary>
    /// A quest name resolves to a GUI element. Tutorials use its PopupTitle and other quests its
    /// Title, which is then localized. Names with no element are cached as an empty title.
    /// </summary>
    private string GetQuestLocalizedTitle(StaticString name)
    {
        string localizedTitle = string.Empty;
        if (!this.localizedTitlesByName.TryGetValue(name, out localizedTitle))
        {
            GuiElement guiElement = Gui.GetGuiElement(name);
            if (guiElement != null)
            {
                TutorialGuiElement tutorialGuiElement = guiElement as TutorialGuiElement;
                if (tutorialGuiElement != null)
                {
                    localizedTitle = tutorialGuiElement.PopupTitle;
                }
                else
                {
                    localizedTitle = guiElement.Title;
                }
                localizedTitle = Gui.Localize(localizedTitle);
            }
            this.localizedTitlesByName.Add(name, localizedTitle);
        }
        return localizedTitle;
    }

    #endregion
}
