namespace Cyrotor.Unity.Game
{
    /// <summary>
    /// What happened to the game. The game service raises Created, Releasing and Released; the
    /// other names on their lines are those its listeners read for the same step. The names of
    /// their own are read beside one of those and never raised.
    /// </summary>
    public enum GameChangeAction
    {
        None,
        Created,
        Create = Created,
        Creation = Created,
        GameCreated = Created,
        GameCreation = Created,
        GameLaunched = Created,
        Add = Created,
        Began = Created,
        Loading = Created,
        Releasing,
        GameReleasing = Releasing,
        GameUnloading = Releasing,
        Resetting = Releasing,
        Released,
        Release = Released,
        GameDestroyed = Released,
        GameUnloaded = Released,
        Unloaded = Released,
        Remove = Released,
        Ended = Released,
        Deleted,
        Replace,
        Cancelled,
        GameNotSet,
        Destroy
    }
}
