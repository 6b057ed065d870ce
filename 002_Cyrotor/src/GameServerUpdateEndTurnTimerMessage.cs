/*
 * Tells clients about the end-of-turn timer: when it ends, how long it lasts and what kind of
 * timer it is. Pack writes two doubles and then the timer type as a 32-bit int, and Unpack reads
 * them back in that order.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;

public class GameServerUpdateEndTurnTimerMessage : GameServerMessage
{
    public double EndTime
    {
        get;
        private set;
    }

    public double Duration
    {
        get;
        private set;
    }

    public GameTimerType TimerType
    {
        get;
        private set;
    }

    public GameServerUpdateEndTurnTimerMessage() : base(GameServerMessageID.UpdateEndTurnTimer)
    {
    }

    /// <summary>
    /// Chains to the parameterless constructor, so the message ID is set in one place.
    /// </summary>
    public GameServerUpdateEndTurnTimerMessage(double endTime, double duration, GameTimerType timerType) : this()
    {
        this.EndTime = endTime;
        this.Duration = duration;
        this.TimerType = timerType;
    }

    protected override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.EndTime);
        writer.Write(this.Duration);
        writer.Write((int)this.TimerType);
    }

    protected override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EndTime = reader.ReadDouble();
        this.Duration = reader.ReadDouble();
        this.TimerType = (GameTimerType)reader.ReadInt32();
    }
}
