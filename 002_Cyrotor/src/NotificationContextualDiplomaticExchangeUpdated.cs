using Cyrotor;
using Cyrotor.Unity.Gui;

/// <summary>
/// A notification that is raised when a diplomatic exchange is updated. 
/// </summary>
public class NotificationContextualDiplomaticExchangeUpdated : NotificationOnContextualDiplomaticExchange
{
	/// <summary>
	/// Uses the same window as the started notification. Binding is left to the base class.
	/// </summary>
	public NotificationContextualDiplomaticExchangeUpdated()
		: base()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<ContextualDiplomaticExchangeUpdateNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

}
