/*
 * Information notice for a system marked by pirates. Bind checks the event type after base
 * binding, and the title and description each take the game node's localized name as their only
 * argument.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationSystemMarkedByPirates : NotificationOnGameNode
{
	public NotificationSystemMarkedByPirates()
	{
		base.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventSystemMarkedByPirates eventSystemMarkedByPirates = gameEvent as EventSystemMarkedByPirates;
		if (eventSystemMarkedByPirates == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// Accepted events store nothing extra; all text comes from the base and the node.
		return true;
	}

	public override string GetTitle()
	{
		return Gui.Localize(base.GetTitle(), new object[]
		{
			base.GameNode.LocalizedName
		});
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(), new object[]
		{
			base.GameNode.LocalizedName
		});
	}
}
