/*
 * Lists the flotillas of one battle side in a table under a garrison title and a total of command
 * points. Bind appends the given garrisons to the panel's list and stores the flotilla list and
 * the opposing empire. Showing the panel runs Refresh at once, which sizes the table to the
 * flotilla count and binds one line per flotilla. Unbind detaches the lines and clears the
 * garrisons, so it must run before the panel is bound to another battle.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class BattleFlotillasPanel : GuiPanel
{
	public Transform FlotillaLinePrefab;

	public AgeTransform FlotillaLinesTable;

	public AgePrimitiveLabel GarrisonTitle;

	public AgePrimitiveLabel CommandPointsLabel;

	protected List<GuiBattleGarrison> privateGuiBattleGarrisons = new List<GuiBattleGarrison>();

	public List<GuiFlotilla> GuiFlotillas { get; private set; }

	private Empire OtherEmpire { get; set; }

	public void Bind(List<GuiBattleGarrison> guiBattleGarrisons, List<GuiFlotilla> guiFlotillas, GameObject client, Empire otherEmpire)
	{
		// Garrisons are appended, not replaced, so a second Bind without Unbind merges both sets
		// into the title count.
		for (int i = 0; i < guiBattleGarrisons.Count; i++)
		{
			privateGuiBattleGarrisons.Add(guiBattleGarrisons[i]);
		}
		GuiFlotillas = guiFlotillas;
		OtherEmpire = otherEmpire;
	}

	public void Unbind()
	{
		foreach (FlotillaLine item in FlotillaLinesTable.GetChildren<FlotillaLine>())
		{
			item.Unbind();
		}
		privateGuiBattleGarrisons.Clear();
		OtherEmpire = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		RefreshNow();
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (privateGuiBattleGarrisons.Count > 0)
		{
			GarrisonTitle.Text = privateGuiBattleGarrisons[0].Title;
			// With more than one garrison, the first garrison's title gets a localized "merged
			// fleets" suffix.
			if (privateGuiBattleGarrisons.Count > 1)
			{
				AgePrimitiveLabel garrisonTitle = GarrisonTitle;
				garrisonTitle.Text = garrisonTitle.Text + " (" + Gui.Localize("%NotificationBattleSetupMergedFleetsTitle") + ")";
			}
		}
		else
		{
			GarrisonTitle.Text = string.Empty;
		}
		// Sums CommandPoints across the bound flotillas, so GuiFlotillas must have been set by
		// Bind before the panel is shown.
		CommandPointsLabel.Text = GuiFlotillas.Sum((GuiFlotilla guiFlotilla) => guiFlotilla.CommandPoints).ToString();
		// The table is first reserved to the flotilla count. Each child is then bound to its
		// flotilla in list order, the children are arranged, and the panel's height is fitted to
		// the last visible row.
		FlotillaLinesTable.ReserveChildren(GuiFlotillas.Count, FlotillaLinePrefab, "FlotillaLine");
		FlotillaLinesTable.RefreshChildrenIList(GuiFlotillas, BindFlotillaLine);
		FlotillaLinesTable.ArrangeChildren();
		base.AgeTransform.FitToLastVisibleChildVertically();
	}

	private void BindFlotillaLine(AgeTransform tableItem, GuiFlotilla guiFlotilla, int index)
	{
		FlotillaLine component = tableItem.GetComponent<FlotillaLine>();
		if (component != null)
		{
			component.Bind(guiFlotilla, OtherEmpire);
		}
	}
}
