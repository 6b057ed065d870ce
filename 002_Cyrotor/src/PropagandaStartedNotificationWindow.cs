/*
 * Notification window with nothing beyond the simple description window it extends.
 */
using Cyrotor;

public class PropagandaStartedNotificationWindow : SimpleDescriptionNotificationWindow
{
}
