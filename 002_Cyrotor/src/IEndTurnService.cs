/*
 * Declares the turn-ending service. Four events report timer changes, validation, requests and
 * client state, and read-only properties expose the turn number and timer values.
 * ChangeEndTurnTime takes an EndTurnClientGameTimer, while CanEndTurn and TryToEndTurn both return
 * bool.
 */
using System;
using Cyrotor.Unity.Framework;

public interface IEndTurnService : IService
{
    event EventHandler<EndTurnTimeChangedEventArgs> EndTurnTimeChanged;

    event EventHandler EndTurnValidated;

    event EventHandler EndTurnRequested;

    event EventHandler<GameClientStateChangeEventArgs> GameClientStateChange;

    int Turn { get; }

    double TimerEndTime { get; }

    double TimerDuration { get; }

    GameTimerType TimerType { get; }

    void ChangeEndTurnTime(EndTurnClientGameTimer endTurnTimer);

    bool CanEndTurn();

    /// <summary>
    /// Each Register call has an Unregister twin that takes the same delegate type, so callers keep
    /// the instance they registered in order to remove it later.
    /// </summary>
    void RegisterCanExecuteValidator(Func<bool> canExecuteValidator);

    void RegisterValidator(Func<bool, bool> endTurnValidator);

    bool TryToEndTurn();

    void UnregisterCanExecuteValidator(Func<bool> canExecuteValidator);

    void UnregisterValidator(Func<bool, bool> endTurnValidator);
}
