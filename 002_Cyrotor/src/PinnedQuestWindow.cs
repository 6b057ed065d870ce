/*
 * Shows the player's active quest in a pinned panel. The DepartmentOfInternalAffairs setter moves
 * the quest journal handlers from the previous department to the new one. Changing the player
 * empire unbinds the old department and binds the new one. Journal events then call
 * UpdateDisplayedQuest, which shows, swaps or hides the panel. A quest is shown only while no game
 * screen is open.
 */
using System.ComponentModel;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;

public class PinnedQuestWindow : GuiWindow
{
	public Empire PlayerEmpire { get; private set; }

	public DepartmentOfInternalAffairs DepartmentOfInternalAffairs
	{
		get
		{
			return this.privateDepartmentOfInternalAffairs;
		}
		set
		{
			// The three journal handlers are removed before replacing the department, so an old
			// journal never calls this window.
			if (this.privateDepartmentOfInternalAffairs != null)
			{
				this.privateDepartmentOfInternalAffairs.QuestJournal.ActiveQuestChange -= this.QuestJournal_ActiveQuestChange;
				this.privateDepartmentOfInternalAffairs.QuestJournal.JournalChange -= this.QuestJournal_JournalChange;
				this.privateDepartmentOfInternalAffairs.QuestJournal.QuestVisibilityChange -= this.QuestJournal_QuestVisibilityChange;
			}
			this.privateDepartmentOfInternalAffairs = value;
			if (this.privateDepartmentOfInternalAffairs != null)
			{
				this.privateDepartmentOfInternalAffairs.QuestJournal.ActiveQuestChange += this.QuestJournal_ActiveQuestChange;
				this.privateDepartmentOfInternalAffairs.QuestJournal.JournalChange += this.QuestJournal_JournalChange;
				this.privateDepartmentOfInternalAffairs.QuestJournal.QuestVisibilityChange += this.QuestJournal_QuestVisibilityChange;
			}
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// The panel is hidden instantly first, so UpdateDisplayedQuest starts from a hidden panel
		// and shows the active quest again.
		this.PinnedQuestPanel.Hide(true);
		this.UpdateDisplayedQuest();
		this.Dirty = true;
	}

	protected override void OnEndHide()
	{
		this.UpdateDisplayedQuest();
		base.OnEndHide();
	}

	private void BindPlayerEmpire()
	{
		// Assumes PlayerEmpire is set. OnPlayerEmpireChanged calls this only for a non-null
		// empire.
		this.DepartmentOfInternalAffairs = this.PlayerEmpire.GetAgency<DepartmentOfInternalAffairs>();
	}

	private void UnbindPlayerEmpire()
	{
		this.DepartmentOfInternalAffairs = null;
	}

	private void UpdateDisplayedQuest()
	{
		if (this.DepartmentOfInternalAffairs != null)
		{
			Quest activeQuest = this.DepartmentOfInternalAffairs.QuestJournal.ActiveQuest;
			if (activeQuest != null && !Gui.GuiGameWindowService.IsAnyScreenVisible)
			{
				// The panel is only rebuilt when the active quest changes. It is hidden instantly,
				// reassigned, then shown with animation.
				if (this.PinnedQuestPanel.PinnedQuest != activeQuest)
				{
					this.PinnedQuestPanel.Hide(true);
					this.PinnedQuestPanel.PinnedQuest = this.DepartmentOfInternalAffairs.QuestJournal.ActiveQuest;
					this.PinnedQuestPanel.Show(false);
					return;
				}
			}
			else if (this.PinnedQuestPanel.Visible)
			{
				this.PinnedQuestPanel.Hide(true);
			}
		}
	}

	private void OnUnpinQuestCb()
	{
		// Clearing the active quest unpins it in the journal. The panel is then hidden with
		// animation.
		this.privateDepartmentOfInternalAffairs.QuestJournal.ActiveQuest = null;
		this.PinnedQuestPanel.Hide(false);
	}

	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		// The old empire's department is unbound before switching. A null empire leaves nothing
		// bound.
		if (this.PlayerEmpire != null)
		{
			this.UnbindPlayerEmpire();
		}
		this.PlayerEmpire = playerEmpire;
		if (this.PlayerEmpire != null)
		{
			this.BindPlayerEmpire();
			this.Dirty = true;
		}
	}

	private void QuestJournal_ActiveQuestChange(object sender, QuestJournalChangeEventArgs e)
	{
		this.UpdateDisplayedQuest();
	}

	private void QuestJournal_JournalChange(object sender, QuestJournalChangeEventArgs e)
	{
		// Journal and visibility changes only matter for tutorial quests. Active-quest changes
		// always trigger an update.
		if (e.Quest.QuestDefinition is TutorialDefinition)
		{
			this.UpdateDisplayedQuest();
		}
	}

	private void QuestJournal_QuestVisibilityChange(object sender, QuestJournalChangeEventArgs e)
	{
		if (e.Quest.QuestDefinition is TutorialDefinition)
		{
			this.UpdateDisplayedQuest();
		}
	}

	private void DepartmentOfLabour_EntityActionsChanged(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
	{
		this.Dirty = true;
	}

	public PinnedQuestPanel PinnedQuestPanel;

	private DepartmentOfInternalAffairs privateDepartmentOfInternalAffairs;
}
