/*
 * Node notification for outpost concurrence, shown in the information window. It accepts only
 * EventOutpostConcurrenced.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationOutpostConcurrence : NotificationOnGameNode
{
	public NotificationOutpostConcurrence()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOutpostConcurrenced eventOutpostConcurrence = gameEvent as EventOutpostConcurrenced;
		if (eventOutpostConcurrence == null)
		{
			Game.LogError("The event must be an 'Oupost Concurrence' event.");
			return false;
		}
		return true;
	}

	public override string GetTitle()
	{
		// The title template gets only the node name.
		return Gui.Localize(this.GetRawTitle(), this.GameNode.LocalizedName);
	}

	public override string GetDescription()
	{
		// Unlike the base, the description passes the instigator text first and the node name
		// second.
		return Gui.Localize(this.GetRawDescription(),
		this.InstigatorToString,
		this.GameNode.LocalizedName);
	}
}
