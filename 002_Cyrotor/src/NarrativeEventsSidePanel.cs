/*
 * Shows the narrative events that the inspected empire is currently involved in, as a scrolling
 * table of ActiveEventItem rows or as a "none" group when there are none. BindInspectedEmpire
 * fetches the quest repository service and the empire's quest journal and subscribes to their
 * change events. Refresh rebuilds the event list and subscribes to each listed quest's log. Every
 * event handler, and OnBeginShow, only sets Dirty. UnbindInspectedEmpire drops all subscriptions
 * by assigning null and unbinds the rows.
 */
using System;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class NarrativeEventsSidePanel : SidePanel
{
	public Empire InspectedEmpire { get; private set; }

	/// <summary>
	/// The setter moves the QuestEffectsChanged subscription from the old service to the new one,
	/// so no previous service keeps calling this panel. Assigning null only detaches, which is what
	/// UnbindInspectedEmpire uses.
	/// </summary>
	private IQuestRepositoryService QuestRepositoryService
	{
		get
		{
			return this.questRepositoryService;
		}
		set
		{
			if (this.questRepositoryService != null)
			{
				this.questRepositoryService.QuestEffectsChanged -= new EventHandler(this.IQuestRepositoryService_EffectsChanged);
			}
			this.questRepositoryService = value;
			if (this.questRepositoryService != null)
			{
				this.questRepositoryService.QuestEffectsChanged += new EventHandler(this.IQuestRepositoryService_EffectsChanged);
			}
		}
	}

	private QuestJournal QuestJournal
	{
		get
		{
			return this.questJournal;
		}
		set
		{
			if (this.questJournal != null)
			{
				this.questJournal.JournalChange -= new EventHandler<QuestJournalChangeEventArgs>(this.QuestJournal_JournalChange);
			}
			this.questJournal = value;
			if (this.questJournal != null)
			{
				this.questJournal.JournalChange += new EventHandler<QuestJournalChangeEventArgs>(this.QuestJournal_JournalChange);
			}
		}
	}

	/// <summary>
	/// The setter detaches Quest_LogChanged from every quest in the old array before storing the
	/// new one, then attaches it to each new quest. Because Refresh reassigns this on every call,
	/// only the quests currently listed are watched. Null or empty arrays are skipped on both
	/// sides.
	/// </summary>
	private Quest[] CurrentEvents
	{
		get
		{
			return this.currentEvents;
		}
		set
		{
			if (this.currentEvents != null && this.currentEvents.Length > 0)
			{
				for (int i = 0; i < this.currentEvents.Length; i++)
				{
					Quest quest = this.CurrentEvents[i];
					quest.LogChanged -= new Quest.OnQuestLogChangedDelegate(this.Quest_LogChanged);
				}
			}
			this.currentEvents = value;
			if (this.currentEvents != null && this.currentEvents.Length > 0)
			{
				for (int j = 0; j < this.currentEvents.Length; j++)
				{
					Quest quest = this.CurrentEvents[j];
					quest.LogChanged += new Quest.OnQuestLogChangedDelegate(this.Quest_LogChanged);
				}
			}
		}
	}

	public void BindInspectedEmpire(Empire empire)
	{
		this.InspectedEmpire = empire;
		this.QuestRepositoryService = Services.GetService<IQuestRepositoryService>();
		// If the empire has no DepartmentOfInternalAffairs, QuestJournal keeps whatever value it
		// held before.
		DepartmentOfInternalAffairs agency = empire.GetAgency<DepartmentOfInternalAffairs>();
		if (agency != null)
		{
			this.QuestJournal = agency.QuestJournal;
		}
		this.Dirty = true;
	}

	public void UnbindInspectedEmpire()
	{
		this.QuestRepositoryService = null;
		this.InspectedEmpire = null;
		this.QuestJournal = null;
		this.CurrentEvents = null;
		// Rows are unbound after the subscriptions above are released.
		foreach (ActiveEventItem component in this.ActiveEventsTable.GetChildren<ActiveEventItem>(true))
		{
			component.Unbind();
		}
		this.Dirty = true;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.Dirty = true;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// With no empire bound, the table and the height are left as they were.
		if (this.InspectedEmpire == null)
		{
			return;
		}
		// An event is kept if it is waiting on a choice, or if it has ongoing actions and its
		// definition is not hidden. A hidden event still shows while it is in a choice.
		this.CurrentEvents = (from quest in this.QuestRepositoryService.GetCurrentEvents(this.InspectedEmpire.Index)
		where quest.IsInChoice() || (quest.HasAnyOngoingActions() && !quest.QuestDefinition.Hidden)
		select quest).ToArray<Quest>();
		if (this.CurrentEvents != null && this.CurrentEvents.Length > 0)
		{
			this.NoActiveEventsGroup.Visible = false;
			this.ActiveEventsScrollView.AgeTransform.Visible = true;
			this.ActiveEventsTable.ReserveChildren(this.CurrentEvents.Length, this.ActiveEventItemPrefab, "ActiveEvent");
			this.ActiveEventsTable.RefreshChildrenArray<Quest>(this.CurrentEvents, new AgeTransform.RefreshTableItem<Quest>(this.BindActiveEventItem));
			this.ActiveEventsTable.ArrangeChildren(false);
			// The scroll view grows with the table up to a scaled cap minus its own Y offset. For
			// example, MaxHeight 512 at upscale 1.5 with Y 40 gives a cap of 728. A 300-high table
			// yields 300, and a 900-high table yields 728.
			this.ActiveEventsScrollView.AgeTransform.Height = Mathf.Min(this.MaxHeight * AgeUtils.CurrentUpscaleFactor() - this.ActiveEventsScrollView.AgeTransform.Y, this.ActiveEventsTable.Height);
		}
		else
		{
			this.NoActiveEventsGroup.Visible = true;
			this.ActiveEventsScrollView.AgeTransform.Visible = false;
		}
		this.ContentGroup.ArrangeChildren(false);
		base.AgeTransform.Height = this.ContentGroup.Height;
	}

	private void BindActiveEventItem(AgeTransform item, Quest quest, int index)
	{
		ActiveEventItem component = item.GetComponent<ActiveEventItem>();
		QuestStep currentStep = quest.GetCurrentStep();
		QuestObjectiveSet ownObjectiveSet = currentStep.GetOwnObjectiveSet();
		component.Bind(quest, currentStep, ownObjectiveSet);
	}

	private void QuestJournal_JournalChange(object sender, QuestJournalChangeEventArgs e)
	{
		// Dirty is set only for narrative-event journal changes that belong to the inspected
		// empire and whose definition is hidden.
		if (this.InspectedEmpire != null && 
          e.Quest.Category == QuestDefinition.CategoryNarrativeEvent && 
          e.Quest.EmpireIndex == this.InspectedEmpire.Index && 
          e.Quest.QuestDefinition.Hidden)
		{
			this.Dirty = true;
		}
	}

	private void Quest_LogChanged(Quest quest)
	{
		this.Dirty = true;
	}

	private void IQuestRepositoryService_EffectsChanged(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	public AgeTransform NoActiveEventsGroup;

	public Transform ActiveEventItemPrefab;

	public AgeControlScrollView ActiveEventsScrollView;

	public AgeTransform ActiveEventsTable;

	private IQuestRepositoryService questRepositoryService;

	private QuestJournal questJournal;

	private Quest[] currentEvents;

	/// <summary>
	/// Unscaled upper bound for the scroll view height. It is multiplied by the upscale factor in
	/// Refresh.
	/// </summary>
	public float MaxHeight = 512f;
}
