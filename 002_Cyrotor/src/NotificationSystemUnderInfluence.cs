/*
 * Influence-capture notice for a system under influence, showing how many turns remain. Bind
 * copies the event's remaining turns. The text is built from the GUI element's raw title and
 * description rather than the base getters.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationSystemUnderInfluence : NotificationOnSystemInfluenceCapture
{
	public int RemainingTurns
	{
		get;
		private set;
	}

	public NotificationSystemUnderInfluence()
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
		EventSystemUnderInfluence eventSystemUnderInfluence = gameEvent as EventSystemUnderInfluence;
		if (eventSystemUnderInfluence == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		this.RemainingTurns = eventSystemUnderInfluence.RemainingTurns;
		return true;
	}

	public override string GetDescription()
	{
		// Arguments are the node name, the instigator, then the turn count as text; for example, 3
		// becomes "3".
		return Gui.Localize(base.GuiElement.Description, new object[]
		{
			base.GameNode.LocalizedName,
			base.InstigatorToString,
			this.RemainingTurns.ToString()
		});
	}

	public override string GetTitle()
	{
		return Gui.Localize(base.GuiElement.Title, new object[]
		{
			base.GameNode.LocalizedName,
			base.InstigatorToString
		});
	}
}
