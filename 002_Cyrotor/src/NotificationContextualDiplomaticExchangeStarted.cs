using Cyrotor;
using Cyrotor.Unity.Gui;

/// <summary>
/// A notification that is raised when a diplomatic exchange is started. 
/// </summary>
public class NotificationContextualDiplomaticExchangeStarted : NotificationOnContextualDiplomaticExchange
{
	/// <summary>
	/// Started and updated exchanges share this window. Binding is left to the base class.
	/// </summary>
	public NotificationContextualDiplomaticExchangeStarted()
		: base()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<ContextualDiplomaticExchangeUpdateNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

}
