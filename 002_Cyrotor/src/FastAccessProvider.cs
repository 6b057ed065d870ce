/*
 * Looks up the registered notification service and casts it with as, so a service of another type
 * yields null.
 */
#pragma warning disable 219

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Gui;

public static class FastAccessProvider
{
	public static GuiNotificationManager Get_GuiNotificationManager(IServiceContainer serviceContainer)
	{
		return ((serviceContainer.GetService<IGuiNotificationService>()) as GuiNotificationManager);
	}
}
