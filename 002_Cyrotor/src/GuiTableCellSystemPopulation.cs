/*
 * Shows a system's population, its next growth or loss, and spaceport and siege indicators. Bind
 * stores the system when the column has a property and shows the selection button only for
 * interactive tables. Refresh reads the population from the bound property. GuiSystemGrowth then
 * decides which growth group is shown and, for a gain or loss, the turn count and the icon of the
 * population that changes next. The Refreshed event of the bound system triggers Refresh while the
 * cell is shown.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GuiTableCellSystemPopulation : GuiTableCell
{
	#region Privates

	private GuiColonizedStarSystem privateGuiColonizedStarSystem;

	#endregion

	#region Exposed members

	public AgePrimitiveLabel PopulationValue;
	public AgeTransform GrowthPositiveGroup;
	public AgeTransform GrowthNegativeGroup;
	public AgeTransform GrowthStableGroup;
	public AgePrimitiveLabel TurnsValue;
	public AgePrimitiveImage NextPopulationIcon;
	public AgeTransform SpaceportIcon;
	public AgeTransform SpaceportTransitIcon;
	public AgeTransform SiegeIcon;
	public AgeControlButton SelectionButton;

	public GuiColonizedStarSystem GuiColonizedStarSystem
	{
		get
		{
			return this.privateGuiColonizedStarSystem;
		}
		private set
		{
			if (privateGuiColonizedStarSystem != null)
			{
				this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed -= ColonizedStarSystem_Refreshed;
			}

			this.privateGuiColonizedStarSystem = value;

			if (this.privateGuiColonizedStarSystem != null)
			{
				this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed += ColonizedStarSystem_Refreshed;
			}
		}
	}

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, false);

		if (this.property != null)
		{
			this.GuiColonizedStarSystem = data as GuiColonizedStarSystem;
		}

		SelectionButton.Visible = interactive;
	}

	public override void Refresh()
	{
		base.Refresh();

		// These three icons are hidden first on every refresh, so each one appears only when its
		// condition below holds again.
		SpaceportIcon.Visible = false;
		SpaceportTransitIcon.Visible = false;
		SiegeIcon.Visible = false;

		if (this.GuiColonizedStarSystem != null)
		{
			// Unboxing to float requires the bound property to return a float.
			float population = (float)property.GetValue(data, null);
			this.PopulationValue.Text = population.ToString();

			GuiSystemGrowth guiSystemGrowth = new GuiSystemGrowth(this.GuiColonizedStarSystem.ColonizedStarSystem);
			PopulationChange nextPopulationChange = guiSystemGrowth.NextChange;

			// In the None case the turn label and the next-population icon are hidden here. For a
			// gain or a loss they are made visible in the block that follows.
			switch (nextPopulationChange)
			{
				case PopulationChange.Gain:
					{
						this.GrowthPositiveGroup.Visible = true;
						this.GrowthNegativeGroup.Visible = false;
						this.GrowthStableGroup.Visible = false;
						break;
					}
				case PopulationChange.Loss:
					{
						this.GrowthPositiveGroup.Visible = false;
						this.GrowthNegativeGroup.Visible = true;
						this.GrowthStableGroup.Visible = false;
						break;
					}
				case PopulationChange.None:
					{
						this.GrowthPositiveGroup.Visible = false;
						this.GrowthNegativeGroup.Visible = false;
						this.GrowthStableGroup.Visible = true;

						this.TurnsValue.Visible = false;
						this.NextPopulationIcon.Visible = false;
						break;
					}
			}

			if (nextPopulationChange != PopulationChange.None)
			{
				Population nextChangingPopulation = guiSystemGrowth.NextChangingPopulation;
				int turnsBeforeChange = guiSystemGrowth.TurnsBeforeChange;

				this.TurnsValue.Visible = true;
				// Turn counts above 99 are capped in the text. For example, 120 gives "99+[turn]"
				// and 5 gives "5[turn]".
				this.TurnsValue.Text = ((turnsBeforeChange > 99) ? "99+" : turnsBeforeChange.ToString()) + "[turn]";

				this.NextPopulationIcon.Visible = true;

				DepartmentOfTheInterior departmentOfTheInterior = this.GuiColonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
				Gui.AssertNotNull(departmentOfTheInterior);
				// The empire-wide population with the same affinity is needed to build the
				// GuiPopulation that supplies the icon and title.
				PopulationEmpire populationEmpire = departmentOfTheInterior.GetPopulationByAffinity(nextChangingPopulation.Affinity) as PopulationEmpire;
				Gui.AssertNotNull(populationEmpire);

				GuiPopulation guiPopulation = new GuiPopulation(nextChangingPopulation, populationEmpire, this.GuiColonizedStarSystem.Empire);
				this.NextPopulationIcon.Image = guiPopulation.GetImage(Gui.ImageSize.Small);

				string tooltipTag = string.Empty;
				if (nextPopulationChange == PopulationChange.Gain)
				{
					tooltipTag = "%StarSystemSideNextPopulationGainDescription";
				}
				else
				{
					tooltipTag = "%StarSystemSideNextPopulationLossDescription";
				}

				this.NextPopulationIcon.AgeTransform.AgeTooltip.Content = Gui.Localize(tooltipTag, guiPopulation.Title);
			}

			this.SiegeIcon.Visible = this.GuiColonizedStarSystem.ColonizedStarSystem.IsUnderSiege;
			
			Spaceport spaceport = this.GuiColonizedStarSystem.ColonizedStarSystem.Spaceport;
			// The spaceport icon needs a spaceport that reports itself available. The transit icon
			// also needs at least one population in the port and no siege.
			if (spaceport != null && spaceport.IsAvailable())
			{
				SpaceportIcon.Visible = true;

				if (spaceport.PopulationCount > 0 && !this.GuiColonizedStarSystem.ColonizedStarSystem.IsUnderSiege)
				{
					SpaceportTransitIcon.Visible = true;

					StaticString staticString;
					// The icon is enabled with a destination tooltip only when an automated ship
					// can be created and a destination is set. Otherwise it is disabled, and the
					// tooltip shows the failure reason returned in staticString.
					if (spaceport.CanCreateAutomatedShip(out staticString) && spaceport.CurrentDestination != null)
					{
						SpaceportTransitIcon.Enable = true;
						SpaceportTransitIcon.AgeTooltip.Content = Gui.Localize("%SystemListTablePopulationSpaceportTransitDescription", Gui.HighlightText(spaceport.PopulationCount.ToString()), Gui.HighlightText(spaceport.CurrentDestination.LocalizedName));
					}
					else
					{
						SpaceportTransitIcon.Enable = false;
						SpaceportTransitIcon.AgeTooltip.Content = Gui.FormatFailure(Gui.Localize("%SystemListTablePopulationSpaceportTransitFailureDescription", Gui.HighlightText(spaceport.PopulationCount.ToString())), staticString);
					}
				}
			}
		}
	}

	public override void Unbind()
	{
		this.GuiColonizedStarSystem = null;
		base.Unbind();
	}

	private void ColonizedStarSystem_Refreshed(object sender)
	{
		if (!this.Shown)
		{
			return;
		}

		this.Refresh();
	}

	#endregion
}
