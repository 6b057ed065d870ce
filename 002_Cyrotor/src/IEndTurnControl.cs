/// <summary>
/// Receives game client state changes, exposes the last state, and ends the turn with a bool
/// result.
/// </summary>
public interface IEndTurnControl
{
	GameClientState LastGameClientState { get; }
	void NotifyOnGameClientStateChange(GameClientState gameClientState);
	bool EndTurn();
}
