/*
 * Summarizes an empire's quest journal as counts of in-progress, completed and failed quests and a
 * two-segment ring gauge. BindInspectedEmpire takes the journal from the empire's
 * DepartmentOfInternalAffairs. Binding, unbinding and showing the panel all set Dirty. Refresh
 * hides the panel while no journal is available.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

using UnityEngine;

public class QuestReportSidePanel: SidePanel
{
	#region Fields
	public AgePrimitiveLabel CurrentQuestNumberLabel;

	public AgePrimitiveLabel CompletedQuestNumberLabel;

	public AgePrimitiveLabel FailedQuestNumberLabel;

	public AgePrimitiveLabel AllQuestNumberLabel;

	public AgePrimitiveArc CompletedGauge;

	public AgePrimitiveArc FailedGauge;
	#endregion Fields

	#region Properties

	public Empire InspectedEmpire { get; private set; }

	public QuestJournal QuestJournal { get; set; }
	#endregion Properties

	#region Methods

	public void BindInspectedEmpire(Empire empire)
	{
		InspectedEmpire = empire;
		DepartmentOfInternalAffairs doia;
		doia = empire.GetAgency<DepartmentOfInternalAffairs>();
		// The journal is reset first, so an empire without this agency leaves none behind from a
		// previously bound empire.
		QuestJournal = null;
		if (doia != null)
		{
			QuestJournal = doia.QuestJournal;
		}
		Dirty = true;
	}

	public void UnbindInspectedEmpire()
	{
		InspectedEmpire = null;
		QuestJournal = null;
		Dirty = true;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		Dirty = true;
	}

	protected override void Refresh()
	{
		int currentQuestCount;
		int completedQuestCount;
		int failedQuestCount;
		int totalQuestCount;
		float completedPercent;
		float failedPercent;

		base.Refresh();
		if (QuestJournal != null)
		{
			Visible = true;
			currentQuestCount = QuestJournal.GetQuestCount(QuestState.InProgress, true, true);
			completedQuestCount = QuestJournal.GetQuestCount(QuestState.Completed, true, true);
			failedQuestCount = QuestJournal.GetQuestCount(QuestState.Failed, true, true);
			// The total is the sum of only these three states, so each gauge angle is a share of
			// them.
			totalQuestCount = currentQuestCount + completedQuestCount + failedQuestCount;
			CurrentQuestNumberLabel.Text = currentQuestCount.ToString();
			CompletedQuestNumberLabel.Text = completedQuestCount.ToString();
			FailedQuestNumberLabel.Text = failedQuestCount.ToString();
			AllQuestNumberLabel.Text = totalQuestCount.ToString();
			if (totalQuestCount > 0)
			{
				// Example: 2 completed, 1 failed and 1 in progress give a total of 4. Completed is
				// 50%, so that arc spans 0 to 180 degrees. Failed is 25%, so that arc spans 180 to
				// 270 degrees. A segment under 1% is hidden and its angles zeroed.
				completedPercent = 100f * completedQuestCount / totalQuestCount;
				if (completedPercent >= 1)
				{
					CompletedGauge.AgeTransform.Visible = true;
					CompletedGauge.MinAngle = 0;
					CompletedGauge.MaxAngle = CompletedGauge.MinAngle + ((completedPercent / 100) * 360);
				}
				else
				{
					CompletedGauge.AgeTransform.Visible = false;
					CompletedGauge.MinAngle = CompletedGauge.MaxAngle = 0;
				}
				failedPercent = 100f * failedQuestCount / totalQuestCount;
				if (failedPercent >= 1)
				{
					FailedGauge.AgeTransform.Visible = true;
					// The failed arc starts where the completed arc ends. When the completed arc
					// is hidden its MaxAngle was zeroed, so the failed arc starts at 0.
					FailedGauge.MinAngle = CompletedGauge.MaxAngle;
					FailedGauge.MaxAngle = FailedGauge.MinAngle + ((failedPercent / 100) * 360);
				}
				else
				{
					FailedGauge.AgeTransform.Visible = false;
					FailedGauge.MinAngle = FailedGauge.MaxAngle = 0;
				}
			}
			else
			{
				CompletedGauge.AgeTransform.Visible = false;
				FailedGauge.AgeTransform.Visible = false;
			}
		}
		else
		{
			Visible = false;
		}
	}
	#endregion Methods
}
