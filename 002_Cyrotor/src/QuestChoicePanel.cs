/*
 * Shows the available choices of a quest's current step as a row of items. For the selected choice
 * it shows the objective title plus either a podium or a rewards preview. Bind stores the quest
 * and step and calls ShowChoiceDescription, which filters choice items by availability, fills the
 * table through RefreshChoiceItem and centers the row. RefreshChoiceItem records each item's
 * objective set and staggers its animation. LaunchHighlightAnimation plays those animations and
 * then shows the selected objective. A new selection goes through OnObjectiveSelected, which
 * redraws the objective and notifies ChoiceSelected listeners and the optional client object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Cyrotor;

public class QuestChoicePanel : GuiPanel
{
	public event System.Action<QuestChoicePanel> ChoiceSelected;

	public GuiRadioGroup ChoicesRadioGroup;
	public AgeTransform ChoicesTable;
	public Transform ChoiceItemPrefab;
	public AgeModifierSet SelectedChoiceModifier;

	public QuestObjectiveTitle ObjectiveTitle;
	public QuestRewardsTable RewardsTable;
	public QuestPodiumTable PodiumTable;

	public GuiQuest GuiQuest { get; private set; }
	public QuestStep QuestStep { get; private set; }
	/// <summary>
	/// -1 means no choice has been picked, and ShowChoiceDescription then falls back to the step's
	/// default choice. Unbind keeps this value.
	/// </summary>
	private int privateSelectedChoiceIndex = -1;
	public int SelectedChoiceIndex
	{
		get{ return privateSelectedChoiceIndex; }
		set{ privateSelectedChoiceIndex = value; }
	}

	public int SelectedObjectiveSetIndex { get; set; }
	private int numberOfChoices = 0;
	private GameObject client = null;
	
	/// <summary>
	/// Objective sets indexed by table position, filled by RefreshChoiceItem and searched by
	/// ShowObjective.
	/// </summary>
	private QuestObjectiveSet[] choiceObjectiveSets = null;

	private List<QuestStepChoiceItemDefinition> choiceItems = new List<QuestStepChoiceItemDefinition>();

	private AgeTransform.RefreshTableItem<QuestStepChoiceItemDefinition> refreshChoiceItemDelegate = null;


	/// <summary>
	/// End time of the last refreshed item's first modifier (its delay plus duration);
	/// LaunchHighlightAnimation waits this long.
	/// </summary>
	private float lastDuration = 0f;

	public void Bind(GuiQuest guiQuest, GameObject client = null)
	{
		// Rebinding clears the previous quest's state first. Another quest's selection does not
		// carry over.
		if (this.GuiQuest != null)
		{
			if (this.GuiQuest.Quest != guiQuest.Quest)
			{
				this.SelectedChoiceIndex = -1;
			}
			Unbind();
		}

		this.GuiQuest = guiQuest;
		Gui.AssertNotNull(this.GuiQuest);

		this.QuestStep = this.GuiQuest.Quest.GetCurrentStep();
		Gui.AssertNotNull(this.QuestStep);
		
		this.client = client;

		// ShowChoiceDescription reads GuiQuest and QuestStep, so both must be set before this
		// call.
		ShowChoiceDescription();
		this.ChoicesTable.StrictVisibility = true;
		this.Dirty = true;
	}
	
	public void Unbind()
	{
		if (this.GuiQuest != null)
		{
			this.GuiQuest = null;
			this.QuestStep = null;
			this.client = null;
			this.choiceObjectiveSets = null;
			this.choiceItems.Clear();
			this.numberOfChoices = 0;
		}
	}
	
	/// <summary>
	/// Starts the items' staggered modifiers, then waits lastDuration seconds before showing the
	/// selected objective, so it appears once the last item's first modifier has ended.
	/// </summary>
	public void LaunchHighlightAnimation()
	{
		ChoicesTable.StartAllModifiers(true, true);
		StartCoroutine(DeferredSelection(lastDuration));
	}
	
	public void ShowChoiceDescription()
	{
		QuestStepDefinition questStepDefinition = this.GuiQuest.Quest.QuestDefinition.GetStepDefinitionByName(this.QuestStep.Name);
		Gui.AssertNotNull(questStepDefinition);
		Gui.AssertNotNull(questStepDefinition.Choice);

		if (questStepDefinition.Choice.IsVote)
		{
			Quest.LogWarning("[Quests] vote choice not supported yet by standard quest notifications (quest {0}, step {1})", new object[]{this.GuiQuest.Name, this.QuestStep.Name});
		}

		Gui.AssertNotNull(questStepDefinition.Choice.ChoiceItems);

		// The objective-set array is sized by the step's available choice count, while choiceItems
		// keeps only the items whose ChoicesAvailability flag is set.
		numberOfChoices = this.QuestStep.AvailableChoiceCount;

		choiceObjectiveSets = new QuestObjectiveSet[numberOfChoices];
		
		if (questStepDefinition.Choice.ChoiceItems.Length > 0)
		{
            choiceItems.Clear();
            for (int i=0; i < questStepDefinition.Choice.ChoiceItems.Length; ++i)
            {
                if (this.QuestStep.ChoicesAvailability[i])
                {
                    choiceItems.Add(questStepDefinition.Choice.ChoiceItems[i]);
                }
            }
			// The step's default choice applies only when nothing is selected, so a selection kept
			// across rebinding the same quest takes precedence.
			if (SelectedChoiceIndex < 0)
			{
				SelectedChoiceIndex = this.QuestStep.DefaultChoiceIndex;
			}

            // The objective set index defaults to the first available item, not to the selected
            // one; ShowObjective updates it on selection.
            SelectedObjectiveSetIndex = choiceItems.Count > 0 ? choiceItems[0].ObjectiveSetIndex : 0;

            this.ChoicesTable.ReserveChildren(numberOfChoices, ChoiceItemPrefab, "QuestChoiceItem");
			this.ChoicesTable.RefreshChildrenIList(choiceItems, refreshChoiceItemDelegate);
			this.ChoicesTable.ArrangeChildren(false);

			ChoicesRadioGroup.Load();
			
			// Centers the row. Example: a 600-wide table with three 150-wide items and spacing 10
			// gives a row 470 wide and a margin of floor(65) = 65. This reads Children[0], so at
			// least one child must exist.
			float length = ChoicesTable.Children[0].Width * numberOfChoices + ChoicesTable.HorizontalSpacing * (numberOfChoices - 1);
			ChoicesTable.HorizontalMargin = Mathf.Floor(0.5f * (ChoicesTable.Width - length));
		}
		else
		{
			Quest.LogWarning("[Quests] choice has 0 choice items! (quest {0}, step {1})", new object[]{this.GuiQuest.Name, this.QuestStep.Name});
		}
		SelectedChoiceModifier.ResetModifiers(true, true);

		this.Dirty = true;
	}
	
	protected override void Awake()
	{
		base.Awake();
		// Cached once so ShowChoiceDescription passes the same delegate on every refresh; it is
		// null until Awake runs.
		this.refreshChoiceItemDelegate = new AgeTransform.RefreshTableItem<QuestStepChoiceItemDefinition>(this.RefreshChoiceItem);
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow (instant);
		this.Dirty = true;
	}

	protected override void OnEndHide()
	{
		base.OnEndHide ();
		this.Dirty = true;
	}

	protected override void Refresh()
	{
		base.Refresh();
	}

	/// <summary>
	/// Per-item callback: binds the item to its objective set, records that set at the item's index
	/// and delays each modifier by 0.1 s per index, so item 2 starts 0.2 s late. lastDuration is
	/// overwritten on every call. After the refresh it holds the last item's first-modifier delay
	/// plus duration, for example 0.2 + 0.3 = 0.5.
	/// </summary>
	private void RefreshChoiceItem(AgeTransform tableItem, QuestStepChoiceItemDefinition choiceItemDefinition, int index)
	{
		tableItem.AgeTooltip.Anchor = this.ChoicesTable;

		QuestChoiceItem choiceItem = tableItem.GetComponent<QuestChoiceItem>();
		Gui.AssertNotNull(choiceItem);

		if (choiceItem != null)
		{
			QuestObjectiveSet objecivteSet = this.QuestStep.ObjectiveSets[choiceItemDefinition.ObjectiveSetIndex];
			Gui.AssertNotNull(objecivteSet);
			Gui.AssertNotNull(this.QuestStep.ChoicesAvailability);
			choiceItem.Bind(this.GuiQuest, this.QuestStep, objecivteSet, this.client);
			this.choiceObjectiveSets[index] = objecivteSet;

			for (int i = 0; i < choiceItem.ModifierSet.ModifierItems.Length; ++i)
			{
				choiceItem.ModifierSet.ModifierItems[i].StartDelay = 0.1f * index;
			}
			lastDuration = choiceItem.ModifierSet.ModifierItems[0].Duration + choiceItem.ModifierSet.ModifierItems[0].StartDelay;
		}
		else
		{
			Gui.LogError("[Quest notification] one item from the choice item table has no attached QuestChoiceItem script!");
		}
	}

	/// <summary>
	/// Rejects an index outside choiceItems, then maps the choice to its objective set index and
	/// syncs the radio group. The title, podium and rewards widgets are unbound first so a previous
	/// choice leaves nothing behind.
	/// </summary>
	private void ShowObjective(int selectedChoiceIndex)
	{
		if(selectedChoiceIndex < 0 || selectedChoiceIndex >= choiceItems.Count)
		{
			Gui.LogError("Selected Objective Index out of bound.");
			return;
		}

		this.SelectedChoiceIndex = selectedChoiceIndex;

		this.SelectedObjectiveSetIndex = choiceItems[selectedChoiceIndex].ObjectiveSetIndex;

		ChoicesRadioGroup.CurrentSelection = SelectedChoiceIndex;
		this.ObjectiveTitle.Unbind();
		this.RewardsTable.Unbind();
		this.PodiumTable.Unbind();

		QuestObjectiveSet choiceObjectiveSet = null;
		// Finds the recorded objective set whose Index matches. A miss is logged, and the widgets
		// stay unbound.
		for (int i = 0; i < this.choiceObjectiveSets.Length; ++i)
		{
			if (this.choiceObjectiveSets[i].Index == this.SelectedObjectiveSetIndex)
			{
				choiceObjectiveSet = this.choiceObjectiveSets[i];
				break;
			}
		}
		
		if (choiceObjectiveSet == null)
		{
			Gui.LogError("Did not found Objective Set for index " + this.SelectedObjectiveSetIndex);
			return;
		}

		this.ObjectiveTitle.Bind(this.GuiQuest, choiceObjectiveSet, true);

		// The rewards preview is bound only when the podium table reports that it did not bind.
		if (!this.PodiumTable.Bind(this.GuiQuest, choiceObjectiveSet, true, false))
		{
			this.RewardsTable.Bind(this.GuiQuest, choiceObjectiveSet, QuestReward.State.Preview, true, false);
		}

		this.SelectedChoiceModifier.StartModifiers(true);
    }
    
	private void OnObjectiveSelected(int selectedChoiceIndex)
	{
		// Acts only on a change of selection, so reselecting the current choice sends no
		// notifications and plays no sound.
		if (this.SelectedChoiceIndex != selectedChoiceIndex)
		{
			ShowObjective(selectedChoiceIndex);
			if (ChoiceSelected != null)
			{
				ChoiceSelected(this);
			}
			if (client != null)
			{
				// Unity's SendMessage calls an OnObjectiveSelected method on the client's
				// components, passing this panel.
				client.SendMessage("OnObjectiveSelected", this);
			}
			Gui.PlaySound(4244732026u);
		}
	}

	/// <summary>
	/// Waits the given number of seconds, then shows whatever choice is selected at that moment,
	/// which may differ from the one selected at launch.
	/// </summary>
	private IEnumerator DeferredSelection(float delay)
	{
		yield return new WaitForSeconds(delay);
		ShowObjective(SelectedChoiceIndex);
	}
}
