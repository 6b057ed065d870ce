namespace Cyrotor.Unity.Game
{
    using System;

    using Cyrotor.Unity.Framework;

    /// <summary>
    /// Creates and releases the one game, and tells its listeners.
    /// </summary>
    public interface IGameService : IService
    {
        event EventHandler<CreateGameCompleteEventArgs> CreateGameComplete;

        event EventHandler<CreateGameProgressChangeEventArgs> CreateGameProgressChange;

        event EventHandler<GameChangeEventArgs> GameChange;

        IGame Game { get; }

        void CreateGame();

        void ReleaseGame();
    }
}
