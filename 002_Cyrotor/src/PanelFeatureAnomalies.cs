/*
 * Lists the target's anomalies as a table with one prefab row per anomaly, each titled and tinted
 * from its definition. Bind copies the provider's anomalies into a list field that is reused
 * between binds. It then reserves that many table children and has RefreshAnomalyLine fill each
 * row before the table and panel are laid out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelFeatureAnomalies : GuiPanelFeature
{
	public Transform AnomalyPrefab;

	public AgeTransform TitleLabel;

	public AgeTransform AnomaliesTable;

	private List<Anomaly> anomalies = new List<Anomaly>();

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IAnomaliesProvider anomaliesProvider = this.target as IAnomaliesProvider;
		if (anomaliesProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IAnomaliesProvider.", new object[]
			{
				this.target
			});
			return;
		}
		// Cleared before refilling so anomalies from a previous bind do not linger in the reused
		// list.
		this.anomalies.Clear();
		this.anomalies.AddRange(anomaliesProvider.GetAnomalies());
		this.AnomaliesTable.ReserveChildren(this.anomalies.Count, this.AnomalyPrefab, "Item");
		this.AnomaliesTable.RefreshChildrenIList(this.anomalies, new AgeTransform.RefreshTableItem<Anomaly>(this.RefreshAnomalyLine));
		this.AnomaliesTable.ArrangeChildren(false);
		base.AgeTransform.FitToLastVisibleChildVertically();
		base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, minimumHeight);
		// Visibility is decided only after layout, so an empty list still runs the sizing steps
		// and then hides the panel.
		base.AgeTransform.Visible = (this.anomalies.Count > 0);
	}

	/// <summary>
	/// Row callback for RefreshChildrenIList; each row item must carry an AnomalyLine component,
	/// which the assert checks.
	/// </summary>
	private void RefreshAnomalyLine(AgeTransform tableItem, Anomaly anomaly, int index)
	{
		AnomalyLine component = tableItem.GetComponent<AnomalyLine>();
		Gui.AssertNotNull(component);
		GuiAnomaly guiAnomaly = new GuiAnomaly(anomaly.AnomalyDefinition);
		component.Title.Text = guiAnomaly.Title;
		component.Title.TintColor = guiAnomaly.Color;
	}
}
