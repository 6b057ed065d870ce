/*
 * Gives a game entity a happiness reading: the current status set and status, a tag, a float
 * value, and an event carrying HappinessStatusChangedEventArgs.
 */
using System;

public interface IHappinessProvider : IGameEntity
{
    event EventHandler<HappinessStatusChangedEventArgs> OnHappinessStatusChanged;

    HappinessStatusSetDefinition CurrentHappinessStatusSet { get; }

    HappinessStatusDefinition CurrentHappinessStatus { get; }

    string HappinessTag { get; }

    float HappinessValue { get; }
}
