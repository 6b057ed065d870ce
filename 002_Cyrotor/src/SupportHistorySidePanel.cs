/*
 * Plots each non-neutral politics' share of political support across the senate's recorded
 * history, with one curve per politics. Bind only stores the senate. The end-turn service is
 * subscribed only while the panel is shown, and any client state change marks it dirty. Refresh
 * rebuilds a list of politics names and one share series per name, then binds one curve item for
 * each name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class SupportHistorySidePanel : SidePanel
{
	public Senate Senate { get; private set; }

	private IEndTurnService EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		set
		{
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	public void Bind(Senate senate)
	{
		this.Senate = senate;
	}

	public void Unbind()
	{
		foreach (SupportHistoryCurve curve in this.SupportHistoryContainer.GetChildren<SupportHistoryCurve>(true))
		{
			curve.Unbind();
		}
		this.Senate = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// The end-turn subscription only lasts from show to hide, so a hidden panel is not marked
		// dirty by turn changes.
		this.EndTurnService = Services.GetService<IEndTurnService>();
	}

	protected override void OnBeginHide(bool instant)
	{
		this.EndTurnService = null;
		base.OnBeginHide(instant);
	}

	protected override void Refresh()
	{
		base.Refresh();
		ReadOnlyCollection<PoliticalSupportHistoryRecord> records = this.Senate.PoliticalSupportHistory.Records;
		// Zero or one record shows the placeholder label and image instead of curves.
		if (records.Count <= 1)
		{
			this.SupportHistoryContainer.Visible = false;
			this.InsufficientDataLabel.Visible = true;
			this.InsufficientDataImage.Visible = true;
			Gui.ForceRealTextureSize(this.InsufficientDataImage, true);
			return;
		}
		this.SupportHistoryContainer.Visible = true;
		this.InsufficientDataLabel.Visible = false;
		this.InsufficientDataImage.Visible = false;
		this.turnsBetweenElections = (int)this.Senate.GetPropertyValue(SimulationProperties.Senate.TurnsBetweenElections);
		// The container width is the fraction of an election cycle that the records cover.
		// Example: 5 records with 10 turns between elections sets PercentRight to 50.
		this.SupportHistoryContainer.PercentRight = 100f * (records.Count / (float)this.turnsBetweenElections);
		this.SupportHistoryContainer.ComputeExtents(0f, 0f);
		// The first pass collects each politics name seen in any record, in first-seen order, and
		// skips neutral ones.
		this.supportedPolitics.Clear();
		this.supportHistoryByPolitics.Clear();
		foreach (PoliticalSupportHistoryRecord politicalSupportHistoryRecord in records)
		{
			foreach (KeyValuePair<StaticString, float> supportEntry in politicalSupportHistoryRecord)
			{
				if (!this.supportedPolitics.Contains(supportEntry.Key))
				{
					GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(supportEntry.Key);
					if (!guiPolitics.PoliticsDefinition.IsNeutral)
					{
						this.supportedPolitics.Add(supportEntry.Key);
						this.supportHistoryByPolitics.Add(supportEntry.Key, new List<float>());
					}
				}
			}
		}
		// Second pass: each series gets exactly one value per record, 0 where the politics is
		// absent, so index recordIndex lines up across all series.
		int recordIndex = 0;
		foreach (PoliticalSupportHistoryRecord historyRecord in records)
		{
			float recordTotal = 0f;
			foreach (StaticString politicsName in this.supportedPolitics)
			{
				float support = 0f;
				foreach (KeyValuePair<StaticString, float> entry in historyRecord)
				{
					if (entry.Key == politicsName)
					{
						support = entry.Value;
						break;
					}
				}
				recordTotal += support;
				this.supportHistoryByPolitics[politicsName].Add(support);
			}
			// Each record's values become shares of that record's total; a record whose total is 0
			// keeps its zeros. Example: supports 30 and 10 become 0.75 and 0.25.
			if (recordTotal > 0f)
			{
				foreach (StaticString key in this.supportedPolitics)
				{
					this.supportHistoryByPolitics[key][recordIndex] /= recordTotal;
				}
			}
			recordIndex++;
		}
		this.SupportHistoryContainer.StrictVisibility = true;
		this.SupportHistoryContainer.ReserveChildren(this.supportedPolitics.Count, this.SupportHistoryPrefab, "Item");
		this.SupportHistoryContainer.RefreshChildrenIList<StaticString>(this.supportedPolitics, new AgeTransform.RefreshTableItem<StaticString>(this.RefreshPoliticsSupportHistory));
	}

	private void RefreshPoliticsSupportHistory(AgeTransform item, StaticString politics, int index)
	{
		// Each curve gets a new array of its politics' shares, the panel transform and the
		// election interval used to scale the container.
		item.GetComponent<SupportHistoryCurve>().Bind(Gui.GuiWrapperProviderService.GetGuiPolitics(politics), this.supportHistoryByPolitics[politics].ToArray(), base.AgeTransform, this.turnsBetweenElections);
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		this.Dirty = true;
	}

	public AgeTransform SupportHistoryContainer;

	public Transform SupportHistoryPrefab;

	public AgePrimitiveLabel InsufficientDataLabel;

	public AgePrimitiveImage InsufficientDataImage;

	private IEndTurnService privateEndTurnService;

	private int turnsBetweenElections;

	private List<StaticString> supportedPolitics = new List<StaticString>();

	/// <summary>
	/// Keyed by the names in supportedPolitics; each list holds one share per record.
	/// </summary>
	private Dictionary<StaticString, List<float>> supportHistoryByPolitics = new Dictionary<StaticString, List<float>>();
}
