/// <summary>
/// Client copy of the server's global timer. Each update message stores an elapsed time and a start
/// time, and ElapsedTime adds Session.Time minus that start time unless the timer is paused; for
/// example, a stored 30 plus Session.Time 112 minus start 100 gives 42.
/// </summary>
public class GlobalClientGameTimer : ClientGameTimer

{
	private double lastElapsedTime;

	private double lastStartTime;

	public bool Paused { get; private set; }

	public double Duration { get; private set; }

	public double ElapsedTime
	{
		get
		{
			return this.lastElapsedTime + ((!this.Paused) ? (Session.Time - this.lastStartTime) : 0.0);
		}
	}

	public GlobalClientGameTimer()
	{
	}

	public void ProcessUpdateMessage(GameServerUpdateGlobalTimerMessage message)
	{
		this.Paused = message.Paused;
		this.Duration = message.Duration;
		this.lastElapsedTime = message.ElapsedTime;
		this.lastStartTime = message.LastStartTime;
	}
}
