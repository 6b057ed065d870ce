/*
 * Shows a planet's population per affinity as a row of bar items plus a "current/maximum" label,
 * and hides the whole panel when the planet's maximum population truncates to zero. Binding a
 * planet subscribes to its Refreshed and colonized-planet-changed events, and both handlers only
 * set Dirty. Refresh copies the colonized planet's populations-by-affinity map into a field and
 * finds the largest single count. It then drives one child item per affinity through
 * RefreshPopulationAffinityCount, which sizes each bar against that largest count and builds its
 * tooltip. The map field is nulled once the children are refreshed.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class PlanetPopulationSidePanel : SidePanel
{
	#region Fields
	public AgePrimitiveLabel PopulationCountLabel;

	public AgeTransform PopulationsContainer;

	public Transform PopulationCountPrefab;

	/// <summary>
	/// Backing field for Planet. Assign it only through the property so event subscriptions stay
	/// paired with the planet being shown.
	/// </summary>
	private Planet privatePlanet;

	private AgeModifierSetTemplate normalPopulationStyle;

	private AgeModifierSetTemplate parasitedPopulationStyle;

	/// <summary>
	/// Holds the affinity map only while Refresh fills the child items. It is set to null
	/// afterwards, so RefreshPopulationAffinityCount can only run from inside Refresh.
	/// </summary>
	private Dictionary<StaticString, Population> populationMap = new Dictionary<StaticString, Population>();

	/// <summary>
	/// Largest count of any single affinity from the last Refresh. It is the denominator for each
	/// bar's height.
	/// </summary>
	private int highestPopulationCount;
	#endregion Fields

	#region Properties
	public Planet Planet
	{
		get
		{
			return privatePlanet;
		}
		private set
		{
			// The old planet is unsubscribed before the swap, so a rebound panel gets no events
			// from it. Re-assigning the same planet unsubscribes and then resubscribes, leaving
			// one subscription of each kind.
			if (privatePlanet != null)
			{
				privatePlanet.Refreshed -= Planet_Refreshed;
				privatePlanet.OnColonizedPlanetChanged -= Planet_OnColonizedPlanetChanged;
			}
			this.privatePlanet = value;
			if (privatePlanet != null)
			{
				privatePlanet.OnColonizedPlanetChanged += Planet_OnColonizedPlanetChanged;
				privatePlanet.Refreshed += Planet_Refreshed;
			}
		}
	}
	#endregion Properties

	#region Methods
	public override void Load()
	{
		base.Load();
		// These two style templates mark parasiting populations and normal ones on each affinity
		// symbol.
		this.normalPopulationStyle = Gui.GetStyleTemplate("IconPassive");
		this.parasitedPopulationStyle = Gui.GetStyleTemplate("IconParasited");
	}

	public virtual void Bind(Planet planet)
	{
		Gui.AssertNotNull(planet);
		this.Planet = planet;
	}

	public virtual void Unbind()
	{
		// Each child item is unbound before the planet is cleared, so no item keeps pointing at
		// the old planet's data.
		foreach (PopulationCount child in PopulationsContainer.GetChildren<PopulationCount>(true))
		{
			child.Unbind();
		}
		this.Planet = null;
	}

	protected override void Refresh()
	{
		int maxPopulation;

		base.Refresh();
		// The container is hidden by default. It is shown again only when a colonized planet has
		// at least one population.
		PopulationsContainer.Visible = false;

		// The maximum is cast to int, so a value such as 0.5 becomes 0 and hides the panel.
		maxPopulation = (int)this.Planet.GetPropertyValue(SimulationProperties.Planet.MaximumPopulation);
		if (maxPopulation > 0)
		{
			base.Visible = true;

			if (this.Planet.IsColonized)
			{
				int populationCount;
				List<StaticString> populationAffinityList;

				populationCount = 0;
				populationAffinityList = new List<StaticString>();
				this.populationMap = this.Planet.ColonizedPlanet.PopulationsByAffinity;
				this.highestPopulationCount = 0;

				// This loop builds the affinity order for the child items, sums the counts and
				// tracks the highest. For example, counts 3, 5 and 1 give a total of 9 and a
				// highest of 5.
				foreach (KeyValuePair<StaticString, Population> item in this.populationMap)
				{
					populationAffinityList.Add(item.Key);
					populationCount += item.Value.Count;
					if (item.Value.Count > this.highestPopulationCount)
					{
						this.highestPopulationCount = item.Value.Count;
					}
				}

				if (populationCount > 0)
				{
					this.PopulationsContainer.Visible = true;
					PopulationsContainer.ReserveChildren(populationAffinityList.Count, PopulationCountPrefab, "Population");
					PopulationsContainer.RefreshChildrenIList(populationAffinityList, RefreshPopulationAffinityCount);
					PopulationsContainer.ArrangeChildren();
					// Produces text such as "9/12", with the maximum formatted by the ToString(0,
					// false, false) extension.
					PopulationCountLabel.Text = string.Format("{0}/{1}", populationCount.ToString(), this.Planet.GetPropertyValue(SimulationProperties.Planet.MaximumPopulation).ToString(0, false, false));
				}
				else
				{
					PopulationCountLabel.Text = string.Format("0/{0}", this.Planet.GetPropertyValue(SimulationProperties.Planet.MaximumPopulation).ToString(0, false, false));
				}

				this.populationMap = null;
			}
			else
			{
				PopulationCountLabel.Text = string.Format("0/{0}", this.Planet.GetPropertyValue(SimulationProperties.Planet.MaximumPopulation).ToString(0, false, false));
			}
		}
		else
		{
			base.Visible = false;
		}
		// The panel height follows the arranged content group, including when the panel was just
		// hidden.
		ContentGroup.ArrangeChildren();
		base.AgeTransform.Height = ContentGroup.Height;
	}

	private void RefreshPopulationAffinityCount(AgeTransform tableItem, StaticString populationAffinity, int index)
	{
		PopulationCount component;

		component = tableItem.GetComponent<PopulationCount>();
		if (component != null)
		{
			Population population;
			float percentage;

			// The key always exists, because the affinity list was built from this same map.
			population = this.populationMap[populationAffinity];
			// Bar fill relative to the largest affinity. With a count of 1 and a highest of 5, the
			// percentage is 0.2, so PercentTop is 80 and the background covers the bottom 20%. A
			// highest count of 0 yields a full bar.
			percentage = this.highestPopulationCount == 0 ? 1
				: (float)population.Count / this.highestPopulationCount;
			component.Background.AgeTransform.PercentTop = 100f * (1 - percentage);
			component.Count.Text = population.Count.ToString();
			component.Count.AgeTransform.AgeTooltip.Anchor = AgeTransform;
			component.Count.AgeTransform.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.BottomLeft;
			GuiPopulationDefinition guiPopulationDefinition;

			guiPopulationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(populationAffinity);
			// A plain white texture stands in when the affinity has no GUI definition.
			component.Symbol.Image = guiPopulationDefinition != null ?
				guiPopulationDefinition.GetImage(Gui.ImageSize.Small) : Texture2D.whiteTexture;
			if (population.SimulationObject.Tags.Contains(Population.ParasitingPopulationTag))
			{
				component.Symbol.AgeTransform.AgeFirstModifierSet.Template = parasitedPopulationStyle;
			}
			else
			{
				component.Symbol.AgeTransform.AgeFirstModifierSet.Template = normalPopulationStyle;
			}
			PopulationEmpire populationEmpire;
			Empire empire;

			populationEmpire = null;
			empire = null;
			// Empire-level population data is looked up only when the colonized planet has an
			// empire. Otherwise the tooltip wrapper receives null for both.
			if (this.Planet.ColonizedPlanet != null && this.Planet.ColonizedPlanet.Empire != null)
			{
				empire = this.Planet.ColonizedPlanet.Empire;
				Game.AssertNotNull(empire);
				DepartmentOfTheInterior departmentOfTheInterior;

				departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
				Gui.AssertNotNull(departmentOfTheInterior);
				populationEmpire = departmentOfTheInterior.GetPopulationByAffinity(population.Affinity) as PopulationEmpire;
				Gui.AssertNotNull(populationEmpire);
			}
			GuiPopulation guiPopulation;

			guiPopulation = new GuiPopulation(population, populationEmpire, empire);
			component.Tooltip.Target = guiPopulation;
			component.Tooltip.Context = guiPopulation.EmpirePopulationSimulationObject;
			component.Tooltip.Anchor = null;
			component.Tooltip.AnchorMode = AgeTooltipAnchorMode.RightTop;
		}
	}
	#endregion Methods

	#region Events

	private void Planet_Refreshed(object sender)
	{
		Dirty = true;
	}

	private void Planet_OnColonizedPlanetChanged(object sender, ColonizedPlanetChangedArgs e)
	{
		Dirty = true;
	}
	#endregion Events
}
