/*
 * Base for hero notifications. It holds a GuiHero wrapper built from the event's hero but saves
 * only the hero's GUID. After loading, it rebuilds the wrapper lazily from the entity repository.
 * Subclasses read GuiHero for their text, and GetImage shows the hero at mood size.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NotificationHeroUpdate : GuiNotification
{
	/// <summary>
	/// Saved identity of the hero, which the GuiHero setter keeps in step with the wrapper.
	/// </summary>
	private GameEntityGUID serializableHeroGuid;

	private GuiHero guiHero;

	public GuiHero GuiHero
	{
		get
		{
			// Rebuilds the wrapper only when none is cached and the GUID is valid. If the entity
			// is missing, an error is logged, null is returned, and the lookup is tried again on
			// the next access.
			if (this.guiHero == null && this.serializableHeroGuid.IsValid)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				IGameEntity gameEntity;
				if (gameEntityRepositoryService.TryGetValue(this.serializableHeroGuid, out gameEntity))
				{
					Hero hero = gameEntity as Hero;
					Gui.AssertNotNull(hero);
					this.guiHero = new GuiHero(hero);
				}
				else
				{
					Gui.LogError("Could not retrieve entity #{0}", new object[]
					{
						this.serializableHeroGuid
					});
				}
			}
			return this.guiHero;
		}
		set
		{
			this.guiHero = value;
			if (value != null && value.Hero != null)
			{
				this.serializableHeroGuid = value.Hero.GUID;
			}
		}
	}

	public NotificationHeroUpdate()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<HeroUpdateNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOnHero eventOnHero = gameEvent as EventOnHero;
		if (eventOnHero == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		this.GuiHero = new GuiHero(eventOnHero.Hero);
		return true;
	}

	public override Texture2D GetImage()
	{
		return this.GuiHero.GetImage(Gui.ImageSize.Mood);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.serializableHeroGuid = serializer.SerializeElement<GameEntityGUID>("HeroGUID", this.serializableHeroGuid);
	}
}
