namespace Cyrotor.Unity.Session
{
    /// <summary>
    /// What happened to a session. The session raises the first name of each line; the other
    /// names on it are those its listeners read for the same step.
    /// </summary>
    public enum SessionChangeAction
    {
        None,
        Created,
        CreateSession = Created,
        SessionCreation = Created,
        New = Created,
        Opened,
        OpenSession = Opened,
        Reopened,
        JoinSession = Reopened,
        OwnerChanged,
        OwnerChange = OwnerChanged,
        Owner = OwnerChanged,
        LocalPlayerChange,
        StateChanged,
        Closed,
        SessionClosed = Closed,
        Releasing,
        SessionEnding = Releasing,
        SessionRelease = Releasing,
        TearDown = Releasing,
        Released,
        Remove = Released,
        Disposal = Released,
        Leaved = Released,
        Summoned,
        ApplyOn,
        SessionLoaded,
        SessionLoadFailure,
        GameStarted,
        GameRestarted,
        GameEndReached
    }
}
