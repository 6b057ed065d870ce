/*
 * Fills the bailiff report notification with one table row per auction instruction, a count label,
 * and upkeep and gain totals. Refresh binds the rows through BindBailiffReportLine. It then sums
 * the SavedUpkeep and ImmediateGain amounts into dictionaries keyed by each resource's display
 * symbol and joins them into the label text.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using UnityEngine;

public class BailiffReportNotificationWindow : NotificationWindow
{
	public Transform BailiffReportLinePrefab;
	public AgeTransform BailiffReportLinesTable;
	public AgePrimitiveLabel TotalElementsLabel;
	public AgePrimitiveLabel TotalUpkeepLabel;
	public AgePrimitiveLabel TotalGainLabel;

	protected override void Refresh()
	{
		base.Refresh();
		this.NotificationBailiffReport = (this.GuiNotification as NotificationBailiffReport);
		Gui.AssertNotNull(this.NotificationBailiffReport);
		this.BailiffReportLinesTable.ReserveChildren(this.NotificationBailiffReport.Instructions.Count, this.BailiffReportLinePrefab, "BailiffReportLine");
		this.BailiffReportLinesTable.RefreshChildrenIList(this.NotificationBailiffReport.Instructions, new AgeTransform.RefreshTableItem<AuctionInstruction>(this.BindBailiffReportLine));
		this.BailiffReportLinesTable.ArrangeChildren(false);
		this.TotalElementsLabel.Text = Gui.Localize("%NotificationBailiffReportTotalElementsTitle", this.NotificationBailiffReport.Instructions.Count);
		// Keys are symbol strings, not resource names, so resources that share a symbol add into
		// one total.
		Dictionary<string, float> upkeepTotals = new Dictionary<string, float>();
		Dictionary<string, float> gainTotals = new Dictionary<string, float>();
		for (int i = 0; i < this.NotificationBailiffReport.Instructions.Count; i++)
		{
			AuctionInstruction auctionInstruction = this.NotificationBailiffReport.Instructions[i];
			// An instruction with a null array adds nothing to that total.
			if (auctionInstruction.SavedUpkeep != null)
			{
				for (int j = 0; j < auctionInstruction.SavedUpkeep.Length; j++)
				{
					string upkeepSymbol = Gui.GetSymbolString(auctionInstruction.SavedUpkeep[j].ResourceName, true, false);
					// For example, upkeep amounts of 3 and 2 for one resource across two
					// instructions leave that symbol's total at 5.
					if (upkeepTotals.ContainsKey(upkeepSymbol))
					{
						upkeepTotals[upkeepSymbol] += auctionInstruction.SavedUpkeep[j].Amount;
					}
					else
					{
						upkeepTotals[upkeepSymbol] = auctionInstruction.SavedUpkeep[j].Amount;
					}
				}
			}
			if (auctionInstruction.ImmediateGain != null)
			{
				for (int k = 0; k < auctionInstruction.ImmediateGain.Length; k++)
				{
					string gainSymbol = Gui.GetSymbolString(auctionInstruction.ImmediateGain[k].ResourceName, true, false);
					if (gainTotals.ContainsKey(gainSymbol))
					{
						gainTotals[gainSymbol] += auctionInstruction.ImmediateGain[k].Amount;
					}
					else
					{
						gainTotals[gainSymbol] = auctionInstruction.ImmediateGain[k].Amount;
					}
				}
			}
		}
		string upkeepText = string.Empty;
		foreach (KeyValuePair<string, float> upkeepEntry in upkeepTotals)
		{
			// Each entry gets a leading space, so the text starts with one; with no entries the
			// label is empty.
			upkeepText = upkeepText + " " + upkeepEntry.Value.ToString(0, false, false) + upkeepEntry.Key;
		}
		this.TotalUpkeepLabel.Text = upkeepText;
		string gainText = string.Empty;
		foreach (KeyValuePair<string, float> gainEntry in gainTotals)
		{
			gainText = gainText + " " + gainEntry.Value.ToString(0, false, false) + gainEntry.Key;
		}
		this.TotalGainLabel.Text = gainText;
	}

	private void BindBailiffReportLine(AgeTransform tableItem, AuctionInstruction auctionInstruction, int index)
	{
		BailiffReportNotificationLine component = tableItem.GetComponent<BailiffReportNotificationLine>();
		if (component != null)
		{
			// Passes this window's GameObject to the line before refreshing the line's content.
			component.Bind(auctionInstruction, base.gameObject);
			component.RefreshContent();
		}
	}

	private NotificationBailiffReport NotificationBailiffReport { get; set; }
}
