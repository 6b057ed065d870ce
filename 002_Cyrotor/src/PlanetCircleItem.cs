/*
 * Draws one planet's marker circle in a star system view. Bind picks the planet by index, hides
 * the marker when the index is past the system's planet count, and subscribes to the planet's
 * curiosity changes. Refresh sets colour, image and tooltip from the player's exploration state
 * and the planet's status, and starts or stops the curiosity animation. Unbind undoes the
 * subscription and clears the references. Each curiosity change calls Refresh again, using the
 * player's current exploration state for the bound system.
 */
using System;
using System.ComponentModel;
using Cyrotor.Unity.Gui;

public class PlanetCircleItem : GuiBehaviour
{
	private StarSystemNode StarSystemNode
	{
		get;
		set;
	}

	private GuiPlanet GuiPlanet
	{
		get;
		set;
	}

	private EntityExploration.State ExplorationState
	{
		get;
		set;
	}

	public AgePrimitiveImage CircleImage;

	public AgeTransform CuriosityAnimatedCircle;

	public AgePrimitiveImage UniquePlanetFeedback;

	private ExtendedGuiElement planetUnknownGuiElement;

	private ExtendedGuiElement planetColonizableGuiElement;

	private ExtendedGuiElement planetUncolonizableGuiElement;

	private ExtendedGuiElement planetDestroyedGuiElement;

	private ExtendedGuiElement planetUncolonizablePirateLairGuiElement;

	private ExtendedGuiElement planetColonizablePirateLairGuiElement;

	/// <summary>
	/// Caches the colour and texture elements that Refresh reads, so Bind must run before Refresh.
	/// The curiosity circle starts hidden with its modifiers reset, so a rebound item never keeps a
	/// running animation.
	/// </summary>
	public void Bind(StarSystemNode starSystemNode, int index)
	{
		this.StarSystemNode = starSystemNode;
		this.planetUnknownGuiElement = Gui.GetExtendedGuiElement("PlanetUnknown");
		this.planetColonizableGuiElement = Gui.GetExtendedGuiElement("PlanetColonizable");
		this.planetUncolonizableGuiElement = Gui.GetExtendedGuiElement("PlanetUncolonizable");
		this.planetDestroyedGuiElement = Gui.GetExtendedGuiElement("PlanetDestroyed");
		this.planetUncolonizablePirateLairGuiElement = Gui.GetExtendedGuiElement("PlanetUncolonizableInPirateLairSystem");
		this.planetColonizablePirateLairGuiElement = Gui.GetExtendedGuiElement("PlanetColonizableInPirateLairSystem");
		this.CuriosityAnimatedCircle.Visible = false;
		this.CuriosityAnimatedCircle.ResetAllModifiers(true, false, false);
		// A system with 3 planets shows items 0 to 2; item 3 is hidden and gets no GuiPlanet or
		// subscription.
		base.AgeTransform.Visible = (index < this.StarSystemNode.Planets.Count);
		if (base.AgeTransform.Visible)
		{
			this.GuiPlanet = new GuiPlanet(this.StarSystemNode.Planets[index]);
			this.GuiPlanet.Planet.CuriosityCollectionChanged += new EventHandler<CollectionChangeEventArgs>(this.Planet_CuriosityCollectionChanged);
		}
	}

	/// <summary>
	/// Unsubscribes before StarSystemNode is cleared, because the handler reads StarSystemNode to
	/// refresh.
	/// </summary>
	public void Unbind()
	{
		if (this.GuiPlanet != null)
		{
			this.GuiPlanet.Planet.CuriosityCollectionChanged -= new EventHandler<CollectionChangeEventArgs>(this.Planet_CuriosityCollectionChanged);
			this.GuiPlanet = null;
		}
		base.AgeTransform.Visible = false;
		this.planetDestroyedGuiElement = null;
		this.planetUncolonizableGuiElement = null;
		this.planetColonizableGuiElement = null;
		this.planetUnknownGuiElement = null;
		this.StarSystemNode = null;
	}

	/// <summary>
	/// The state is compared by its ordinal order: any state below ExploredByMe is drawn as
	/// unknown, with no planet details in the tooltip.
	/// </summary>
	public void Refresh(EntityExploration.State explorationState)
	{
		this.ExplorationState = explorationState;
		if (this.ExplorationState < EntityExploration.State.ExploredByMe)
		{
			this.CircleImage.TintColor = this.planetUnknownGuiElement.Color;
			this.CircleImage.Image = Gui.GetTexture(this.planetUnknownGuiElement, Gui.ImageSize.Small, null);
			base.AgeTransform.AgeTooltip.Class = string.Empty;
			base.AgeTransform.AgeTooltip.Content = Gui.Localize("%PlanetStatusUnknownDescription");
		}
		else
		{
			// A planet in a pirate lair system always gets the pirate lair look, whatever its
			// colonization status.
			if (this.GuiPlanet.Planet.IsPlanetInPirateLairStarSystem())
			{
				this.CircleImage.TintColor = this.planetUncolonizablePirateLairGuiElement.Color;
				this.CircleImage.Image = Gui.GetTexture(this.planetUncolonizablePirateLairGuiElement, Gui.ImageSize.Small, null);
			}
			else
			{
				switch (this.GuiPlanet.PlanetStatus)
				{
				case GuiPlanet.PlanetStatuses.ColonizedByMe:
				case GuiPlanet.PlanetStatuses.ColonizedByEnemy:
				case GuiPlanet.PlanetStatuses.Outpost:
				case GuiPlanet.PlanetStatuses.OutpostBy:
					// Colonized planets and outposts, whoever owns them, are tinted with the
					// owning empire's colour.
					this.CircleImage.TintColor = this.GuiPlanet.Planet.ColonizedPlanet.Empire.Color;
					this.CircleImage.Image = Gui.GetTexture("PlanetColonized", Gui.ImageSize.Small, null);
					break;
				case GuiPlanet.PlanetStatuses.Colonizable:
					this.CircleImage.TintColor = this.planetColonizableGuiElement.Color;
					this.CircleImage.Image = Gui.GetTexture(this.planetColonizableGuiElement, Gui.ImageSize.Small, null);
					break;
				case GuiPlanet.PlanetStatuses.Hostile:
				case GuiPlanet.PlanetStatuses.Unavailable:
					this.CircleImage.TintColor = this.planetUncolonizableGuiElement.Color;
					this.CircleImage.Image = Gui.GetTexture(this.planetUncolonizableGuiElement, Gui.ImageSize.Small, null);
					break;
				case GuiPlanet.PlanetStatuses.Destroyed:
					this.CircleImage.TintColor = this.planetDestroyedGuiElement.Color;
					this.CircleImage.Image = Gui.GetTexture(this.planetDestroyedGuiElement, Gui.ImageSize.Small, null);
					break;
				}
			}
			base.AgeTransform.AgeTooltip.Class = "PlanetSimple";
			base.AgeTransform.AgeTooltip.Content = this.GuiPlanet.Name;
			base.AgeTransform.AgeTooltip.Target = this.GuiPlanet;
			base.AgeTransform.AgeTooltip.Context = this.GuiPlanet;
			// The unique planet marker copies the circle tint chosen above, so it must come after
			// the status switch.
			this.UniquePlanetFeedback.TintColor = this.CircleImage.TintColor;
			this.UniquePlanetFeedback.AgeTransform.Visible = this.GuiPlanet.Planet.IsUnique;
		}
		// The animation starts only when it goes from hidden to visible, so repeated refreshes do
		// not restart it; it is reset when the planet has no searchable curiosity or is not
		// explored by the player.
		if (this.GuiPlanet.SearchableCuriosityCount > 0 && this.ExplorationState >= EntityExploration.State.ExploredByMe)
		{
			if (!this.CuriosityAnimatedCircle.Visible)
			{
				this.CuriosityAnimatedCircle.Visible = true;
				this.CuriosityAnimatedCircle.StartAllModifiers(true, false);
				return;
			}
		}
		else if (this.CuriosityAnimatedCircle.Visible)
		{
			this.CuriosityAnimatedCircle.Visible = false;
			this.CuriosityAnimatedCircle.ResetAllModifiers(true, false, false);
		}
	}

	private void Planet_CuriosityCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.Refresh(this.StarSystemNode.Exploration[Gui.PlayerEmpire]);
	}
}
