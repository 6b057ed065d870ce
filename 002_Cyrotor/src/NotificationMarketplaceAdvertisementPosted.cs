/*
 * Notifies that an advertisement was posted on the marketplace. Bind copies the posting empire's
 * index, the anonymity flag and the item name from the advertisement, and these three attributes
 * are what gets serialized. Title and description share the same logic: anonymous ads show a
 * generic localized empire label, and the others show the poster's leader name, resolved lazily
 * through GuiEmpire.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;

public class NotificationMarketplaceAdvertisementPosted : GuiNotification
{
	/// <summary>
	/// Cache filled on first GuiEmpire access; it is not serialized and is rebuilt from
	/// EmpireIndex.
	/// </summary>
	private GuiEmpire guiEmpire;

	public NotificationMarketplaceAdvertisementPosted()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>();
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public int EmpireIndex { get; private set; }

	public GuiEmpire GuiEmpire
	{
		get
		{
			// Resolves EmpireIndex against the current game's Empires and wraps the empire once;
			// later changes to EmpireIndex are not reflected in the cached wrapper.
			if (this.guiEmpire == null)
			{
				IGameService gameService = Services.GetService<IGameService>();
				Gui.AssertNotNull(gameService);

				Game game = gameService.Game as Game;
				Gui.AssertNotNull(game);

				Empire empire = game.Empires[this.EmpireIndex];
				this.guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empire);
			}

			return this.guiEmpire;
		}
	}

	public bool IsAnonymous { get; private set; }

	public StaticString ItemName { get; private set; }

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}

		EventMarketplaceAdvertisementPosted eventMarketplaceAdvertisementPosted = gameEvent as EventMarketplaceAdvertisementPosted;
		if (eventMarketplaceAdvertisementPosted == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}

		// Advertisements flagged as having no notification are refused with an error, so no
		// notification is created for them.
		if (!eventMarketplaceAdvertisementPosted.Advertisement.HasNotification)
		{
			Gui.LogError("EventMarketplaceAdvertisementPosted.HasNotification = false, but it is getting bound to a GuiNotification.");
			return false;
		}

		this.EmpireIndex = eventMarketplaceAdvertisementPosted.Advertisement.EmpireIndex;
		this.IsAnonymous = eventMarketplaceAdvertisementPosted.Advertisement.IsAnonymous;
		this.ItemName = eventMarketplaceAdvertisementPosted.Advertisement.ItemName;
		return true;
	}

	public override string GetDescription()
	{
		// For anonymous ads GuiEmpire is never read, so the poster's empire is not looked up at
		// all.
		if (this.IsAnonymous)
		{
			return Gui.Localize(base.GetDescription(), new object[]
			{
				Gui.Localize("%NotificationMarketplaceAdvertisementAnonymousEmpireTitle"),
				Gui.GetLocalizedTitle(this.ItemName)
			});
		}
		return Gui.Localize(base.GetDescription(), new object[]
		{
			this.GuiEmpire.GetLeaderName(Gui.PlayerEmpire, true, true, true, false, "%EmpireYouTitle"),
			Gui.GetLocalizedTitle(this.ItemName)
		});
	}

	public override string GetTitle()
	{
		if (this.IsAnonymous)
		{
			return Gui.Localize(base.GetTitle(), new object[]
			{
				Gui.Localize("%NotificationMarketplaceAdvertisementAnonymousEmpireTitle"),
				Gui.GetLocalizedTitle(this.ItemName)
			});
		}
		return Gui.Localize(base.GetTitle(), new object[]
		{
			this.GuiEmpire.GetLeaderName(Gui.PlayerEmpire, true, true, true, false, "%EmpireYouTitle"),
			Gui.GetLocalizedTitle(this.ItemName)
		});
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		// Each field is written on save and overwritten with the stored value on load, under a
		// fixed attribute name.
		this.EmpireIndex = serializer.SerializeAttribute("EmpireIndex", this.EmpireIndex);
		this.IsAnonymous = serializer.SerializeAttribute("IsAnonymous", this.IsAnonymous);
		this.ItemName = serializer.SerializeAttribute("ItemName", this.ItemName);
	}
}
