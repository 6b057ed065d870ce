/// <summary>
/// Subclass of the framework event manager; it adds no members.
/// </summary>
public class EventManager : Cyrotor.Unity.Event.EventManager
{
}
