/*
 * Fills a reserved group of six value rows with planet, outpost, star-system or terraformation
 * figures. A Load method must run before Refresh. Each Load runs Init, binds the property slots to
 * the wanted simulation properties, stores the tooltip anchor and sets up the symbols. Refresh
 * then reads the bound values from a simulation object into the first displayedProperties rows and
 * hides the rest. Unload releases the data held by the row tooltips.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

public class FidsiEnumerator : GuiBehaviour
{
	public AgeTransform FidsiGroup;

	public Transform FidsiDupletPrefab;

	public bool ColorizeValues;

	/// <summary>
	/// Six slots created once by Init. The Load methods rebind them in place and never add or
	/// remove any.
	/// </summary>
	protected List<GuiSimulationProperty> fidsiProperties = new List<GuiSimulationProperty>();

	private AgeTransform tooltipAnchor;

	private AgeTooltipAnchorMode tooltipAnchorMode;

	private bool initialized;

	/// <summary>
	/// Set by every Load and cleared at the end of Refresh. The first Refresh after a load
	/// therefore passes true to SetStaticMode and specifies the highlights.
	/// </summary>
	private bool firstRefresh;

	/// <summary>
	/// Number of leading slots that are shown: 5 for planets and star systems, 6 for
	/// terraformation. Refresh hides any slot from this index on.
	/// </summary>
	private int displayedProperties;

	public List<GuiSimulationProperty> FidsiProperties
	{
		get
		{
			return this.fidsiProperties;
		}
	}

	public int DisplayedProperties
	{
		get
		{
			return this.displayedProperties;
		}
	}

	public FidsiEnumerator()
	{
	}

	public void LoadPlanet(Planet planet, AgeTransform tooltipAnchor = null, AgeTooltipAnchorMode tooltipAnchorMode = AgeTooltipAnchorMode.RIGHT_CENTER)
	{
		// True only when the planet is colonized, its star system exists and that system's state
		// is Outpost. A null anywhere along this chain gives false.
		bool isOutpost = (planet.ColonizedPlanet == null || planet.ColonizedPlanet.ColonizedStarSystem == null || planet.ColonizedPlanet.ColonizedStarSystem.State != StarSystemState.Outpost ? false : true);
		this.LoadPlanet(planet.IsColonized, isOutpost, tooltipAnchor, tooltipAnchorMode);
	}

	public void LoadPlanet(bool colonized, bool isOutpost, AgeTransform tooltipAnchor = null, AgeTooltipAnchorMode tooltipAnchorMode = AgeTooltipAnchorMode.RIGHT_CENTER)
	{
		this.Init();
		this.displayedProperties = 5;
		// The outpost check comes first, so an outpost uses the outpost bindings whatever the
		// colonized flag says.
		if (isOutpost)
		{
			this.fidsiProperties[0].Bind(SimulationProperties.Planet.PlanetOutpostFood);
			this.fidsiProperties[1].Bind(SimulationProperties.Planet.PlanetOutpostIndustry);
			this.fidsiProperties[2].Bind(SimulationProperties.Planet.PlanetOutpostDust);
			this.fidsiProperties[3].Bind(SimulationProperties.Planet.PlanetOutpostScience);
			this.fidsiProperties[4].Bind(SimulationProperties.Planet.PlanetOutpostPrestige);
		}
		else if (!colonized)
		{
			this.fidsiProperties[0].Bind(SimulationProperties.Planet.PlanetRawFood);
			this.fidsiProperties[1].Bind(SimulationProperties.Planet.PlanetRawIndustry);
			this.fidsiProperties[2].Bind(SimulationProperties.Planet.PlanetRawDust);
			this.fidsiProperties[3].Bind(SimulationProperties.Planet.PlanetRawScience);
			this.fidsiProperties[4].Bind(SimulationProperties.Planet.PlanetRawPrestige);
		}
		else
		{
			this.fidsiProperties[0].Bind(SimulationProperties.Planet.PlanetFood);
			this.fidsiProperties[1].Bind(SimulationProperties.Planet.PlanetIndustry);
			this.fidsiProperties[2].Bind(SimulationProperties.Planet.PlanetDust);
			this.fidsiProperties[3].Bind(SimulationProperties.Planet.PlanetScience);
			this.fidsiProperties[4].Bind(SimulationProperties.Planet.PlanetPrestige);
		}
		this.tooltipAnchor = tooltipAnchor;
		this.tooltipAnchorMode = tooltipAnchorMode;
		// RegisterSymbols reads the property names, so it must run after the bindings above.
		this.RegisterSymbols();
		this.firstRefresh = true;
	}

	public void LoadStarSystem(AgeTransform tooltipAnchor = null, AgeTooltipAnchorMode tooltipAnchorMode = AgeTooltipAnchorMode.RIGHT_CENTER)
	{
		this.Init();
		this.displayedProperties = 5;
		this.fidsiProperties[0].Bind(SimulationProperties.StarSystem.NetSystemGrowth);
		this.fidsiProperties[1].Bind(SimulationProperties.StarSystem.NetSystemProduction);
		this.fidsiProperties[2].Bind(SimulationProperties.StarSystem.NetSystemMoney);
		this.fidsiProperties[3].Bind(SimulationProperties.StarSystem.NetSystemResearch);
		this.fidsiProperties[4].Bind(SimulationProperties.StarSystem.NetSystemEmpirePoint);
		this.tooltipAnchor = tooltipAnchor;
		this.tooltipAnchorMode = tooltipAnchorMode;
		this.RegisterSymbols();
		this.firstRefresh = true;
	}

	public void LoadTerraformation(AgeTransform tooltipAnchor = null, AgeTooltipAnchorMode tooltipAnchorMode = AgeTooltipAnchorMode.RIGHT_CENTER)
	{
		this.Init();
		this.displayedProperties = 6;
		this.fidsiProperties[0].Bind(SimulationProperties.Planet.PlanetInitialFood);
		this.fidsiProperties[1].Bind(SimulationProperties.Planet.PlanetInitialIndustry);
		this.fidsiProperties[2].Bind(SimulationProperties.Planet.PlanetInitialDust);
		this.fidsiProperties[3].Bind(SimulationProperties.Planet.PlanetInitialScience);
		this.fidsiProperties[4].Bind(SimulationProperties.Planet.PlanetInitialPrestige);
		// The sixth slot is shown only by this load. The other loads set displayedProperties to 5,
		// so Refresh hides it.
		this.fidsiProperties[5].Bind(SimulationProperties.Planet.HappinessRaw);
		this.tooltipAnchor = tooltipAnchor;
		this.tooltipAnchorMode = tooltipAnchorMode;
		this.RegisterSymbols();
		this.firstRefresh = true;
	}

	public virtual void Refresh(Cyrotor.Unity.Simulation.SimulationObject simulationObject)
	{
		for (int i = 0; i < this.displayedProperties; i++)
		{
			// Assumes the group holds at least displayedProperties children, as reserved by Init.
			AgeTransform child = this.FidsiGroup.Children[i];
			child.Visible = true;
			ValueDuplet component = child.GetComponent<ValueDuplet>();
			float fidsiValue = simulationObject.GetPropertyValue(this.fidsiProperties[i].Name);
			GuiValueField valueField = component.Value.GetComponent<GuiValueField>();
			// A row with a GuiValueField is given a target value. Any other row gets its text
			// formatted from the amount.
			if (valueField != null)
			{
				valueField.SetStaticMode(this.firstRefresh);
				valueField.TargetValue = fidsiValue;
			}
			else
			{
				component.Value.Text = Gui.FormatAmount(fidsiValue, true, false, false);
			}
			AgeTooltip tooltip = component.GetComponentInChildren<AgeTooltip>();
			if (tooltip != null)
			{
				tooltip.Class = this.fidsiProperties[i].TooltipClass;
				tooltip.Anchor = this.tooltipAnchor;
				tooltip.AnchorMode = this.tooltipAnchorMode;
				tooltip.Context = simulationObject;
				tooltip.Target = this.fidsiProperties[i];
			}
			if (this.firstRefresh)
			{
				GuiHighlightBaseTarget highlight = component.Highlight;
				if (highlight != null)
				{
					highlight.Specify(this.fidsiProperties[i].Name);
				}
			}
		}
		// Hides the slots after the displayed ones. With 5 displayed, only the child at index 5 is
		// hidden.
		for (int j = this.displayedProperties; j < this.fidsiProperties.Count; j++)
		{
			this.FidsiGroup.Children[j].Visible = false;
		}
		this.firstRefresh = false;
	}

	public virtual void Refresh(Cyrotor.Unity.Simulation.SimulationObjectWrapper location)
	{
		this.Refresh(location.SimulationObject);
	}

	protected virtual void RegisterSymbols()
	{
		// Sets each displayed row's symbol tint and small texture from the extended GUI element
		// named after the property. With ColorizeValues set, the value text takes the symbol's
		// tint too. The group's children are then rearranged.
		for (int i = 0; i < this.displayedProperties; i++)
		{
			ValueDuplet component = this.FidsiGroup.Children[i].GetComponent<ValueDuplet>();
			Cyrotor.Unity.Gui.ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(this.fidsiProperties[i].Name);
			component.Symbol.TintColor = extendedGuiElement.Color;
			component.Symbol.Image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small, null);
			if (this.ColorizeValues)
			{
				component.Value.TintColor = component.Symbol.TintColor;
			}
		}
		this.FidsiGroup.ArrangeChildren(false);
	}

	public void ReleaseTooltips()
	{
		// Goes over every ValueDuplet in the group, hidden ones included, and expects each to hold
		// an AgeTooltip.
		ValueDuplet[] valueDuplets = this.FidsiGroup.GetComponentsInChildren<ValueDuplet>();
		for (int i = 0; i < valueDuplets.Length; i++)
		{
			valueDuplets[i].GetComponentInChildren<AgeTooltip>().ReleaseData();
		}
	}

	private void Init()
	{
		// Reserves six children from the prefab and rebuilds the six default star-system slots.
		// The initialized flag is set only once the group actually has children, so until then
		// every call clears the list and runs this again.
		if (!this.initialized)
		{
			this.FidsiGroup.ReserveChildren(6, this.FidsiDupletPrefab, "FidsiDupletItem");
			this.fidsiProperties.Clear();
			this.fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.StarSystem.NetSystemGrowth));
			this.fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.StarSystem.NetSystemProduction));
			this.fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.StarSystem.NetSystemMoney));
			this.fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.StarSystem.NetSystemResearch));
			this.fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.StarSystem.NetSystemEmpirePoint));
			this.fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.StarSystem.Happiness));
			if (this.FidsiGroup.Children != null && this.FidsiGroup.Children.Count > 0)
			{
				this.initialized = true;
			}
		}
	}

	public void Unload()
	{
		this.ReleaseTooltips();
	}
}
