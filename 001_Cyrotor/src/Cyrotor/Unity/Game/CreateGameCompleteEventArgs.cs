/*
 * Carries the outcome of a game creation to CreateGameComplete handlers: on success, the created
 * game with a null exception; on failure, only the exception, in which case Game stays null.
 */
namespace Cyrotor.Unity.Game
{
    #region Namespace Zone

    using System;

    using Cyrotor.Unity.Framework;

    #endregion

    public class CreateGameCompleteEventArgs : EventArgs
    {
        #region Constructor

        public CreateGameCompleteEventArgs(IGame game, Exception exception)
        {
            Exception = exception;
            Game = game;
        }

        public CreateGameCompleteEventArgs(Exception exception)
        {
            Exception = exception;
        }

        #endregion

        #region Public Properties

        public Exception Exception { get; private set; }

        public IGame Game { get; private set; }

        #endregion
    }
}
