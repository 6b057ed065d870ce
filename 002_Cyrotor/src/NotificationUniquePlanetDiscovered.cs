/*
 * Notification for the discovery of a unique planet. Bind stores the planet, but only its GUID is
 * serialized, so after a reload UniquePlanet finds the planet again in the entity repository on
 * first access. The title, description, icon and image are keyed by the planet's unique name. A
 * planet in a home system gets a title that names the home empire's leader, and its own small and
 * medium icons. ShowLocation moves the galaxy overview to the planet's star system.
 */
using System.ComponentModel;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationUniquePlanetDiscovered : GuiNotification
{
    /// <summary>
    /// Key used in place of the element's title when the planet lies in a home system whose empire
    /// has a GUI wrapper.
    /// </summary>
    public static readonly StaticString HomeSystemLocalization = "%NotificationUniquePlanetDiscoveredTitleHomeSystem";

    /// <summary>
    /// Cache behind UniquePlanet. After deserialization it stays null until it is first resolved
    /// from planetGUID.
    /// </summary>
    private Planet privateUniquePlanet;

    /// <summary>
    /// The planet's identity as saved; the UniquePlanet setter keeps it matched to the cache.
    /// </summary>
    private GameEntityGUID planetGUID;

    public NotificationUniquePlanetDiscovered()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
        this.AddLifeIfTurnIsPending();
    }

    public override bool HasLocation
    {
        get
        {
            return true;
        }
    }

    public Planet UniquePlanet
    {
        get
        {
            // The lookup is only attempted when the GUID is valid and the repository service
            // exists. The assertion flags a planet that still could not be found.
            if (this.privateUniquePlanet == null)
            {
                if (this.planetGUID.IsValid)
                {
                    IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                    if (gameEntityRepositoryService != null)
                    {
                        gameEntityRepositoryService.TryGetValue(this.planetGUID, out this.privateUniquePlanet);
                    }
                }

                Gui.AssertNotNull(this.privateUniquePlanet);
            }

            return this.privateUniquePlanet;
        }

        // Setting null resets the GUID to GameEntityGUID.Zero instead of keeping the old planet's
        // identity.
        private set
        {
            this.privateUniquePlanet = value;

            if (this.privateUniquePlanet != null)
            {
                this.planetGUID = this.privateUniquePlanet.GUID;
            }
            else
            {
                this.planetGUID = GameEntityGUID.Zero;
            }
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventUniquePlanetDiscovered uniquePlanetDiscovered = gameEvent as EventUniquePlanetDiscovered;
        if (uniquePlanetDiscovered == null)
        {
            // A wrong event type is logged and refused here, where the trading notifications
            // assert instead.
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
            return false;
        }

        this.UniquePlanet = uniquePlanetDiscovered.UniquePlanet;
        return true;
    }

    public override string GetTitle()
    {
        string planetName = this.UniquePlanet.LocalizedName;

        if (this.UniquePlanet.StarSystemNode.IsHomeSystem)
        {
            // The leader name is built for the local player's view. If the home empire has no GUI
            // wrapper, the regular title is used.
            GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.UniquePlanet.StarSystemNode.HomeSystemEmpireIndex);

            if (guiEmpire != null)
            {
                // Placeholder order: planet name, then the home empire's leader name.
                return Gui.Localize(HomeSystemLocalization, planetName, guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle"));
            }
        }

        return Gui.Localize(this.GetRawTitle(), planetName);
    }

    public override string GetDescription()
    {
        // A GUI element named after the planet's unique name supplies its own description. Without
        // one, the generic description gets the planet name and the system name.
        GuiElement planetType = Gui.GetGuiElement(this.UniquePlanet.UniquePlanetName);
        if (planetType != null)
        {
            return Gui.Localize(planetType.Description);
        }

        return Gui.Localize(base.GetDescription(), this.UniquePlanet.LocalizedName, this.UniquePlanet.StarSystemNode.LocalizedName);
    }

    public override Texture2D GetIcon(StaticString imageSize)
    {
        // Only small and medium icons of home-system planets are replaced; every other size or
        // planet keeps the base icon.
        if (imageSize == Gui.ImageSize.Small || imageSize == Gui.ImageSize.Medium)
        {
            if (this.UniquePlanet.StarSystemNode.IsHomeSystem)
            {
                return Gui.GetTexture(this.UniquePlanet.UniquePlanetName, imageSize, null);
            }
        }

        return base.GetIcon(imageSize);
    }

    public override Texture2D GetImage()
    {
        return Gui.GetTexture(this.UniquePlanet.UniquePlanetName, Gui.ImageSize.Mood, base.GetImage());
    }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Only the GUID is written; the planet reference is resolved lazily after loading.
        this.planetGUID = serializer.SerializeElement<GameEntityGUID>("PlanetGUID", this.planetGUID);
    }

    public override void ShowLocation()
    {
        // Does nothing when the planet cannot be resolved.
        if (this.UniquePlanet != null)
        {
            IGuiGameWindowService guiGameWindowService = Gui.GuiGameWindowService;
            GalaxyPosition galaxyPosition = this.UniquePlanet.StarSystemNode.GalaxyPosition;
            guiGameWindowService.RequestGalaxyOverviewViewLevel(galaxyPosition);
        }
    }
}
