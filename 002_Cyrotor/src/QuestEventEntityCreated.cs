using Cyrotor.Unity.Event;

/// <summary>
/// A game event raised when a game entity has been created.
/// </summary>
public class QuestEventEntityCreated : GameEvent
{
    /// <summary>
    /// guid is the created entity's identifier as a raw ulong.
    /// </summary>
    public QuestEventEntityCreated(ulong guid)
    {
        this.GUID = guid;
    }

    public ulong GUID
    {
        get;
        private set;
    }
}
