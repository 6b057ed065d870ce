/*
 * Draws one sector of a circular victory display. Bind lays out the type icon, rank group,
 * objective label and checkpoint markers along the sector's middle angle, and spawns one hex per
 * visible performance tracker, fanned around that angle. Refresh turns a live victory condition
 * into reached or pending markers, a rank label with its badge, and tooltip text. It plays the
 * modifiers of the markers and the rank group only when something changed since the previous
 * refresh. Bind must run first, because it stores the definition, radii and angles that Refresh
 * and RefreshPerformances reuse, and it sets the flag that suppresses animation on the first
 * refresh.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class VictoryConditionSector : GuiBehaviour
{
	/// <summary>
	/// Angle in degrees between neighbouring performance hexes; with three trackers the hexes sit
	/// at middle-15, middle and middle+15.
	/// </summary>
	private float performanceAngleSpread = 15f;

	public static readonly string RankFormat = "%EmpireVictoryRank{0}Title";

	public AgeTransform VictoryIconGroup;

	public AgePrimitiveImage VictoryActiveGlow;

	public AgePrimitiveImage VictoryTypeIcon;

	public AgeTransform VictoryCheckpointsContainer;

	public AgePrimitiveImage[] VictoryCheckPointMarkers;

	public AgePrimitiveLineRadial InnerLine;

	public AgeTransform VictoryRankGroup;

	public AgePrimitiveLabel VictoryRankValue;

	public AgeTransform RankCircle;

	public AgeTransform RankRibbon;

	public AgePrimitiveLabel VictoryObjectives;

	public AgeTransform EmpirePerformanceContainer;

	public UnityEngine.Transform EmpirePerformanceHexPrefab;

	public UnityEngine.Texture2D MarkerReachedTexture;

	public UnityEngine.Texture2D MarkerPendingTexture;

	/// <summary>
	/// Radius for performance hexes, stored by Bind and passed to PlaceItem as given, without the
	/// width scaling that the other radii get.
	/// </summary>
	private float performanceRadius;

	/// <summary>
	/// Running angle for the next performance hex: Bind sets it to the first hex's angle and
	/// BindEmpirePerformanceHex adds the spread after each hex it places.
	/// </summary>
	private float performanceAngle;

	/// <summary>
	/// True from Bind until the end of the next Refresh; while it is set, marker and rank changes
	/// are applied without playing modifiers.
	/// </summary>
	private bool firstRefresh;

	private int previousRank;

	/// <summary>
	/// Tooltip text shared by the type icon and the objective label.
	/// </summary>
	private string content;

	private VictoryConditionDefinition victoryConditionDefinition;

	/// <summary>
	/// The type, rank and objective radii are fractions of half this transform's width, so 0.8 on a
	/// sector 200 wide places the item 80 units from the centre.
	/// </summary>
	public void Bind(VictoryConditionDefinition victoryConditionDefinition, bool enabledVictoryCondition, float startAngle, float angleSpread, float victoryTypeRadius, float victoryRankRadius, float objectiveRadius, float performanceRadius)
	{
		// Middle angle of the sector, on which every element below is aligned: start 30 and spread
		// 60 give 60.
		float item = startAngle + 0.5f * angleSpread;
		this.performanceRadius = performanceRadius;
		this.victoryConditionDefinition = victoryConditionDefinition;
		VictoryConditionGuiElement victoryConditionGuiElement = Gui.GetGuiElement(victoryConditionDefinition.Name) as VictoryConditionGuiElement;
		this.VictoryTypeIcon.Image = Gui.GetTexture(victoryConditionGuiElement, Gui.ImageSize.Small, null);
		this.VictoryActiveGlow.Visible = enabledVictoryCondition;
		this.PlaceItem(this.VictoryIconGroup, victoryTypeRadius * this.AgeTransform.Width * 0.5f, item);
		this.VictoryCheckpointsContainer.Visible = enabledVictoryCondition;
		this.VictoryCheckpointsContainer.TiltAngle = item;
		this.VictoryRankGroup.Visible = enabledVictoryCondition;
		this.PlaceItem(this.VictoryRankGroup, victoryRankRadius * this.AgeTransform.Width * 0.5f, item);
		this.InnerLine.Angle = item;
		this.PlaceItem(this.VictoryObjectives.AgeTransform, objectiveRadius * this.AgeTransform.Width * 0.5f, item);
		// A disabled condition shows a faded title, and its tooltip adds the disabled notice on a
		// coloured line after the description.
		if (!enabledVictoryCondition)
		{
			this.VictoryObjectives.AgeTransform.Alpha = 0.3f;
			this.VictoryObjectives.Text = victoryConditionGuiElement.Title;
			this.content = Gui.Localize(victoryConditionGuiElement.Description) + "\n#E73C3C#" + Gui.Localize("%EmpireVictoryDisabledDescription");
		}
		else
		{
			this.VictoryObjectives.AgeTransform.Alpha = 1f;
		}
		this.VictoryIconGroup.AgeTooltip.Content = this.content;
		this.VictoryObjectives.AgeTransform.AgeTooltip.Content = this.content;
		// Hexes are built only when the definition lists at least one visible tracker; a null
		// array counts as none.
		this.EmpirePerformanceContainer.Visible = victoryConditionDefinition.VisibleEmpirePerformanceTrackers != null && victoryConditionDefinition.VisibleEmpirePerformanceTrackers.Length > 0;
		if (this.EmpirePerformanceContainer.Visible)
		{
			// Start angle that centres the fan on the middle angle: n trackers span spread*(n-1)
			// degrees, so half of that is subtracted, giving middle-15 for three trackers.
			this.performanceAngle = item - this.performanceAngleSpread * 0.5f * (victoryConditionDefinition.VisibleEmpirePerformanceTrackers.Length - 1);
			// Children are reserved before binding; BindEmpirePerformanceHex then runs once per
			// tracker in array order, which the running angle relies on.
			this.EmpirePerformanceContainer.ReserveChildren(victoryConditionDefinition.VisibleEmpirePerformanceTrackers.Length, this.EmpirePerformanceHexPrefab, "PerformanceHex");
			this.EmpirePerformanceContainer.RefreshChildrenIList<EmpirePerformanceTracker>(victoryConditionDefinition.VisibleEmpirePerformanceTrackers, new AgeTransform.RefreshTableItem<EmpirePerformanceTracker>(this.BindEmpirePerformanceHex));
		}
		this.firstRefresh = true;
	}

	/// <summary>
	/// With a null condition only the performance hexes are refreshed, and the first-refresh flag
	/// is still cleared.
	/// </summary>
	public void Refresh(VictoryCondition victoryCondition)
	{
		if (victoryCondition != null)
		{
			float progress = victoryCondition.Progress;
			this.VictoryCheckpointsContainer.StrictVisibility = true;
			for (int i = 0; i < this.VictoryCheckPointMarkers.Length; i++)
			{
				// Marker i counts as reached once progress is strictly above i/N. With four
				// markers the thresholds are 0, 0.25, 0.5 and 0.75, so progress 0.6 lights the
				// first three and progress 0 lights none.
				float markerThreshold = i * 1f / this.VictoryCheckPointMarkers.Length;
				Texture2D texture2D = (progress > markerThreshold) ? this.MarkerReachedTexture : this.MarkerPendingTexture;
				// Modifiers play only when a marker's texture actually changes, and never on the
				// first refresh.
				if (!this.firstRefresh && texture2D != this.VictoryCheckPointMarkers[i].Image)
				{
					AgePrimitiveImage age = this.VictoryCheckPointMarkers[i];
					age.AgeTransform.StartAllModifiers(true, false);
				}
				this.VictoryCheckPointMarkers[i].Image = texture2D;
			}
			// On a rank change, value index 1 of the first modifier item is set to 1.3 when the
			// rank number drops and to 0.7 when it rises, then the group's modifiers play;
			// otherwise the scale is reset to 1.
			if (!this.firstRefresh && this.previousRank != victoryCondition.Rank)
			{
				AgeModifierItem ageModifierItem = this.VictoryRankGroup.AgeFirstModifierSet.ModifierItems[0];
				float value = (this.previousRank > victoryCondition.Rank) ? 1.3f : 0.7f;
				ageModifierItem.SetValue(1, value);
				this.VictoryRankGroup.StartAllModifiers(true, false);
			}
			else
			{
				this.VictoryRankGroup.UniformScale = 1f;
			}
			this.previousRank = victoryCondition.Rank;
			this.VictoryRankValue.Text = string.Format(VictoryConditionSector.RankFormat, victoryCondition.Rank);
			// Rank 0 shows both the circle and the ribbon, rank 1 only the ribbon, and ranks above
			// 1 only the circle.
			this.RankCircle.Visible = victoryCondition.Rank == 0 || victoryCondition.Rank > 1;
			this.RankRibbon.Visible = victoryCondition.Rank == 0 || victoryCondition.Rank == 1;
			IVictoryManagementService victoryManagementService = Services.GetService<IVictoryManagementService>();
			Gui.AssertNotNull(victoryManagementService);
			IGameService gameService = Services.GetService<IGameService>();
			Gui.AssertNotNull(gameService);
			Game game = gameService.Game as Game;
			Game.AssertNotNull(game);
			string localizedDescription = Gui.GetLocalizedDescription(this.victoryConditionDefinition.Name);
			// Fills the placeholders of the localized description; turn and last turn are shown
			// one higher than the stored values.
			localizedDescription = localizedDescription.Replace("$(Turn)", (game.Turn + 1).ToString());
			localizedDescription = localizedDescription.Replace("$(LastTurn)", (victoryManagementService.GetPropertyValue("LastTurn") + 1f).ToString(0, false, false));
			localizedDescription = localizedDescription.Replace("$(Progress)", progress.ToString(0, true, false));
			localizedDescription = localizedDescription.Replace("$(Score)", victoryCondition.Score.ToString(0, false, false));
			localizedDescription = localizedDescription.Replace("$(Rank)", victoryCondition.Rank.ToString());
			this.VictoryObjectives.AgeTransform.AgeTooltip.Content = localizedDescription;
			this.VictoryIconGroup.AgeTooltip.Content = localizedDescription;
			VictoryConditionGuiElement victoryConditionGuiElement = Gui.GetGuiElement(this.victoryConditionDefinition.Name) as VictoryConditionGuiElement;
			this.VictoryObjectives.Text = victoryConditionGuiElement.Title;
			this.VictoryObjectives.AgeTransform.AgeTooltip.Content = victoryConditionGuiElement.Description;
			this.content = Gui.Localize(victoryConditionGuiElement.Description);
			// The alliance progress string is used when the condition is evaluated per alliance;
			// if the chosen string is null or empty, the tooltip is the description alone.
			string text = ((!victoryCondition.UseAllianceEvaluation) ? victoryConditionGuiElement.ProgressString : victoryConditionGuiElement.AllianceProgressString);
			if (!string.IsNullOrEmpty(text))
			{
				this.content = this.content + "\n" + string.Format(Gui.Localize(text, victoryCondition.DiscreteProgress, victoryCondition.DiscreteObjective));
			}
			// These two assignments are the tooltip contents that remain after Refresh.
			this.VictoryIconGroup.AgeTooltip.Content = this.content;
			this.VictoryObjectives.AgeTransform.AgeTooltip.Content = this.content;
		}
		this.RefreshPerformances();
		this.firstRefresh = false;
	}

	/// <summary>
	/// Re-reads every tracker into its hex, in the same order used when binding; does nothing while
	/// the container is hidden.
	/// </summary>
	public void RefreshPerformances()
	{
		if (this.EmpirePerformanceContainer.Visible)
		{
			this.EmpirePerformanceContainer.RefreshChildrenIList<EmpirePerformanceTracker>(this.victoryConditionDefinition.VisibleEmpirePerformanceTrackers, new AgeTransform.RefreshTableItem<EmpirePerformanceTracker>(this.RefreshEmpirePerformanceHex));
		}
	}

	private void BindEmpirePerformanceHex(AgeTransform tableItem, EmpirePerformanceTracker empirePerformance, int index)
	{
		this.PlaceItem(tableItem, this.performanceRadius, this.performanceAngle);
		EmpirePerformanceHex component = tableItem.GetComponent<EmpirePerformanceHex>();
		component.Bind(empirePerformance);
		this.performanceAngle += this.performanceAngleSpread;
	}

	private void RefreshEmpirePerformanceHex(AgeTransform tableItem, EmpirePerformanceTracker empirePerformance, int index)
	{
		EmpirePerformanceHex component = tableItem.GetComponent<EmpirePerformanceHex>();
		component.Refresh(empirePerformance);
	}

	/// <summary>
	/// Angle is measured from the negative Y direction: angle 0 gives (CenterX, CenterY - radius)
	/// and angle 90 gives (CenterX + radius, CenterY). Half the item's size is then subtracted so
	/// that the item's middle lands on that point.
	/// </summary>
	private void PlaceItem(AgeTransform item, float radius, float angle)
	{
		float x = this.AgeTransform.CenterX + radius * Mathf.Cos(Mathf.Deg2Rad * (90f - angle)) - 0.5f * item.Width;
		float y = this.AgeTransform.CenterY - radius * Mathf.Sin(Mathf.Deg2Rad * (90f - angle)) - 0.5f * item.Height;
		item.X = x;
		item.Y = y;
	}
}
