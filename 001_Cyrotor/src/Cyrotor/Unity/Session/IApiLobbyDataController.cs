namespace Cyrotor.Unity.Session
{
    /// <summary>
    /// Writes the lobby data that the lobby data controller forwards to the platform's lobby.
    /// </summary>
    public interface IApiLobbyDataController
    {
        void SetLobbyData(StaticString key, string value);

        void RemoveLobbyData(StaticString key);
    }
}
