namespace Cyrotor.Unity.Game
{
    using System;

    /// <summary>
    /// Raised by the game service while a game is being created.
    /// </summary>
    public class CreateGameProgressChangeEventArgs : EventArgs
    {
    }
}
