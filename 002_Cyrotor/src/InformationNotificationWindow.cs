/// <summary>
/// Adds nothing to SimpleDescriptionNotificationWindow and serves as its own window type.
/// </summary>
public class InformationNotificationWindow : SimpleDescriptionNotificationWindow
{
}
