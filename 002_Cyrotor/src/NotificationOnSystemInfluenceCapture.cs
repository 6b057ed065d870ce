/*
 * Abstract node notification for system influence captures. It shows in the information window and
 * accepts only EventOnSystemInfluenceCapture after the node binding succeeds.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public abstract class NotificationOnSystemInfluenceCapture : NotificationOnGameNode
{
	public NotificationOnSystemInfluenceCapture()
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
		// The base has already bound the node and instigator; this check only narrows the accepted
		// event type.
		EventOnSystemInfluenceCapture eventOnSystemInfluenceCapture = gameEvent as EventOnSystemInfluenceCapture;
		if (eventOnSystemInfluenceCapture == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		return true;
	}
}
