/*
 * Carries a new state for one named reward of a quest. Execute passes the name and state to the
 * quest, and Pack, Unpack and SerializeAttributes move the two values after the base instruction
 * data, in the same order on every side.
 */
using Cyrotor.Serialization;
using System.IO;

public class QuestInstruction_UpdateReward : QuestInstruction
{
    public QuestInstruction_UpdateReward(int[] empireIndexes, Cyrotor.StaticString rewardName, QuestReward.State state)
        : base(empireIndexes)
    {
        this.RewardName = rewardName;
        this.State = state;
    }

    public Cyrotor.StaticString RewardName { get; set; }

    public QuestReward.State State { get; set; }

    public override void Execute(Quest quest)
    {
        Game.AssertNotNull(quest);
        quest.UpdateReward(this.RewardName, this.State);
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.RewardName);
        // The state is written as its underlying int, so Unpack reads an Int32 straight after the
        // name string to stay aligned.
        writer.Write((int)this.State);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.RewardName = reader.ReadString();
        this.State = (QuestReward.State)reader.ReadInt32();
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.RewardName = serializer.SerializeAttribute("RewardName", this.RewardName);
        this.State = serializer.SerializeAttribute("State", this.State);
    }
}
