/*
 * Shows one planet's image, name and FIDSI values, with previous and next buttons that ask
 * NavigationClient to move to a neighbouring planet. The Planet setter subscribes to the planet's
 * Refreshed and colonized-planet-change events, both of which set Dirty. Bind wraps the planet in
 * a GuiPlanet, which Refresh depends on. Refresh uses the colonized planet for the values when the
 * player's own empire holds it.
 */
using System;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Cyrotor.Unity.Simulation;

public class PlanetInfoSidePanel : SidePanel
{
	public Planet Planet
	{
		get
		{
			return this.privatePlanet;
		}
		// The old planet's two subscriptions are removed before the new planet's are added.
		private set
		{
			if (this.privatePlanet != null)
			{
				this.privatePlanet.Refreshed -= this.Planet_Refreshed;
				this.privatePlanet.OnColonizedPlanetChanged -= new EventHandler<ColonizedPlanetChangedArgs>(this.Planet_OnColonizedPlanetChanged);
			}
			this.privatePlanet = value;
			if (this.privatePlanet != null)
			{
				this.privatePlanet.OnColonizedPlanetChanged += this.Planet_OnColonizedPlanetChanged;
				this.privatePlanet.Refreshed += this.Planet_Refreshed;
			}
		}
	}

	public GuiPlanet GuiPlanet { get; private set; }

	public GameObject NavigationClient { get; set; }

	public virtual void Bind(Planet planet, Empire empire)
	{
		Gui.AssertNotNull(planet);
		this.Planet = planet;
		// GuiPlanet is null whenever Planet is null, keeping both properties in step.
		this.GuiPlanet = ((this.Planet != null) ? new GuiPlanet(this.Planet) : null);
	}

	public virtual void Unbind()
	{
		this.GuiPlanet = null;
		this.Planet = null;
		// Tooltips created by the enumerator are released after the planet is cleared.
		this.FidsiEnumerator.ReleaseTooltips();
	}

	public override void Load()
	{
		base.Load();
		this.ContentGroup.StrictVisibility = true;
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (this.Planet == null)
		{
			Gui.LogWarning("Trying to refresh PlanetInfoSidePanel without any Planet");
			return;
		}
		// Without a planet wrapper, the panel keeps whatever image and values it showed before.
		if (this.GuiPlanet.HasNoPlanetWrapper)
		{
			return;
		}
		this.PlanetImage.Image = this.GuiPlanet.GetImage(Gui.ImageSize.Large);
		this.PlanetTitleLabel.Text = this.Planet.LocalizedName;
		this.FidsiEnumerator.LoadPlanet(this.Planet, base.AgeTransform, AgeTooltipAnchorMode.LEFT_CENTER);
		// The player's own colonized planet shows colony values, while every other planet shows
		// the raw planet values.
		if (this.Planet.IsColonized && this.Planet.ColonizedPlanet.Empire == Gui.PlayerEmpire)
		{
			this.FidsiEnumerator.Refresh(this.Planet.ColonizedPlanet);
		}
		else
		{
			this.FidsiEnumerator.Refresh(this.Planet);
		}
		// Navigation is offered only when the star system holds more than one planet.
		this.PreviousPlanetButton.Enable = (this.Planet.StarSystemNode.Planets.Count > 1);
		this.NextPlanetButton.Enable = (this.Planet.StarSystemNode.Planets.Count > 1);
		this.ContentGroup.ArrangeChildren(false);
		base.AgeTransform.Height = this.ContentGroup.Height;
	}

	private void ComputeHeight()
	{
		this.ContentGroup.ArrangeChildren(false);
		// Adds one vertical spacing, scaled by the upscale factor, to the arranged content height.
		base.AgeTransform.Height = this.ContentGroup.Height + this.ContentGroup.VerticalSpacing * AgeUtils.CurrentUpscaleFactor();
	}

	private void RefreshResourceDepositItem(AgeTransform tableItem, ResourceDeposit resourceDeposit, int index)
	{
		ResourceDepositItem component = tableItem.GetComponent<ResourceDepositItem>();
		if (component != null)
		{
			GuiResourceDeposit guiResourceDeposit = new GuiResourceDeposit(resourceDeposit);
			component.Refresh(guiResourceDeposit);
		}
	}

	private void RefreshColonizedResourceDepositItem(AgeTransform tableItem, ColonizedResourceDeposit resourceDeposit, int index)
	{
		ResourceDepositItem component = tableItem.GetComponent<ResourceDepositItem>();
		if (component != null)
		{
			GuiResourceDeposit guiResourceDeposit = new GuiResourceDeposit(resourceDeposit);
			component.Refresh(guiResourceDeposit);
		}
	}

	private void OnPreviousPlanetCb(GameObject obj = null)
	{
		// Unity SendMessage calls the method of that name on NavigationClient's components, so
		// NavigationClient must be set before a click.
		this.NavigationClient.SendMessage("OnMoveToPreviousPlanet");
		Gui.PlaySound(17017813u);
	}

	private void OnNextPlanetCb(GameObject obj = null)
	{
		this.NavigationClient.SendMessage("OnMoveToNextPlanet");
		Gui.PlaySound(17017813u);
	}

	private void StarSystemNode_Refreshed(object sender)
	{
		this.Dirty = true;
	}

	private void Planet_Refreshed(object sender)
	{
		this.Dirty = true;
	}

	private void Planet_OnColonizedPlanetChanged(object sender, ColonizedPlanetChangedArgs e)
	{
		this.Dirty = true;
	}

	public AgePrimitiveImage PlanetImage;

	public AgePrimitiveLabel PlanetTitleLabel;

	public AgeControlButton PreviousPlanetButton;

	public AgeControlButton NextPlanetButton;

	public FidsiEnumerator FidsiEnumerator;

	private Planet privatePlanet;
}
