/*
 * Carries the action and the game of a game-change event, both set once by the constructor.
 */
namespace Cyrotor.Unity.Game
{
    using System;

    public class GameChangeEventArgs : EventArgs
    {
        public GameChangeEventArgs(GameChangeAction action, IGame game)
        {
            this.Action = action;
            this.Game = game;
        }

        public GameChangeAction Action { get; private set; }

        public IGame Game { get; private set; }
    }
}
