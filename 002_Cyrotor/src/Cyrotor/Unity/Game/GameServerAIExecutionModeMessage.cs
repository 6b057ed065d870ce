/*
 * Carries one empire's AI execution mode from server to clients. Pack writes the base message
 * data, then the empire index and the mode as 32-bit integers, and Unpack reads them back in that
 * same order, so a change to one method must be mirrored in the other. The parameterless
 * constructor leaves both fields unset for Unpack to fill.
 */
namespace Cyrotor.Unity.Game
{
    using System.Runtime.CompilerServices;
    using Cyrotor.AI.Common;
    using Cyrotor.Unity.Messaging;

    public class GameServerAIExecutionModeMessage : GameServerMessage
    {
        public GameServerAIExecutionModeMessage() :
            base(GameServerMessageID.AIExecutionMode)
        {
        }

        public GameServerAIExecutionModeMessage(int empireIndex, AIPlayerExecutionMode aiExecutionMode)
            :
            base(GameServerMessageID.AIExecutionMode)
        {
            this.EmpireIndex = empireIndex;
            this.AIExecutionMode = aiExecutionMode;
        }

        public int EmpireIndex { get; private set; }

        public AIPlayerExecutionMode AIExecutionMode { get; private set; }

        protected override void Pack(BinaryWriter writer)
        {
            base.Pack(writer);

            writer.Write(this.EmpireIndex);
            writer.Write((int)this.AIExecutionMode);
        }

        protected override void Unpack(BinaryReader reader)
        {
            base.Unpack(reader);

            this.EmpireIndex = reader.ReadInt32();
            this.AIExecutionMode = (AIPlayerExecutionMode)reader.ReadInt32();
        }
    }
}
