/*
 * Special-node discovery notice; after picking its window, the constructor calls
 * AddLifeIfTurnIsPending on the base.
 */
using Cyrotor.Unity.Gui;

public class NotificationSpecialNodeDiscovered : NotificationOnSpecialNode
{
	public NotificationSpecialNodeDiscovered()
	{
		base.NotificationWindow = Gui.GuiService.GetWindow<SpecialNodeEventNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
		base.AddLifeIfTurnIsPending();
	}
}
