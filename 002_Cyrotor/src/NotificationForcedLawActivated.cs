/// <summary>
/// Adds no behaviour of its own; all of it comes from NotificationSimpleLaw.
/// </summary>
public class NotificationForcedLawActivated : NotificationSimpleLaw
{
    public NotificationForcedLawActivated()
    {
    }
}
