// Stand-in for the AI module's record of a dynamic context it picks when it starts a contextual
// diplomatic exchange (namespace Cyrotor.AI.Common.DataStructure): the effect and choice it names,
// and the technology or resource, with its amount, that the demand asks for.
namespace Cyrotor.AI.Common.DataStructure
{
    public class ContextualTermDynamicContext
    {
        public int Index { get; set; }

        public string ChoiceName { get; set; }

        public string TermValueName { get; set; }

        public float ResourceAmount { get; set; }
    }
}
