using System;

/// <summary>
/// The game as a player's client runs it: what the session's client launcher hands on.
/// </summary>
public interface IGameClient : IGameInterface, IDisposable
{
}
