/// <summary>
/// Exposes an IGameClient and a parameterless Launch call.
/// </summary>
public interface IGameClientLauncher
{
    IGameClient GameClient { get; }
    
    void Launch();
}
