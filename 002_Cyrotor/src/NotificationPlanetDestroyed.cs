/*
 * Reports that a planet was destroyed and by whom. Bind takes the planet, the destroying fleet and
 * that fleet's empire from the event, and also records their GUIDs. SerializeAttributes saves only
 * the GUIDs, and Load turns them back into entities through the game entity repository. The
 * description, image and camera jump all read DestroyedPlanet, so after a saved notification is
 * read, Load must run before those members are used.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NotificationPlanetDestroyed : GuiNotification
{
	public Planet DestroyedPlanet
	{
		get;
		private set;
	}
	
	public Empire Destroyer
	{
		get;
		private set;
	}
	
	public Fleet DestroyerFleet
	{
		get;
		private set;
	}

	public override bool HasLocation
	{
		get
		{
			return this.DestroyedPlanet != null;
		}
	}

	/// <summary>
	/// GUID copies of the three entities. These, not the entity references, are what gets saved and
	/// restored.
	/// </summary>
	private GameEntityGUID destroyerFleetGUID;
	private GameEntityGUID empireGUID;
	private GameEntityGUID planetGUID;

	#region Serialization

	public NotificationPlanetDestroyed()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<PlanetDestroyedNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
	}

	public override string GetDescription()
	{
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Destroyer);
		// The localized base description receives two arguments. The first is the destroyer's
		// leader and faction text, built with the fleet GUID and the player empire passed in. The
		// second is the planet's localized name.
		return string.Format(Gui.Localize(base.GetDescription()), guiEmpire.GetLeaderAndFaction(destroyerFleetGUID, Gui.PlayerEmpire, false, true), this.DestroyedPlanet.LocalizedName);
	}

	public override Texture2D GetImage()
	{
		// A planet of type PlanetTypeDestroyedGas uses the Mood-size image of the same GUI
		// element; any other planet uses the Large image.
		if (this.DestroyedPlanet.Type == "PlanetTypeDestroyedGas")
		{
			return Gui.GetTexture(this.guiElement, Gui.ImageSize.Mood, null);
		}
		return Gui.GetTexture(this.guiElement, Gui.ImageSize.Large, null);
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		// An invalid GUID is skipped and leaves its property unset. A valid GUID whose entity is
		// missing from the repository logs an error and fails the load at once, so the properties
		// after it stay unresolved.
		if (this.planetGUID.IsValid)
		{
			IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
			Game.AssertNotNull(gameEntityRepository);
			Planet planet;
			if (gameEntityRepository.TryGetValue<Planet>(this.planetGUID, out planet))
			{
				this.DestroyedPlanet = planet;
			}
			else
			{
				Gui.LogError("Cannot find planet #{0} in game entity repository!", new object[]
                {
                    this.planetGUID
                });
				return false;
			}
		}
		if (this.empireGUID.IsValid)
		{
			IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
			Game.AssertNotNull(gameEntityRepository);
			Empire empire;
			if (gameEntityRepository.TryGetValue<Empire>(this.empireGUID, out empire))
			{
				this.Destroyer = empire;
			}
			else
			{
				Gui.LogError("Cannot find empire #{0} in game entity repository!", new object[]
                {
                    this.empireGUID
                });
				return false;
			}
		}
		if (this.destroyerFleetGUID.IsValid)
		{
			IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
			Game.AssertNotNull(gameEntityRepository);
			Fleet fleet;
			if (gameEntityRepository.TryGetValue<Fleet>(this.destroyerFleetGUID, out fleet))
			{
				this.DestroyerFleet = fleet;
			}
			else
			{
				Gui.LogError("Cannot find fleet #{0} in game entity repository!", new object[]
                {
                    this.destroyerFleetGUID
                });
				return false;
			}
		}
		return true;
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOnPlanetDestruction eventOnPlanetDestruction = gameEvent as EventOnPlanetDestruction;
		if (eventOnPlanetDestruction == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
		    {
			    base.GetType().ToString(), 
			    gameEvent.GetType().ToString()
		    });
			return false;
		}
		this.Destroyer = eventOnPlanetDestruction.Destroyer.Empire;
		this.DestroyedPlanet = eventOnPlanetDestruction.Planet;
		this.DestroyerFleet = eventOnPlanetDestruction.Destroyer;
		// The GUIDs are taken here so that SerializeAttributes has values to save. The empire
		// comes from the destroying fleet, not from a separate event field.
		this.planetGUID = eventOnPlanetDestruction.Planet.GUID;
		this.destroyerFleetGUID = eventOnPlanetDestruction.Destroyer.GUID;
		this.empireGUID = eventOnPlanetDestruction.Destroyer.Empire.GUID;
		return true;
	}

	public override void ShowLocation()
	{
		if (this.DestroyedPlanet != null)
		{
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.DestroyedPlanet.StarSystemNode.GalaxyPosition);
		}
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.destroyerFleetGUID = serializer.SerializeAttribute<GameEntityGUID>("destroyerFleetGUID", this.destroyerFleetGUID);
		this.empireGUID = serializer.SerializeAttribute<GameEntityGUID>("empireGUID", this.empireGUID);
		this.planetGUID = serializer.SerializeAttribute<GameEntityGUID>("planetGUID", this.planetGUID);
	}

	#endregion
}
