/*
 * Tells clients the state of the global game timer: whether it is paused, its total duration, the
 * time elapsed and when it last started. The fields are written as one boolean followed by three
 * doubles. Unpack must read them in exactly that order, or every later value shifts.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;

public class GameServerUpdateGlobalTimerMessage : GameServerMessage
{
    public bool Paused
    {
        get;
        private set;
    }

    public double Duration
    {
        get;
        private set;
    }

    public double ElapsedTime
    {
        get;
        private set;
    }

    public double LastStartTime
    {
        get;
        private set;
    }

    public GameServerUpdateGlobalTimerMessage() : base(GameServerMessageID.UpdateGlobalTimer)
    {
    }

    /// <summary>
    /// Chains to the parameterless constructor, which sets the UpdateGlobalTimer message ID before
    /// the four fields are assigned.
    /// </summary>
    public GameServerUpdateGlobalTimerMessage(bool paused, double duration, double elapsedTime, double lastStartTime) : this()
    {
        this.Paused = paused;
        this.Duration = duration;
        this.ElapsedTime = elapsedTime;
        this.LastStartTime = lastStartTime;
    }

    protected override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.Paused);
        writer.Write(this.Duration);
        writer.Write(this.ElapsedTime);
        writer.Write(this.LastStartTime);
    }

    protected override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.Paused = reader.ReadBoolean();
        this.Duration = reader.ReadDouble();
        this.ElapsedTime = reader.ReadDouble();
        this.LastStartTime = reader.ReadDouble();
    }
}
