/*
 * State of a notification window: its transform; visible, showing and hiding flags; settable dirty
 * and first-show flags; and a settable GUI notification, tested with IsBoundTo.
 */
using Cyrotor.Unity.Gui;

public interface INotificationWindow
{
	AgeTransform AgeTransform { get; }

	bool Visible { get; }

	bool Showing { get; }

	bool Hiding { get; }

	bool Dirty { get; set; }

	bool FirstShow { get; set; }

	GuiNotification GuiNotification { get; set; }

	bool IsBoundTo(GuiNotification guiNotif);
}
