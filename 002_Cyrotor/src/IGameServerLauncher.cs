/// <summary>
/// Exposes an IGameServer and a parameterless Launch call, matching the shape of
/// IGameClientLauncher.
/// </summary>
public interface IGameServerLauncher
{
    IGameServer GameServer { get; }

    void Launch();
}
