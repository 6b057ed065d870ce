namespace Cyrotor.Unity.Session
{
    /// <summary>
    /// How a member's presence in the lobby changed, with the values of Steam's chat member
    /// state change.
    /// </summary>
    public enum LobbyChatUpdateStateChange
    {
        Entered = 1,
        EnteredChat = Entered,
        Left = 2,
        LeftChat = Left,
        Disconnected = 4,
        Kicked = 8,
        Banned = 16
    }
}
