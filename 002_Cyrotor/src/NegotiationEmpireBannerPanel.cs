/*
 * Shows the banner for one empire in a negotiation: its color, its leader and faction title
 * relative to the player, its alliance name, its empire-point stock, and its attitude toward the
 * player with a tooltip. Refresh reads GuiEmpire without a check, so it depends on Bind having
 * run. GradientBackground, InfluenceStockLabel and AttitudeLabel are optional and skipped when
 * unassigned.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class NegotiationEmpireBannerPanel : GuiPanel
{
	public Transform ReputationBadgeItemPrefab;

	public AgePrimitiveImage GradientBackground;

	public AgePrimitiveLabel EmpireTitleLabel;

	public AgePrimitiveLabel AllianceNameLabel;

	public AgePrimitiveLabel InfluenceStockLabel;

	public AgeTransform ReputationBadgesTable;

	public AgePrimitiveLabel AttitudeLabel;

	public GuiEmpire GuiEmpire { get; private set; }

	public void Bind(GuiEmpire guiEmpire)
	{
		GuiEmpire = guiEmpire;
		Show();
	}

	/// <summary>
	/// Clears the empire but does not hide the panel.
	/// </summary>
	public void Unbind()
	{
		GuiEmpire = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (GradientBackground != null)
		{
			GradientBackground.TintColor = GuiEmpire.Color;
		}
		EmpireTitleLabel.Text = GuiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, false, false);
		// The alliance label is hidden, not emptied, when the empire has no alliance.
		if (GuiEmpire.Alliance != null)
		{
			AllianceNameLabel.Visible = true;
			AllianceNameLabel.Text = GuiEmpire.Alliance.LocalizedName;
		}
		else
		{
			AllianceNameLabel.Visible = false;
		}
		if (InfluenceStockLabel != null)
		{
			float empirePointStock = GuiEmpire.Empire.GetPropertyValue(SimulationProperties.Empire.EmpireEmpirePointStock);
			InfluenceStockLabel.Text = Gui.FormatAmount(empirePointStock, true, false, false) + " " + Gui.GetSymbolString("EmpirePoint");
		}
		if (AttitudeLabel != null)
		{
			AttitudeLabel.Text = GuiEmpire.GetLocalizedAttitudeNameWith(Gui.PlayerEmpire);
            // Each attitude annotation goes on its own tooltip line.
            AttitudeLabel.AgeTransform.AgeTooltip.Content = string.Join("\n", GuiEmpire.GetLocalizedAttitudeAnnotationsWith(Gui.PlayerEmpire));
		}
	}
}
