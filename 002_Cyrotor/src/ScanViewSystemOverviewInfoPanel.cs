/*
 * Info panel for the star system selected in the scan view: a name label with an underline, a rank
 * bar graph, the global rank histogram and the FidsiLabelsPanel. Load picks the bar graph's
 * caption group by name and builds a three-point underline. Bind fills the graphs only for the
 * player's own colonies and unbinds them otherwise. Refresh keeps moving the underline's last
 * point onto the system's on-screen position. Unload removes the underline points, so a later Load
 * starts again from three.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class ScanViewSystemOverviewInfoPanel : GuiPanel
{
	public static readonly StaticString BarGraphName = "SystemRank";

	public ScanViewSystemOverviewFidsiLabelsPanel FidsiLabelsPanel;

	public ScanViewSystemEmpireRankBarGraph BarGraph;

	public AgePrimitiveLabel SystemNameLabel;

	public AgePrimitiveCurve NameUnderline;

	public ScanViewSystemGlobalRankHistogram GlobalRankHistogram;

	public AgePrimitiveLabel InformationInaccessibleLabel;

	public void Load(StarSystemOverviewScanViewGuiElement guiElement)
	{
		base.Load();
		this.FidsiLabelsPanel.Load();
		// Stays null when no caption group is named SystemRank, and is passed to BarGraph.Load as
		// is.
		ScanViewCaptionGroupGuiElement barGraphGuiElement = null;
		for (int i = 0; i < guiElement.ScanViewCaptionGroupGuiElements.Length; i++)
		{
			ScanViewCaptionGroupGuiElement scanViewCaptionGroupGuiElement = guiElement.ScanViewCaptionGroupGuiElements[i];
			if (scanViewCaptionGroupGuiElement.Name == ScanViewSystemOverviewInfoPanel.BarGraphName)
			{
				barGraphGuiElement = scanViewCaptionGroupGuiElement;
				break;
			}
		}
		this.BarGraph.Load(barGraphGuiElement, guiElement.EmpireRankingProperties);
		// The points go in a fixed order: the label's bottom-right corner, then the left edge at
		// the same height, then a placeholder. Refresh moves only the point at PointCount - 1, so
		// the placeholder must be added last.
		AgePrimitiveCurve.CurvePoint point = default(AgePrimitiveCurve.CurvePoint);
		point.Position = new Vector2(this.SystemNameLabel.AgeTransform.X + this.SystemNameLabel.AgeTransform.Width, this.SystemNameLabel.AgeTransform.Y + this.SystemNameLabel.AgeTransform.Height);
		AgePrimitiveCurve.CurvePoint leftEdgePoint = default(AgePrimitiveCurve.CurvePoint);
		leftEdgePoint.Position = new Vector2(0f, this.SystemNameLabel.AgeTransform.Y + this.SystemNameLabel.AgeTransform.Height);
		this.NameUnderline.AddPoint(point);
		this.NameUnderline.AddPoint(leftEdgePoint);
		this.NameUnderline.AddPoint(default(AgePrimitiveCurve.CurvePoint));
	}

	public override void Unload()
	{
		this.NameUnderline.RemovePointRange(0, this.NameUnderline.PointCount);
		this.BarGraph.Unload();
		this.FidsiLabelsPanel.Unload();
		base.Unload();
	}

	public void Bind(IColonizedStarSystemRepositoryService colonizedStarSystemRepository, ColonizedStarSystem colonizedStarSystem)
	{
		this.SystemNameLabel.Text = colonizedStarSystem.LocalizedName;
		this.NameUnderline.AgeTransform.Visible = true;
		// Graphs are shown only for the player's own systems in the Colony state. Any other
		// system, including a player system in another state, has all three unbound.
		if (colonizedStarSystem.Empire == Gui.PlayerEmpire && colonizedStarSystem.State == StarSystemState.Colony)
		{
			this.BarGraph.Bind(colonizedStarSystemRepository, colonizedStarSystem);
			this.GlobalRankHistogram.Bind(colonizedStarSystem);
			this.FidsiLabelsPanel.BindStarSystem(colonizedStarSystem);
		}
		else
		{
			this.BarGraph.Unbind();
			this.GlobalRankHistogram.Unbind();
			this.FidsiLabelsPanel.UnbindStarSystem();
		}
		// The inaccessible notice depends only on ownership. A player-owned system that is not a
		// colony therefore shows neither the graphs nor the notice.
		this.InformationInaccessibleLabel.Visible = (colonizedStarSystem.Empire != Gui.PlayerEmpire);
		base.Show();
	}

	public void Unbind()
	{
		base.Hide();
		this.NameUnderline.AgeTransform.Visible = false;
		this.FidsiLabelsPanel.UnbindStarSystem();
		this.BarGraph.Unbind();
		this.GlobalRankHistogram.Unbind();
	}

	public void Refresh(ColonizedStarSystem colonizedStarSystem)
	{
		// Screen-space y counts up from the bottom, so it is flipped with Screen.height (for
		// example, 200 becomes 880 on a 1080-pixel screen). Subtracting the panel's offset then
		// gives panel-local coordinates.
		Vector2 position = Gui.GetCamera().WorldToScreenPoint(colonizedStarSystem.GalaxyPosition);
		position.y = Screen.height - position.y;
		position.x -= base.AgeTransform.X;
		position.y -= base.AgeTransform.Y;
		this.NameUnderline.SetPointPositionAt(this.NameUnderline.PointCount - 1, position);
		this.FidsiLabelsPanel.RefreshAllLabelsPositionAndSize();
	}
}
