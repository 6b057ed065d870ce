/*
 * Shows the window for a narrative event that has begun. The window lists the event's effects, the
 * up to three choices the player can still pick from, or the choice already made. OnBeginShow
 * binds the notification and its quest and hides the choice area and description; OnEndShow
 * refreshes the window and types out the description. Picking a row stores its objective set
 * index. Validating posts an OrderPrepareQuestChoice; when its ticket comes back processed,
 * OnTicketRaised posts an OrderValidateQuestChoice, and when that one is processed the table
 * shrinks to the chosen row. The notification's ChoiceState follows each stage, and a failed order
 * sets it back to NotChosen.
 */
#define ENABLE_DIAGNOSTICS
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using UnityEngine;

public class NarrativeEventBegunNotificationWindow : NotificationWindow
{
	/// <summary>
	/// Upper bound on the number of choice rows; Refresh caps the shown choices at three.
	/// </summary>
	public const int MaxChoices = 3;
	public const float ChoicesSpacing = 20f;


	public AgeTransform DescriptionGroup;
	public AgeModifierTypewriter DescriptionModifier;

	public AgeTransform ChoiceTitleGroup;
	public AgePrimitiveLabel ChoiceTitle;
	public AgeTransform ChoiceTable;
	public Transform EventChoiceItemPrefab;
	public AgeControlButton ValidateButton;


	/// <summary>
	/// Number of choice rows filled by the last choice-layout Refresh. BindEventChoiceItem passes
	/// it to each row while the quest is in choice, and passes 1 otherwise.
	/// </summary>
	private int numberOfChoices;
	/// <summary>
	/// Objective set index the player has picked, or -1 when nothing is picked. At -1 the validate
	/// button stays disabled and ValidateCurrentChoice does nothing.
	/// </summary>
	private int currentChosenObjectiveSetIndex = -1;

    

	private NotificationNarrativeEventBegun NotificationNarrativeEventBegun { get; set; }

	private Quest Quest { get; set; }

	private GuiQuest GuiQuest { get; set; }

    
    #region EventHandling
	/// <summary>
	/// Ticket handler for both orders this window posts. It chains the prepare order into the
	/// validate order, then updates ChoiceState and the controls according to each result.
	/// </summary>
	public void OnTicketRaised(object sender, TicketRaisedEventArgs e)
	{
		if (e.Order is OrderPrepareQuestChoice)
		{
		    /// Si la commande n'est pas PostOrderResponse::Processed on retour un état non choisi pour ne pas bloquer l'utilisateur
			if (e.Result == PostOrderResponse.Processed)
			{
			    /// On a pris en compte le choix, on met à jour l'état du Notification et on passe à l'état Chosen
				QuestStep currentStep = Quest.GetCurrentStep();
				Ticket ticket;
				// Posted with the notification empire's index and the current step name. Its own
				// ticket comes back into this method through the second branch below.
				OrderValidateQuestChoice order = new OrderValidateQuestChoice(this.NotificationNarrativeEventBegun.Empire.Index, this.Quest, currentStep.Name);
				Gui.GetActivePlayerController().PostOrder(order, out ticket, OnTicketRaised);
				// The table stays locked between the two orders, so the pick cannot change before
				// the validate result arrives.
				ChoiceTable.Enable = false;
				NotificationNarrativeEventBegun.ChoiceState = NotificationNarrativeEventBegun.ChoiceProcessingState.Chosen;
			}
			else
			{
				NotificationNarrativeEventBegun.ChoiceState = NotificationNarrativeEventBegun.ChoiceProcessingState.NotChosen;
			}
		}

		if (e.Order is OrderValidateQuestChoice)
		{
			if (e.Result == PostOrderResponse.Processed)
			{
		        /// On a bien validé l'ordre de choix, on met à jour l'état de notification et ajuste l'affichage sur l'option choisie
				ChoiceTable.Enable = true;
				ValidateButton.Visible = false;
				DismissButton.Visible = true;
				DismissButton.Enable = true;
				// The chosen index is read back from the quest, not from the local pick, so the
				// display matches what the quest recorded.
				this.currentChosenObjectiveSetIndex = this.Quest.GetFirstStepChoiceIndex();
				// Only visible rows are touched. The row for the chosen objective set is selected
				// and every other visible row is hidden, which leaves one row shown.
				for (int index = 0; index < ChoiceTable.Children.Count; index++)
				{
					AgeTransform ageTransform = ChoiceTable.Children[index];
					if (ageTransform.Visible)
					{
						EventChoiceItem component = ageTransform.GetComponent<EventChoiceItem>();
						if (component.ObjectiveSet.Index == this.currentChosenObjectiveSetIndex)
						{
							component.Select();
						}
						else
						{
							component.Hide();
						}
					}
				}
			}
			else
			{
				NotificationNarrativeEventBegun.ChoiceState = NotificationNarrativeEventBegun.ChoiceProcessingState.NotChosen;
				ChoiceTable.Enable = true;
				// Validation is enabled again only if a pick is still held, so the player can
				// retry.
				ValidateButton.Enable = currentChosenObjectiveSetIndex >= 0;
			}
		}
	}
	#endregion
    
    #region AgeGuiControl
	protected override IEnumerator Load()
	{
		yield return base.Load();
		ChoiceTable.StrictVisibility = true;
		yield break;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// The cast gives null for any other notification type, and the assert then reports it.
		this.NotificationNarrativeEventBegun = (GuiNotification as NotificationNarrativeEventBegun);
		Gui.AssertNotNull(this.NotificationNarrativeEventBegun);
		this.Quest = this.NotificationNarrativeEventBegun.Quest;
		
		if (this.Quest == null)
		{
			Gui.LogWarning("Trying to show a QuestBegunNotificationWindow without any quest.");
			// Without a quest the window hides itself; the visibility resets below still run.
			Gui.GuiService.HideWindow(this, false);
		}
		else
		{
			this.GuiQuest = GuiQuest.Create(this.Quest);
			base.Refresh();
			// While the quest waits for the player nothing is preselected. Otherwise the step's
			// recorded choice is preselected, so that row's toggle is on when it is bound.
			this.currentChosenObjectiveSetIndex = (this.Quest.IsWaitingForUserChoice() ? -1 : this.Quest.GetCurrentStep().ChosenObjectiveSetIndex);
		}
		// The choice area and description start hidden. Refresh shows the choice area, and
		// OnEndShow reveals the description with its typewriter effect.
		ChoiceTable.Visible = false;
		ChoiceTitleGroup.Visible = false;
		DescriptionGroup.Visible = false;
		NotificationDescription.Text = string.Empty;
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		RefreshNow();
		NotificationDescription.Text = this.Quest.Localize(Gui.GetDescription(this.Quest.GuiElementName));
		DescriptionModifier.SetupModifier(NotificationDescription.Text, 0, 50f);
		DescriptionGroup.Visible = true;
		DescriptionGroup.StartAllModifiers(true, false);
		DescriptionModifier.StartAnimation();
    }

	/// <summary>
	/// Unbinds the choice items returned by GetChildren before the GuiQuest is dropped, so no row
	/// stays bound to this quest after the window closes.
	/// </summary>
	protected override void OnEndHide()
	{
		foreach (EventChoiceItem eventChoiceItem in ChoiceTable.GetChildren<EventChoiceItem>(true))
		{
			eventChoiceItem.Unbind();
		}
		this.GuiQuest = null;
		base.OnEndHide();
	}

	/// <summary>
	/// Chooses one of three layouts. With no choice, one row shows the current step's effects. With
	/// an open, unforced choice, up to three rows show the available choices. Otherwise one row
	/// shows the choice made on the first step, with a tooltip when the current step forced it.
	/// RefreshButtons then sets the buttons to match the layout.
	/// </summary>
	protected override void Refresh()
	{
	    base.Refresh();
		ChoiceTitleGroup.Visible = true;
		ChoiceTable.Visible = true;
		// The title tooltip is cleared before the layout is chosen; only the forced-choice branch
		// fills it again.
		ChoiceTitle.AgeTransform.AgeTooltip.ReleaseData();
		
		if (!this.NotificationNarrativeEventBegun.HasChoice)
		{
			ChoiceTitle.Text = "%NotificationNarrativeEventBegunEventEffectsTitle";
			this.ChoiceTitleGroup.ResetAllModifiers(false, false, false);
            // Exactly one row, bound to the current step through BindEventSingleItem.
            this.ChoiceTable.ReserveChildren(1, this.EventChoiceItemPrefab, "Item");
		    this.ChoiceTable.RefreshChildrenArray<QuestStep>(new QuestStep[] { this.Quest.GetCurrentStep() }, new AgeTransform.RefreshTableItem<QuestStep>(this.BindEventSingleItem));
		    this.ChoiceTable.Children[0].GetComponent<EventChoiceItem>().ShowAndFade();
		}
		else if (this.Quest.IsInChoice() && !this.Quest.IsInForcedChoice())
		{
			ChoiceTitle.Text = "%NotificationNarrativeEventBegunSelectChoiceTitle";
			this.ChoiceTitleGroup.StartAllModifiers(true, false);
			QuestStep queststep = this.Quest.GetCurrentStep();
			QuestStepDefinition stepDefinitionByName = this.Quest.QuestDefinition.GetStepDefinitionByName(queststep.Name);
			// Only available choices are counted, and at most three are kept; for example, five
			// available choices give three rows.
			this.numberOfChoices = Math.Min(queststep.AvailableChoiceCount, 3);
			QuestStepChoiceItemDefinition[] choiceItems = new QuestStepChoiceItemDefinition[this.numberOfChoices];
			

			// begin walks the step's choice slots in order and index counts the available ones
			// copied so far; the walk stops once numberOfChoices items are filled. Example:
			// availability [false, true, true] with two available choices puts definitions 1 and 2
			// in rows 0 and 1.
			for (int index = 0, begin = 0; begin <= queststep.ChoicesAvailability.Length && index < this.numberOfChoices; begin++)
			{
				if ( queststep.ChoicesAvailability[begin] )
				{
					choiceItems[index] = stepDefinitionByName.Choice.ChoiceItems[begin];
					index++;
				}
			}

			// The rows are reserved before they are filled; RefreshChildrenArray then calls
			// BindEventChoiceItem for each definition.
			this.ChoiceTable.ReserveChildren(this.numberOfChoices, this.EventChoiceItemPrefab, "Item");
			this.ChoiceTable.RefreshChildrenArray<QuestStepChoiceItemDefinition>(choiceItems, new AgeTransform.RefreshTableItem<QuestStepChoiceItemDefinition>(this.BindEventChoiceItem));
			
			// Only the rows that are visible after the refresh are animated in.
			for (int index = 0; index < ChoiceTable.Children.Count; index++)
			{
				AgeTransform ageTransform = ChoiceTable.Children[index];
				if (ageTransform.Visible)
				{
					EventChoiceItem component = ageTransform.GetComponent<EventChoiceItem>();
					component.ShowAndFade();
				}
			}
		}
		else
		{
			// This branch takes the shown choice from the first step's ChosenObjectiveSetIndex,
			// not from the current step's.
			QuestStep firstStep = this.Quest.ReadOnlySteps[0];
			QuestStepDefinition firstStepDefinition = this.Quest.QuestDefinition.GetStepDefinitionByName(firstStep.Name);
			if (this.Quest.GetCurrentStep().ForcedChoice)
			{
				// Tooltip key taken from the current step's GUI element at the first step's chosen
				// index; it is null when that element is missing.
				string name = this.GuiQuest.CurrentStepGuiElement == null ? null : this.GuiQuest.CurrentStepGuiElement.ObjectivesSets[firstStep.ChosenObjectiveSetIndex].OnlyChoiceTooltipKey;
				ChoiceTitle.Text = "%NotificationNarrativeEventBegunChoiceForcedTitle";
				ChoiceTitle.AgeTransform.AgeTooltip.Content = Gui.ColorizeText(this.Quest.Localize(name), "#E73C3C#");
			}
			else
			{
				ChoiceTitle.Text = "%NotificationNarrativeEventBegunChoiceSelectedTitle";
			}
		    this.ChoiceTitleGroup.StartAllModifiers(true, false);
			QuestStepChoiceItemDefinition[] chosenChoiceItems = new QuestStepChoiceItemDefinition[1];
			int chosenIndex = firstStep.ChosenObjectiveSetIndex;
			chosenChoiceItems[0] = firstStepDefinition.Choice.ChoiceItems[chosenIndex];
			this.ChoiceTable.ReserveChildren(chosenChoiceItems.Length, this.EventChoiceItemPrefab, "Item");
			this.ChoiceTable.RefreshChildrenArray<QuestStepChoiceItemDefinition>(chosenChoiceItems, new AgeTransform.RefreshTableItem<QuestStepChoiceItemDefinition>(this.BindEventChoiceItem));
			this.ChoiceTable.Children[0].GetComponent<EventChoiceItem>().ShowAndFade();
			
			// Reaching this branch means the quest already holds a choice, so a lagging
			// notification is moved to Chosen.
			if (NotificationNarrativeEventBegun.ChoiceState != NotificationNarrativeEventBegun.ChoiceProcessingState.Chosen)
			{
				Gui.LogWarning("Quest and NotificationNarrativeEventBegun somehow out of sync. It seems the choice has been transfered to the quest but not to the Notification. Network error?");
				NotificationNarrativeEventBegun.ChoiceState = NotificationNarrativeEventBegun.ChoiceProcessingState.Chosen;
			}
		}
		RefreshButtons();
	}
	#endregion

    
    #region Internal
	private void RefreshButtons()
	{
		// Validate is shown only while the quest is in choice and the notification has a choice;
		// Dismiss is shown whenever Validate is not.
		ValidateButton.Visible = Quest.IsInChoice() && NotificationNarrativeEventBegun.HasChoice;
		ValidateButton.Enable = currentChosenObjectiveSetIndex >= 0;
		DismissButton.Visible = !ValidateButton.Visible;
		DismissButton.Enable = true;
	}

	/// Valide le choix actuellement sélectionné si il en existe un de valide
	private void ValidateCurrentChoice()
	{
		if (currentChosenObjectiveSetIndex >= 0)
		{
			QuestStep currentStep = Quest.GetCurrentStep();
			// Uses the player empire's index, while the validate order in OnTicketRaised uses the
			// notification's empire.
			OrderPrepareQuestChoice order = new OrderPrepareQuestChoice(Gui.PlayerEmpire.Index, Quest, currentStep.Name, currentChosenObjectiveSetIndex);
			Ticket ticket;
			Gui.GetActivePlayerController().PostOrder(order, out ticket, OnTicketRaised);
			// ChoiceSelected marks the wait for the prepare result, and disabling the button keeps
			// the order from being posted twice.
			NotificationNarrativeEventBegun.ChoiceState = NotificationNarrativeEventBegun.ChoiceProcessingState.ChoiceSelected;
			ValidateButton.Enable = false;
		}
	}
	#endregion
    
    #region Events
	/// <summary>
	/// Binds a row to the objective set that the choice definition names. The last argument is the
	/// title group's first modifier duration plus its start delay. The row's toggle starts on only
	/// when its objective set is the one picked.
	/// </summary>
	private void BindEventChoiceItem(AgeTransform tableItem, QuestStepChoiceItemDefinition choiceItemDefinition, int index)
	{
	    EventChoiceItem component = tableItem.GetComponent<EventChoiceItem>();
		QuestStep currentStep = this.Quest.GetCurrentStep();
		QuestObjectiveSet objectiveSet = currentStep.ObjectiveSets[choiceItemDefinition.ObjectiveSetIndex];
		Gui.AssertNotNull(currentStep);
		component.Bind(this.Quest, currentStep, objectiveSet, base.gameObject, index, this.Quest.IsInChoice() ? numberOfChoices : 1, this.ChoiceTitleGroup.AgeFirstModifierSet.ModifierItems[0].Duration + this.ChoiceTitleGroup.AgeFirstModifierSet.ModifierItems[0].StartDelay);
		component.Toggle.State = (this.currentChosenObjectiveSetIndex == component.ObjectiveSet.Index);
	}

	/// <summary>
	/// Row binder for the no-choice layout. It uses the step's first objective set and a count of
	/// 1, and it always turns the toggle on.
	/// </summary>
	private void BindEventSingleItem(AgeTransform tableItem, QuestStep step, int index)
	{
	    EventChoiceItem component = tableItem.GetComponent<EventChoiceItem>();
		Gui.AssertNotNull(step);
		component.Bind(this.Quest, step, step.ObjectiveSets[0], base.gameObject, index, 1, this.ChoiceTitleGroup.AgeFirstModifierSet.ModifierItems[0].Duration + this.ChoiceTitleGroup.AgeFirstModifierSet.ModifierItems[0].StartDelay);
		component.Toggle.State = true;
	    }

	/// <summary>
	/// Handles a picked row. While a choice is open, the picked row becomes the only toggled one
	/// and its objective set index is stored. Otherwise every visible row's toggle is set back on.
	/// </summary>
	private void OnChoiceSelected(EventChoiceItem choiceItem)
	{
		if (NotificationNarrativeEventBegun.HasChoice && Quest.IsInChoice())
		{
		    /// Mets à jour l'affichage du choix visuel et met à jour les variable pour le nouvel index de choix séléctionné
			for (int index = 0; index < ChoiceTable.Children.Count; index++)
			{
				AgeTransform ageTransform = ChoiceTable.Children[index];
				if (ageTransform.Visible)
				{
					EventChoiceItem component = ageTransform.GetComponent<EventChoiceItem>();
					if (choiceItem == component)
					{
						currentChosenObjectiveSetIndex = component.ObjectiveSet.Index;
						component.Toggle.State = true;
					}
					else
					{
						component.Toggle.State = false;
					}
				}
			}
			RefreshButtons();
		}
		else
		{
			for (int index = 0; index < this.ChoiceTable.Children.Count; index++)
			{
				AgeTransform ageTransform = this.ChoiceTable.Children[index];
				if (ageTransform.Visible)
				{
					EventChoiceItem component = ageTransform.GetComponent<EventChoiceItem>();
					component.Toggle.State = true;
				}
			}
		}
	}

	private void OnValidateCb(GameObject obj = null)
	{
		ValidateCurrentChoice();
	}

	/// <summary>
	/// A double click selects and validates in one step, but only while the choice is open.
	/// </summary>
	private void OnChoiceDoubleClick(EventChoiceItem choiceItem)
	{
		if (NotificationNarrativeEventBegun.HasChoice && Quest.IsInChoice())
		{
			OnChoiceSelected(choiceItem);
			ValidateCurrentChoice();
		}
	}
	#endregion
}
