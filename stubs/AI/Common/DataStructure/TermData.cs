// Stand-in for the AI module's diplomatic term records (namespace Cyrotor.AI.Common.DataStructure): a term
// the AI proposes or evaluates, and its feedback on the terms a human may put in a contract. Both travel
// inside the game's orders, so they pack to and from the order's binary stream.
using System.IO;

namespace Cyrotor.AI.Common.DataStructure
{
    /// <summary>
    /// A term of a contract option: by definition name, with the resource, technology or star system
    /// that an exchange term trades.
    /// </summary>
    public class TermData
    {
        public int OptionIndex { get; set; }

        public string TermDefinitionReference { get; set; }

        public int EmpireWhichProvidesIndex { get; set; }

        public int EmpireWhichReceivesIndex { get; set; }

        public bool IsResourceExchangeTerm { get; set; }

        public string ResourceName { get; set; }

        public float ResourceAmount { get; set; }

        public bool IsTechnologyExchangeTerm { get; set; }

        public string TechnologyName { get; set; }

        public bool IsSystemExchangeTerm { get; set; }

        public ulong SystemGuid { get; set; }

        public static void Pack(TermData term, BinaryWriter writer)
        {
            writer.Write(term.OptionIndex);
            writer.Write(term.TermDefinitionReference ?? string.Empty);
            writer.Write(term.EmpireWhichProvidesIndex);
            writer.Write(term.EmpireWhichReceivesIndex);
            writer.Write(term.IsResourceExchangeTerm);
            writer.Write(term.ResourceName ?? string.Empty);
            writer.Write(term.ResourceAmount);
            writer.Write(term.IsTechnologyExchangeTerm);
            writer.Write(term.TechnologyName ?? string.Empty);
            writer.Write(term.IsSystemExchangeTerm);
            writer.Write(term.SystemGuid);
        }

        public static TermData Unpack(BinaryReader reader)
        {
            return new TermData
            {
                OptionIndex = reader.ReadInt32(),
                TermDefinitionReference = reader.ReadString(),
                EmpireWhichProvidesIndex = reader.ReadInt32(),
                EmpireWhichReceivesIndex = reader.ReadInt32(),
                IsResourceExchangeTerm = reader.ReadBoolean(),
                ResourceName = reader.ReadString(),
                ResourceAmount = reader.ReadSingle(),
                IsTechnologyExchangeTerm = reader.ReadBoolean(),
                TechnologyName = reader.ReadString(),
                IsSystemExchangeTerm = reader.ReadBoolean(),
                SystemGuid = reader.ReadUInt64(),
            };
        }
    }

    /// <summary>
    /// How much the AI would like to provide or to receive one term, named by StringValue (a term,
    /// resource or technology name) or by GuidValue (a star system).
    /// </summary>
    public class TermFeedback
    {
        public string StringValue { get; set; }

        public ulong GuidValue { get; set; }

        public float ProvideFeedback { get; set; }

        public float ReceiveFeedback { get; set; }

        public static void Pack(TermFeedback feedback, BinaryWriter writer)
        {
            writer.Write(feedback.StringValue ?? string.Empty);
            writer.Write(feedback.GuidValue);
            writer.Write(feedback.ProvideFeedback);
            writer.Write(feedback.ReceiveFeedback);
        }

        public static TermFeedback Unpack(BinaryReader reader)
        {
            return new TermFeedback
            {
                StringValue = reader.ReadString(),
                GuidValue = reader.ReadUInt64(),
                ProvideFeedback = reader.ReadSingle(),
                ReceiveFeedback = reader.ReadSingle(),
            };
        }
    }
}
