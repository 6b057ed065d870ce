using System;
using Cyrotor.Utilities;
using System.Xml.Serialization;

/// <summary>
/// One chance-based effect of an election action. Apply returns whether it took effect.
/// </summary>
public abstract class ElectionActionOutcome
{
    /// <summary>
    /// Set from the array position after deserialization; it is not read from XML.
    /// </summary>
    [XmlIgnore]
    public int Index { get; set; }

    [XmlAttribute("Probability")]
    public float Probability { get; set; }

    /// <summary>
    /// This structure is intended to gives information on results for actions being taken.
    /// </summary>
    public struct OutcomeResult
    {
        private readonly ElectionActionOutcome[] electionActionOutcomes;
        private readonly int successBit;
        private readonly ElectionActionDefinition electionAction;

        public OutcomeResult(ElectionActionDefinition action, ElectionActionOutcome[] electionActionOutcomes, int successBit)
        {
            this.electionAction = action;
            this.electionActionOutcomes = electionActionOutcomes;
            this.successBit = successBit;
        }

        /// <summary>
        /// Get the election action the outcomes belong to.
        /// </summary>
        public ElectionActionDefinition ElectionAction
        {
            get { return this.electionAction; }
        }

        /// <summary>
        /// Gets the count of action outcome
        /// </summary>
        public int Count
        {
            // Zero when the action has no outcomes.
            get { return this.electionActionOutcomes == null ? 0 : this.electionActionOutcomes.Length; }
        }

        /// <summary>
        /// Gets all possibles outcomes.
        /// </summary>
        public ElectionActionOutcome this[int index]
        {
            get { return this.GetOutcome(index); }
        }

        /// <summary>
        /// Gets outcmes for index.
        /// </summary>
        public ElectionActionOutcome GetOutcome(int index)
        {
            if (index < 0 || index >= this.electionActionOutcomes.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            return this.electionActionOutcomes[index];
        }

        /// <summary>
        /// Returns true if given index succeed.
        /// </summary>
        public bool Succeed(int index)
        {
            // Reads bit index of the mask. With successBit 5, indices 0 and 2 succeeded.
            return ((this.successBit & (1 << index)) != 0);
        }
    }

    /// <summary>
    /// Gets whether random generated with seed for ratio is less than 
    /// the current outcome probability.
    /// </summary>
    protected bool ProbabilityRollSucceed(int seed = 0)
    {
        // A new generator is built from seed on every call. The roll succeeds when the draw is
        // below Probability.
        Cyrotor.Utilities.Random rng = new Cyrotor.Utilities.Random(seed);
        return rng.NextDouble() < this.Probability;
    }

    public abstract bool Apply(Senate senate);
}
