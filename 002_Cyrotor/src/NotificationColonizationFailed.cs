/*
 * Shows a colonization-failed notice for a game node, built from an outpost-lost event. Bind
 * records whether the instigator is the losing empire itself. Title and description then pick
 * between the "Alone" and the plain gui element keys based on that flag. The flag is saved as an
 * attribute, so a restored notification shows the same variant.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Gui;

public class NotificationColonizationFailed : NotificationOnGameNode
{
	public NotificationColonizationFailed()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOutpostLost eventOutpostLost = gameEvent as EventOutpostLost;
		if (eventOutpostLost == null)
		{
			Game.LogError("The event must be an 'Oupost Lost/Colonization Failed' event.", new object[0]);
			return false;
		}
		// True when the instigator is the event's own empire, e.g. an outpost that failed without
		// any other empire involved.
		this.lostAlone = (eventOutpostLost.Instigator == eventOutpostLost.Empire);
		return true;
	}

	public override string GetTitle()
	{
		string result;
		if (this.lostAlone)
		{
			result = Gui.Localize(Gui.GetTitle("NotificationColonizationFailedAlone"), new object[]
			{
				this.GameNode.LocalizedName
			});
		}
		else
		{
			// Both title variants take only the node name.
			result = Gui.Localize(Gui.GetTitle("NotificationColonizationFailed"), new object[]
			{
				this.GameNode.LocalizedName
			});
		}
		return result;
	}

	public override string GetDescription()
	{
		string result;
		if (this.lostAlone)
		{
			result = Gui.Localize(Gui.GetDescription("NotificationColonizationFailedAlone"), new object[]
			{
				this.GameNode.LocalizedName
			});
		}
		else
		{
			// Only this variant passes the instigator text as a second template argument.
			result = Gui.Localize(Gui.GetDescription("NotificationColonizationFailed"), new object[]
			{
				this.GameNode.LocalizedName,
				base.InstigatorToString
			});
		}
		return result;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.lostAlone = serializer.SerializeAttribute<bool>("LostAlone", this.lostAlone);
	}

	private bool lostAlone;
}
