/*
 * Abstract base for notifications about a fleet. It saves the fleet GUID and looks up the fleet
 * lazily. Once a lookup finds the fleet missing or destroyed, the GUID is zeroed so later reads
 * skip the repository. Title and description switch to "Dead" text variants when the fleet is
 * gone, and otherwise insert the fleet's localized name.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Serialization;

public abstract class NotificationOnFleet : GuiNotification, IEventOnFleet
{
	protected NotificationOnFleet()
	{
	}

	public Fleet Fleet
	{
		get
		{
			// Looks up only when nothing is cached and the GUID is non-zero. A failed or destroyed
			// result zeroes the GUID, so the repository is not asked again, while a destroyed
			// fleet object stays cached and is still returned.
			if (privateFleet == null && fleetGuid != GameEntityGUID.Zero)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
				IGameEntity gameEntity;
				if (gameEntityRepositoryService.TryGetValue(fleetGuid, out gameEntity))
				{
					privateFleet = (gameEntity as Fleet);
				}
				if (privateFleet == null || privateFleet.Destroyed)
				{
					fleetGuid = GameEntityGUID.Zero;
				}
			}
			return privateFleet;
		}
		private set
		{
			fleetGuid = ((value != null) ? value.GUID : GameEntityGUID.Zero);
			privateFleet = value;
		}

	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOnFleet eventOnFleet = gameEvent as EventOnFleet;
		if (eventOnFleet == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		this.Fleet = eventOnFleet.Fleet;
		return true;
	}

	public override string GetTitle()
	{
		string result;
		if (this.Fleet == null || this.Fleet.Destroyed)
		{
			// The title's Dead key is built from the GUI element name, for example "X" becomes
			// "XDead".
			string key = this.guiElement.Name + "Dead";
			result = Gui.GetLocalizedTitle(key);
		}
		else
		{
			result = Gui.Localize(base.GetTitle(), new object[]
			{
				this.Fleet.LocalizedName
			});
		}
		return result;
	}

	public override string GetDescription()
	{
		string result;
		if (this.Fleet == null || this.Fleet.Destroyed)
		{
			// The description's Dead key is built from the runtime type name instead, for example
			// NotificationFoo gives "NotificationFooDead".
			string key = base.GetType().ToString() + "Dead";
			result = Gui.GetLocalizedDescription(key);
		}
		else
		{
			result = Gui.Localize(base.GetDescription(), new object[]
			{
				this.Fleet.LocalizedName
			});
		}
		return result;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Only the GUID is saved; the fleet object is looked up again on first read.
		fleetGuid = serializer.SerializeElement<GameEntityGUID>("FleetGUID", fleetGuid);
	}

	private Fleet privateFleet;

	private GameEntityGUID fleetGuid;
}
