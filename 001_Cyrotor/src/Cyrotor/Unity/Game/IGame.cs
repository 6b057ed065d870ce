namespace Cyrotor.Unity.Game
{
    /// <summary>
    /// A game as the game service hands it on; its users cast it to the game they know.
    /// </summary>
    public interface IGame
    {
    }
}
