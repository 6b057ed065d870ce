/// <summary>
/// Exposes, through one read-only property, the Fleet that a notification refers to.
/// </summary>
public interface INotificationOnFleet
{
	Fleet Fleet { get; }
}
