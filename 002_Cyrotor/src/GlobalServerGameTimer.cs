/*
 * Tracks a session-wide game clock that runs only between turn begin and turn end, and only when
 * the lobby's global timer setting is on. Initialize loads the setting, the duration and the
 * stored elapsed time from lobby data. Turn begin and end then toggle Pause, which banks the
 * elapsed seconds, writes the total back to the lobby and sends the timer state to clients.
 */
using System;

using Cyrotor.Unity.Framework;

public class GlobalServerGameTimer : ServerGameTimer
{
	private bool globalTimerEnabled;

	private double globalTimerDuration;

	private double globalTimerElapsedTime;

	/// <summary>
	/// Starts true, so the first turn begin unpauses. Pause asserts that each call flips this
	/// state.
	/// </summary>
	private bool paused = true;

	private double startTime;

	private double stopTime;

	public GlobalServerGameTimer(GameServer gameServer)
		: base(gameServer)
	{
	}

	public bool Enabled
	{
		get
		{
			return this.globalTimerEnabled;
		}
	}

	public bool Paused
	{
		get
		{
			return this.paused;
		}
	}

	public double Duration
	{
		get
		{
			return this.globalTimerDuration;
		}
	}

	public double ElapsedTime
	{
		get
		{
			// Adds the running span only while unpaused: stored 80, started at 200 and now 215
			// gives 95.
			return this.globalTimerElapsedTime + ((this.paused == true) ? 0.0 : (Session.Time - this.startTime));
		}
	}

	public float Progress
	{
		get
		{
			// Divides the same sum as ElapsedTime by Duration. With a zero duration, double
			// division gives infinity or NaN instead of throwing.
			return (float)((this.globalTimerElapsedTime + ((this.paused == true) ? 0.0 : (Session.Time - this.startTime))) / this.Duration);
		}
	}

	#region Methods

	public override void Initialize()
	{
		base.Initialize();
		this.globalTimerEnabled = this.GameServer.Session.GetLobbyData<bool>(LobbyData.GameSettings.GlobalTimer, false);
		this.globalTimerDuration = this.GameServer.Session.GetLobbyData<double>(LobbyData.GameSettings.GlobalTimerDuration, 0.0);
		this.globalTimerElapsedTime = this.GameServer.Session.GetLobbyData<double>(LobbyData.GlobalTimerElapsedTime, 0.0);
	}

	protected override void OnTurnBegin()
	{
		base.OnTurnBegin();
		if (this.globalTimerEnabled == false)
		{
			return;
		}
		this.Pause(false);
	}

	protected override void OnTurnEnd()
	{
		base.OnTurnEnd();
		if (this.globalTimerEnabled == false)
		{
			return;
		}
		this.Pause(true);
	}

	private void Pause(bool pause)
	{
		GameServer.Assert(pause ^ this.paused, "pause ^ paused");
		this.paused = pause;
		if (pause == true)
		{
			this.stopTime = Session.Time;
			// Banks the finished run: start 100, stop 130 and a stored 50 becomes 80.
			this.globalTimerElapsedTime += this.stopTime - this.startTime;
			this.GameServer.Session.SetLobbyData(LobbyData.GlobalTimerElapsedTime, this.globalTimerElapsedTime);
		}
		else
		{
			this.startTime = Session.Time;
		}
		Cyrotor.Unity.Messaging.Message message = new GameServerUpdateGlobalTimerMessage(this.paused, this.globalTimerDuration, this.globalTimerElapsedTime, this.startTime);
		this.GameServer.SendMessageToClients(ref message);
	}

	#endregion
}
