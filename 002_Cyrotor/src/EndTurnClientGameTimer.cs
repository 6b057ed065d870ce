/// <summary>
/// Holds the end-turn timer state on the client; each server update message overwrites all three
/// values, and nothing is computed locally.
/// </summary>
public class EndTurnClientGameTimer : ClientGameTimer
{
	public double EndTime { get; private set; }

	public double Duration { get; private set; }

	public GameTimerType TimerType { get; private set; }

	public EndTurnClientGameTimer()
	{
	}

	public void ProcessUpdateMessage(GameServerUpdateEndTurnTimerMessage message)
	{
		this.EndTime = message.EndTime;
		this.Duration = message.Duration;
		this.TimerType = message.TimerType;
	}
}
