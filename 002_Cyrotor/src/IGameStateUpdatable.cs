/*
 * Update contract tagged with a GameState type T, taking a GameInterface on each call.
 */
using Cyrotor.Unity.Framework;

public interface IGameStateUpdatable<T> where T : GameState
{
    void Update(GameInterface gameInterface);
}
