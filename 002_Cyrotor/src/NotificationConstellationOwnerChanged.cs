/*
 * Notifies the player that control of a constellation changed. Bind copies the lost-control and
 * previous-contestant flags and the constellation from the event. The constellation is held as a
 * GUID plus a cached reference, and only the GUID is saved, so after loading the reference is
 * resolved on first use. GuiElement picks a "Gained" or "Lost" element variant, which drives the
 * title, image and icon. GetDescription uses fixed keys for losses and the element's description
 * for gains.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationConstellationOwnerChanged : GuiNotification
{
	public NotificationConstellationOwnerChanged()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<ConstellationEventNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public bool PlayerLostControl { get; private set; }

	public bool HadPreviousContestant { get; private set; }

	public Constellation Constellation
	{
		get
		{
			// A failed lookup is logged and leaves the cache null, so the next read tries again.
			if (this.privateConstellation == null)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				IGameEntity gameEntity;
				if (!gameEntityRepositoryService.TryGetValue(this.constellationGUID, out gameEntity))
				{
					Diagnostics.LogError("Could not retrieve entity '{0}'", new object[]
					{
						this.constellationGUID
					});
				}
				this.privateConstellation = (gameEntity as Constellation);
			}
			return this.privateConstellation;
		}
		private set
		{
			// The setter keeps the GUID in step with the reference; null stores
			// GameEntityGUID.Zero.
			this.constellationGUID = ((value != null) ? value.GUID : GameEntityGUID.Zero);
			this.privateConstellation = value;
		}
	}

	public override ExtendedGuiElement GuiElement
	{
		get
		{
			if (this.guiElement == null)
			{
				// The key is the type name plus a suffix, e.g.
				// NotificationConstellationOwnerChangedLost when PlayerLostControl is true. The
				// element is cached once found, so the flag must be set before the first read.
				this.guiElement = Gui.GetExtendedGuiElement(string.Format("{0}{1}", base.GetType().ToString(), (!this.PlayerLostControl) ? "Gained" : "Lost"));
				if (this.guiElement == null)
				{
					Gui.LogWarning("Could not find GuiElement for '{0}'", new object[]
					{
						base.GetType().ToString()
					});
				}
			}
			return this.guiElement;
		}
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventConstellationOwnerChanged eventConstellationOwnerChanged = gameEvent as EventConstellationOwnerChanged;
		Gui.AssertNotNull(eventConstellationOwnerChanged);
		IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
		Gui.AssertNotNull(allianceRepositoryService);
		this.PlayerLostControl = eventConstellationOwnerChanged.ContestantLostControl;
		this.HadPreviousContestant = eventConstellationOwnerChanged.HadPreviousContestant;
		this.Constellation = eventConstellationOwnerChanged.Constellation;
		return true;
	}

	public override Texture2D GetImage()
	{
		return Gui.GetTexture(this.GuiElement, Gui.ImageSize.Large, null);
	}

	public override Texture2D GetIcon(StaticString imageSize)
	{
		return Gui.GetTexture(this.GuiElement, imageSize, null);
	}

	public override string GetTitle()
	{
		return Gui.Localize(this.GuiElement.Title, new object[]
		{
			this.Constellation.LocalizedName
		});
	}

	public override string GetDescription()
	{
		if (this.PlayerLostControl)
		{
			// When the constellation is lost, HadPreviousContestant selects the "lost to entity"
			// text over the plain "lost" text.
			if (this.HadPreviousContestant)
			{
				return Gui.Localize("%NotificationConstellationOwnerChangedLostToEntityDescription", new object[]
				{
					this.Constellation.LocalizedName
				});
			}
			return Gui.Localize("%NotificationConstellationOwnerChangedLostDescription", new object[]
			{
				this.Constellation.LocalizedName
			});
		}
		else
		{
			return Gui.Localize(this.GuiElement.Description, new object[]
			{
				this.Constellation.LocalizedName
			});
		}
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.PlayerLostControl = serializer.SerializeElement<bool>("PlayerLostControl", this.PlayerLostControl);
		this.HadPreviousContestant = serializer.SerializeElement<bool>("HadPreviousContestant", this.HadPreviousContestant);
		// Only the GUID is stored; the cached constellation stays null until Constellation is next
		// read.
		this.constellationGUID = serializer.SerializeElement<GameEntityGUID>("ConstellationGUID", this.constellationGUID);
	}

	private GameEntityGUID constellationGUID;

	private Constellation privateConstellation;
}
