using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The end-turn service: whether the local player may end the turn, the end of the turn told to
/// the game client, the client's states and the end-turn timer passed on to their listeners.
/// </summary>
public class EndTurnManager : Manager, IEndTurnService, IEndTurnControl
{
	private readonly List<Func<bool>> canExecuteValidators = new List<Func<bool>>();

	private readonly List<Func<bool, bool>> validators = new List<Func<bool, bool>>();

	public event EventHandler<EndTurnTimeChangedEventArgs> EndTurnTimeChanged;

	public event EventHandler EndTurnValidated;

	public event EventHandler EndTurnRequested;

	public event EventHandler<GameClientStateChangeEventArgs> GameClientStateChange;

	public GameClientState LastGameClientState { get; private set; }

	public double TimerDuration { get; private set; }

	public double TimerEndTime { get; private set; }

	public GameTimerType TimerType { get; private set; }

	/// <summary>
	/// Gets the turn of the game being played, 0 while there is none.
	/// </summary>
	public int Turn
	{
		get
		{
			IGameService gameService = Services.GetService<IGameService>();
			global::Game game = (gameService != null) ? gameService.Game as global::Game : null;
			return (game != null) ? game.Turn : 0;
		}
	}

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();

		Services.AddService<IEndTurnService>(this);
	}

	/// <summary>
	/// True when something may end the turn (the game client registers itself) and every
	/// can-execute validator agrees.
	/// </summary>
	public bool CanEndTurn()
	{
		return this.canExecuteValidators.Count > 0 && this.canExecuteValidators.TrueForAll(validator => validator());
	}

	public void ChangeEndTurnTime(EndTurnClientGameTimer endTurnTimer)
	{
		this.TimerEndTime = endTurnTimer.EndTime;
		this.TimerDuration = endTurnTimer.Duration;
		this.TimerType = endTurnTimer.TimerType;
		if (this.EndTurnTimeChanged != null)
		{
			this.EndTurnTimeChanged(this, new EndTurnTimeChangedEventArgs(this.TimerEndTime, this.TimerDuration, this.TimerType));
		}
	}

	/// <summary>
	/// Ends the turn without asking the validators, as the automated turns do.
	/// </summary>
	public bool EndTurn()
	{
		if (!this.CanEndTurn())
		{
			return false;
		}

		this.OnEndTurnValidated();
		return true;
	}

	public void NotifyOnGameClientStateChange(GameClientState gameClientState)
	{
		this.LastGameClientState = gameClientState;
		if (this.GameClientStateChange != null)
		{
			this.GameClientStateChange(this, new GameClientStateChangeEventArgs(gameClientState));
		}
	}

	public void RegisterCanExecuteValidator(Func<bool> canExecuteValidator)
	{
		this.canExecuteValidators.Add(canExecuteValidator);
	}

	public void RegisterValidator(Func<bool, bool> endTurnValidator)
	{
		this.validators.Add(endTurnValidator);
	}

	/// <summary>
	/// The request is told first; the turn ends if it may, and each validator, given the verdict
	/// so far, returns the new one.
	/// </summary>
	public bool TryToEndTurn()
	{
		if (this.EndTurnRequested != null)
		{
			this.EndTurnRequested(this, EventArgs.Empty);
		}

		if (!this.CanEndTurn())
		{
			return false;
		}

		bool validated = true;
		for (int index = 0; index < this.validators.Count; index++)
		{
			validated = this.validators[index](validated);
		}

		if (validated)
		{
			this.OnEndTurnValidated();
		}

		return validated;
	}

	public void UnregisterCanExecuteValidator(Func<bool> canExecuteValidator)
	{
		this.canExecuteValidators.Remove(canExecuteValidator);
	}

	public void UnregisterValidator(Func<bool, bool> endTurnValidator)
	{
		this.validators.Remove(endTurnValidator);
	}

	private void OnEndTurnValidated()
	{
		if (this.EndTurnValidated != null)
		{
			this.EndTurnValidated(this, EventArgs.Empty);
		}
	}
}
